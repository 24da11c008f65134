using System;
using Xunit;

namespace ICanAnimate2.Tests.Projects
{
    /// <summary>
    /// The test changes the process's time zone, so it runs alone.
    /// </summary>
    [CollectionDefinition("Time zone", DisableParallelization = true)]
    public class TimeZoneCollection
    {
    }

    [Collection("Time zone")]
    public class PreviewDateTests
    {
        /// <summary>
        /// preview.xml keeps the creation date as epoch seconds: reading it back and writing it
        /// again must give the same number on a machine that is not on UTC.
        /// </summary>
        [Fact]
        public void PreviewDatesSurviveAnEpochRoundTripOutsideUtc()
        {
            var tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(1500000000L, DateTimeExtensions.FromEpoch(1500000000L).ToEpoch());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
