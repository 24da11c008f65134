/*
 * Sets up the main window's user control. After the XAML is loaded, it merges the nav button style
 * dictionary into the control's own resources. It then looks up the background and overlay brushes
 * by key, shows the overlay and sets the nav button text to black. TranslateMenu is not called
 * from the constructor, so menu and update button texts stay unset until the host calls it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using XamlTranslate;


namespace ICanAnimate2.View3
{
    /// <summary>
    /// Interaction logic for MainWindowContent.xaml
    /// </summary>
    public partial class MainWindowContent : UserControl
    {
        public MainWindowContent()
        {
            InitializeComponent();
            // The merge has to come before the FindResource calls below so that keys defined in
            // this dictionary are visible to them.
            AddDictionary("/View3/Style/AnimateIt/NavButtonStyle.xaml");

            // FindResource throws if the key is found neither here nor in any ancestor or
            // application resources.
            rootGrid.Background = (Brush)FindResource("animateItBackground");
            overlay.Fill = (Brush)FindResource("animateItOverlay");
            overlay.Visibility = System.Windows.Visibility.Visible;

            navButton.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Sets the texts of the nav button's menu and of the update button in the current language.
        /// </summary>
        public void TranslateMenu()
        {
            registerMenuItem.Header = TranslationManager.TranslateString("MenuRegister");
            updatesMenuItem.Header = TranslationManager.TranslateString("MenuUpdates");
            settingsMenuItem.Header = TranslationManager.TranslateString("MenuSettings");
            manualMenuItem.Header = TranslationManager.TranslateString("MenuManual");
            aboutMenuItem.Header = TranslationManager.TranslateString("MenuAbout");
            projectMenuItem.Header = TranslationManager.TranslateString("MenuProject");
            projectSettingsMenuItem.Header = TranslationManager.TranslateString("MenuProjectSettings");
            exportMenuItem.Header = TranslationManager.TranslateString("MenuExport");
            updateButton.Content = TranslationManager.TranslateString("UpdatesAvailable");
        }

        private void AddDictionary(string relativePath)
        {
            Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary() { Source = MakeRelativeUri(relativePath) });
        }

        private static Uri MakeRelativeUri(string relativePath)
        {
            // For example, "/View3/Style/AnimateIt/NavButtonStyle.xaml" becomes
            // "/ICanAnimate2;component/View3/Style/AnimateIt/NavButtonStyle.xaml", a resource path
            // inside the ICanAnimate2 assembly, so the argument must start with a slash.
            return new Uri("/ICanAnimate2;component" + relativePath, UriKind.Relative);
        }
    }
}
