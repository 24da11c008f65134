using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Model {
  /// <summary>
  /// Only Registered holds a valid code; the other two differ by whether trial time is left.
  /// </summary>
  public enum RegistrationState {
    Registered,     // Registered, with a valid registration code
    TrialExpired,   // No valid reg, trial period expired
    InTrial         // No valid reg, still a trial period left
  };

  public enum AppScreenType {
    Projects,
    Clips,
    EditClip
  }

  /// <summary>
  /// None means no dialog is shown.
  /// </summary>
  public enum ModalDialog {
    None,
    NotInTrial,
    About,
    Registration,
    CheckForUpdates,
    ProjectSettings,
    Export,
    Timelapse,
    Share,
    Import,
    SaveFail,
    ProjectOpenFail,
    UserSettings
  }
}

namespace ICanAnimate2 {
  public enum UpdateStatus {
    Error,          // Error while checking for updates
    UpdateAvailable,
    NoUpdate
  }
}
