using System.Windows.Controls;


namespace ICanAnimate2.View3
{
    /// <summary>
    /// Interaction logic for DocumentItemView.xaml
    /// </summary>
    public partial class DocumentItemView : UserControl
    {
        public DocumentItemView()
        {
            InitializeComponent();
        }
    }
}
