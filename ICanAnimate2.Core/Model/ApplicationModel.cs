/*
 * Builds the application's top-level object graph and restores or saves the user's last session.
 * The ApplicationModel constructor creates rendering and audio, loads registration and the
 * documents folder, then wires the library, screen state, recording, autosave and live feed around
 * one shared ScreenState and lifetime token. LoadState then picks the starting screen through
 * ApplicationStateIO, which chooses between importing a package, reopening the last project,
 * creating a project or showing the projects list. ApplicationStateSettings stores the active
 * project folder and UI language as a small XML file.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using AudioLib;
using ICanAnimate2.Capture;
using ICanAnimate2.Logging;
using ICanAnimate2.Rendering;
using Relational2;

namespace ICanAnimate2.Model {
  public class ApplicationModel {
    public MediaRendering MediaRendering { get; private set; }
    public MediaAudio MediaAudio { get; private set; }
    public RegistrationAppConfig RegistrationConfig { get; private set; }
    public ScreenState ScreenState { get; private set; }
    public ProjectsLibrary Library { get; private set; }

    public RecordingController Recording { get; private set; }
    public AutosaveController AutosaveController { get; private set; }
    public LiveFeedModel LiveFeedModel { get; private set; }

    public CaptureModule CaptureModule { get; private set; }

    /// <summary>
    /// Construction order matters: Library needs the render controller, ScreenState needs Library,
    /// and Recording, AutosaveController and LiveFeedModel all need ScreenState.
    /// </summary>
    public ApplicationModel(CancellationToken lifetime, Boolean forceSoftwareRendering, IntPtr renderWindowHandle, ILogger logger, String newProjectNameTemplate) {
      MediaRendering = new MediaRendering(renderWindowHandle, forceSoftwareRendering, logger);
      MediaAudio = new MediaAudio(logger);
      RegistrationConfig = RegistrationIO.LoadRegistration();
      String documentsFolder = DocumentPathParser.GetAbsolutePath(LocalSettings.FromFile(ApplicationConstants.SkuSettings.LocalSettingsFile).DocumentsFolder);
      Library = new ProjectsLibrary(documentsFolder, this, newProjectNameTemplate, new ProjectPreviewRenderer(MediaRendering.RenderController));
      ScreenState = new ScreenState(Library, lifetime);
      Recording = new RecordingController(MediaAudio.AudioController, MediaAudio.AudioCaptureModule, ScreenState, lifetime);
      AutosaveController = new AutosaveController(ScreenState, Library);
      LiveFeedModel = new LiveFeedModel(ScreenState, logger, renderWindowHandle);
      // Exposes the live feed's capture module rather than creating a separate one.
      CaptureModule = LiveFeedModel.CaptureModule;
      // The registration dialog is queued before any project is opened; a dialog LoadState opens
      // replaces it, so LoadState shows it again when the trial has expired.
      if(!RegistrationConfig.IsRegistered()) {
        ScreenState.ShowDialog(ModalDialog.Registration, null);
      }
      // Each time the screen becomes EditClip, the video cache, audio controller and audio summary
      // cache are flushed. The subscription ends with the lifetime token.
      ScreenState.ScreenType.Subscribe(x => {
        if(x == AppScreenType.EditClip) {
          MediaRendering.VideoCache.Flush();
          MediaAudio.AudioController.Flush();
          MediaAudio.AudioSummaryCache.FlushCache();
        }
      }, lifetime);
    }

    public void LoadState(String fileToLoad) {
      ApplicationStateIO.LoadAppState(this, fileToLoad);
      if(RegistrationConfig.CurrentRegistrationState.Current == RegistrationState.TrialExpired) {
        ScreenState.ShowDialog(ModalDialog.Registration, null);
      }
    }

    /// <summary>
    /// Creates a project under a fresh unique name and opens it. If creation fails, the error text
    /// is not used and the current screen stays unchanged.
    /// </summary>
    public void NewProject() {
      Try<ProjectPreview, String> newProject = Library.MakeNewProject(Library.MakeUniqueProjectName());
      if(newProject.Success) {
        ScreenState.OpenProject(newProject.Result);
      }
    }
  }

  public static class ApplicationStateIO {
    /// <summary>
    /// With no project open, the saved folder is null, so the activeProject element is omitted from
    /// the file.
    /// </summary>
    public static void SaveAppState(ScreenState screenState) {
      String activeProjectFolder = null;
      if(screenState.CurrentProject != null) {
        activeProjectFolder = screenState.CurrentProject.Folder;
      }
      ApplicationStateSettings.SaveUserSettings(new UserSettings(activeProjectFolder, screenState.ViewState.CurUILanguage.Current), ApplicationConstants.SkuSettings.AppStateFile);
    }

    /// <summary>
    /// The saved UI language is applied first whenever settings load. An importable file passed in
    /// takes priority over everything else. Otherwise the saved project reopens only if its folder
    /// matches a library preview. Failing that, an empty library gets a new project and a non-empty
    /// one shows the projects screen.
    /// </summary>
    public static void LoadAppState(ApplicationModel model, String fileToLoad) {
      Option<UserSettings> userSettingsOption = ApplicationStateSettings.LoadUserSettings(ApplicationConstants.SkuSettings.AppStateFile);
      ScreenState screenState = model.ScreenState;
      if(userSettingsOption.IsSome) {
        screenState.ViewState.CurUILanguage.Current = userSettingsOption.Value.UILanguage;
      }
      if(CanImportFile(fileToLoad)) {
        screenState.TabController.ChangeActiveTrack(null);
        screenState.ProjectsScreen();
        screenState.ShowDialog(ModalDialog.Import, fileToLoad);
      } else if(userSettingsOption.IsNone || !CanOpenProject(userSettingsOption.Value.ActiveProjectFolder, model)) {
        if(!model.Library.Previews.Any()) {
          model.NewProject();
        } else {
          model.ScreenState.ProjectsScreen();
        }
      } else {
        // CanOpenProject has just confirmed a matching folder, so a preview is found here.
        ProjectPreview preview = model.Library.Previews.FirstOrDefault(x => x.ProjectFolder == userSettingsOption.Value.ActiveProjectFolder);
        model.ScreenState.OpenProject(preview);
      }
    }

    /// <summary>
    /// Requires a path, the package extension and an existing file. EndsWith here is a
    /// case-sensitive comparison.
    /// </summary>
    private static Boolean CanImportFile(String filename) {
      return filename != null && filename.EndsWith(ApplicationConstants.PackageExtension) && System.IO.File.Exists(filename);
    }

    private static Boolean CanOpenProject(String projectFolder, ApplicationModel model) {
      return projectFolder != null && model.Library.Previews.Any(x => x.ProjectFolder == projectFolder);
    }
  }

  public class UserSettings {
    public String ActiveProjectFolder { get; private set; }
    public System.Globalization.CultureInfo UILanguage { get; private set; }

    public UserSettings(String activeProjectFolder, System.Globalization.CultureInfo uiLanguage) {
      ActiveProjectFolder = activeProjectFolder;
      UILanguage = uiLanguage;
    }
  }

  public static class ApplicationStateSettings {
    public static void SaveUserSettings(UserSettings settings, String file) {
      // Produces an appstate root element with optional activeProject (the folder path) and
      // uiLanguage (the culture's numeric LCID) children.
      System.Xml.Linq.XDocument xout = new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("appstate"));
      if(settings.ActiveProjectFolder != null) {
        xout.Element("appstate").Add(new System.Xml.Linq.XElement("activeProject", settings.ActiveProjectFolder));
      }
      if(settings.UILanguage != null) {
        xout.Element("appstate").Add(new System.Xml.Linq.XElement("uiLanguage", settings.UILanguage.LCID));
      }
      // The target folder is created if missing. Any IO or XML failure is swallowed, so saving
      // never throws and the settings are simply not written.
      try {
        String folder = System.IO.Path.GetDirectoryName(file);
        if(!System.IO.Directory.Exists(folder)) {
          System.IO.Directory.CreateDirectory(folder);
        }
        xout.Save(file);
      } catch(Exception) { }
    }

    /// <summary>
    /// Returns None when the file is absent or any load step throws. For example, a file without an
    /// appstate root fails on the chained Element call and lands in the catch.
    /// </summary>
    public static Option<UserSettings> LoadUserSettings(String file) {
      if(!System.IO.File.Exists(file)) {
        return new None<UserSettings>();
      }
      try {
        String activeProjectFolder = null;
        System.Globalization.CultureInfo uiLanguage = null;
        System.Xml.Linq.XDocument xin = System.Xml.Linq.XDocument.Load(file);
        var activeProjectNode = xin.Element("appstate").Element("activeProject");
        if(activeProjectNode != null) {
          activeProjectFolder = activeProjectNode.Value;
        }
        var uiLangNode = xin.Element("appstate").Element("uiLanguage");
        if(uiLangNode != null) {
          // A non-numeric value leaves the language null. A number that CultureInfo rejects throws
          // instead, turning the whole result into None.
          Int32 uiLcid = 0;
          if(Int32.TryParse(uiLangNode.Value, out uiLcid)) {
            uiLanguage = new System.Globalization.CultureInfo(uiLcid);
          }
        }
        return new Some<UserSettings>(new UserSettings(activeProjectFolder, uiLanguage));
      } catch {
        return new None<UserSettings>();
      }
    }
  }
}
