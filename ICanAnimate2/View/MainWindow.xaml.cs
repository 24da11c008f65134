using System.Windows;

namespace ICanAnimate2.View
{
    /// <summary>
    /// The program's window. MainWindowController puts the content into mainContent and sets the
    /// title.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
