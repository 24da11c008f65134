using System;
using System.Globalization;
using System.IO;
using AudioLib;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Projects
{
    /// <summary>
    /// The app state file that ApplicationStateIO writes at exit and reads at start.
    /// </summary>
    public class ApplicationStateSettingsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "appstate-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void SavesAndLoadsTheActiveProjectAndTheLanguage()
        {
            var file = Path.Combine(folder, "state", "appstate.xml");
            ApplicationStateSettings.SaveUserSettings(new UserSettings(@"C:\Docs\Walk.icananimate2", new CultureInfo("ru-RU")), file);

            var loaded = ApplicationStateSettings.LoadUserSettings(file);

            Assert.True(loaded.IsSome);
            Assert.Equal(@"C:\Docs\Walk.icananimate2", loaded.Value.ActiveProjectFolder);
            Assert.Equal("ru-RU", loaded.Value.UILanguage.Name);
        }

        [Fact]
        public void AMissingOrBrokenFileLoadsAsNone()
        {
            Directory.CreateDirectory(folder);
            var broken = Path.Combine(folder, "broken.xml");
            File.WriteAllText(broken, "<appstate><activeProject>");

            Assert.True(ApplicationStateSettings.LoadUserSettings(broken).IsNone);
            Assert.True(ApplicationStateSettings.LoadUserSettings(Path.Combine(folder, "none.xml")).IsNone);
        }
    }
}
