using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using ICanAnimate2.Controllers;
using ICanAnimate2.DebugConsole;
using ICanAnimate2.Localization;
using ICanAnimate2.Logging;
using ICanAnimate2.Model;
using ICanAnimate2.View;
using XamlTranslate;

namespace ICanAnimate2
{
    /// <summary>
    /// The program's start: one STA thread runs the WPF dispatcher, the model and the views.
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // One instance at a time: a second start leaves at once.
            bool firstInstance;
            using (var singleInstance = new Mutex(true, ApplicationConstants.SingleInstanceMutexId, out firstInstance))
            {
                if (!firstInstance)
                {
                    return;
                }
                var app = new App();
                app.InitializeComponent();
                app.Start(args.Length > 0 ? args[0] : null);
            }
        }

        void Start(string fileToLoad)
        {
            ApplicationConstants.Init(SkuSettings());
            LocalizationControl.Init();
            var logger = new MemoryLogger();
            ViewLogger.Logger = logger;

            var lifetimeSource = new CancellationTokenSource();
            var lifetime = lifetimeSource.Token;

            // The renderer and the camera's property page need the window's handle before the
            // model is built.
            var window = new MainWindow();
            IntPtr windowHandle = new WindowInteropHelper(window).EnsureHandle();

            var appModel = new ApplicationModel(lifetime, false, windowHandle, logger, TranslationManager.TranslateString("NewProjectName"));
            var commands = new AppCommands(appModel);
            var queries = new AppQueries(appModel);

            // Joined before the screens are built, which translate again on each change.
            appModel.ScreenState.ViewState.CurUILanguage.LatestValue(lifetime, LocalizationControl.ChangeLanguageTo);

            new MainWindowController(lifetime, window, appModel, commands, queries);

            var debugConsoleModel = new DebugConsoleModel();
            new ICA2Debug(debugConsoleModel, commands, queries, appModel);
            DebugConsoleController.Build(lifetime, window, debugConsoleModel);

            // A ".ica2project" file given on the command line opens the Import dialog.
            appModel.LoadState(fileToLoad);

            window.Closed += (s, e) => lifetimeSource.Cancel();
            Run(window);
        }

        /// <summary>
        /// The settings, state and registration files live in the user's application-data folder.
        /// </summary>
        static AppSkuSettings SkuSettings()
        {
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ICanAnimate2");
            return new AppSkuSettings
            {
                ApplicationTitle = "ICanAnimate2",
                UpdateId = "ICanAnimate2",
                ManualPath = PathHelper.ExeRelative("Manual.pdf"),
                DefaultDocumentsFolder = @"$(MyDocuments)\ICanAnimate2 Projects",
                LocalSettingsFile = Path.Combine(dataFolder, "settings.xml"),
                AppStateFile = Path.Combine(dataFolder, "appstate.xml"),
                LocalRegistrationFile = Path.Combine(dataFolder, "registration.xml"),
                RegistrationKeyGuids = new[] { new Guid("a0b89ef0-bf2e-4215-a4fb-81f72b3aeb2e") },
            };
        }
    }
}
