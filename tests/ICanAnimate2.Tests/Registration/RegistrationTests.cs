using System;
using System.IO;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Registration
{
    public class RegistrationTests
    {
        static readonly Guid[] Products = { Guid.NewGuid(), Guid.NewGuid() };
        static readonly TimeSpan Trial = TimeSpan.FromDays(14);

        static RegistrationAppConfig Load(string xml)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                if (xml != null)
                    File.WriteAllText(file, xml);
                return RegistrationIO.FromFile(file, Trial, Products);
            }
            finally
            {
                File.Delete(file);
            }
        }

        static string Registration(string key, DateTime? installTime)
        {
            return "<Registration>" + (key == null ? "" : "<ProductKey>" + key + "</ProductKey>")
                + (installTime == null ? "" : "<InstallTime>" + installTime.Value.ToString("o") + "</InstallTime>")
                + "</Registration>";
        }

        [Fact]
        public void NoFileIsExpiredWithNoDaysLeft()
        {
            var config = Load(null);
            Assert.Null(config.CurrentProductKey.Current);
            Assert.Equal(RegistrationState.TrialExpired, config.CurrentRegistrationState.Current);
            Assert.Equal(0, RegistrationStatus.TrialDaysLeft(config));
        }

        [Theory]
        [InlineData(3, RegistrationState.InTrial, 11)]
        [InlineData(20, RegistrationState.TrialExpired, -6)]
        public void InstallTimeGivesTrialStateAndDaysLeft(int daysAgo, RegistrationState state, int daysLeft)
        {
            var config = Load(Registration("not a key", DateTime.Now.AddDays(-daysAgo)));
            Assert.Null(config.CurrentProductKey.Current);
            Assert.Equal(state, config.CurrentRegistrationState.Current);
            Assert.Equal(daysLeft, RegistrationStatus.TrialDaysLeft(config));
            Assert.False(config.IsRegistered());
        }

        [Fact]
        public void MadeUpKeyParsesButIsNotValid()
        {
            var config = Load(Registration("7K3M9Q-WERTY2-345ABC-DEFGHJ", DateTime.Now));
            ProductKey key = config.CurrentProductKey.Current;
            Assert.NotNull(key);
            Assert.False(key.IsValid(Products[0]));
            Assert.False(key.IsValid(Products[1]));
            Assert.Equal(RegistrationState.InTrial, config.CurrentRegistrationState.Current);
            Assert.False(ProductKey.TryParse("7K3M9Q-WERTY2-345ABC-DEFGHI", out key));
        }
    }
}
