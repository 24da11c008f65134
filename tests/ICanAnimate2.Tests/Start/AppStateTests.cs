using System;
using System.Globalization;
using System.IO;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Start
{
    public class AppStateTests
    {
        static string NewStateFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "appstate.xml");
        }

        [Fact]
        public void SavedStateLoadsWithItsActiveProjectAndLanguage()
        {
            var file = NewStateFile();
            var project = Path.Combine(Path.GetTempPath(), "Project 1.icananimate2");
            ApplicationStateSettings.SaveUserSettings(new UserSettings(project, new CultureInfo("ru-RU")), file);

            var loaded = ApplicationStateSettings.LoadUserSettings(file);

            Assert.True(loaded.IsSome);
            Assert.Equal(project, loaded.Value.ActiveProjectFolder);
            Assert.Equal(new CultureInfo("ru-RU"), loaded.Value.UILanguage);
        }

        [Fact]
        public void ABrokenOrMissingStateFileLoadsAsNone()
        {
            var file = NewStateFile();
            Assert.True(ApplicationStateSettings.LoadUserSettings(file).IsNone);

            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<appstate><activeProject>x</active");
            Assert.True(ApplicationStateSettings.LoadUserSettings(file).IsNone);
        }
    }
}
