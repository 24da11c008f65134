using System;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// The settings that differ between editions of the program, handed to
    /// ApplicationConstants.Init at start and read as ApplicationConstants.SkuSettings.
    /// </summary>
    public class AppSkuSettings
    {
        public string ApplicationTitle { get; set; }
        public string UpdateId { get; set; }
        public string ManualPath { get; set; }
        public string DefaultDocumentsFolder { get; set; }
        public string LocalSettingsFile { get; set; }
        public string AppStateFile { get; set; }
        public string LocalRegistrationFile { get; set; }
        /// <summary>Product GUIDs a key may be made for; a key valid for any of them registers.</summary>
        public Guid[] RegistrationKeyGuids { get; set; }
    }
}
