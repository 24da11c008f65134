using System;
using System.Globalization;
using System.Linq;
using ICanAnimate2.Controllers.EditorCtrl.Sidebar;
using ICanAnimate2.Model;
using ICanAnimate2.ViewModel;
using Xunit;

namespace ICanAnimate2.Tests.Editor
{
    /// <summary>
    /// The editor's parts that load no WPF type: how the audio page shows clip durations and how
    /// the capture page finds the current orientation in its list.
    /// </summary>
    public class EditorTests
    {
        [Fact]
        public void AudioLibraryShowsDurationsInWholeSecondsAndUnknownOnesAsPlaceholders()
        {
            Assert.Equal("1:00", ImportedClipViewModelUtil.FormatDuration(TimeSpan.FromSeconds(59.6)));
            Assert.Equal("2:05", ImportedClipViewModelUtil.FormatDuration(TimeSpan.FromSeconds(125)));
            Assert.Equal("?:??", ImportedClipViewModelUtil.FormatDuration(null));
        }

        [Fact]
        public void CurrentOrientationSelectsItsEntryOnlyInTheListOfTheSameLanguage()
        {
            var english = new CultureInfo("en");
            var russian = new CultureInfo("ru");
            var englishList = new[] { CaptureFeedTransform.None, CaptureFeedTransform.FlipHorizontal, CaptureFeedTransform.Rotate180 }
                .Select(x => new OrientationViewModel(x, english)).ToList();

            Assert.Equal(1, englishList.IndexOf(new OrientationViewModel(CaptureFeedTransform.FlipHorizontal, english)));
            Assert.Equal(-1, englishList.IndexOf(new OrientationViewModel(CaptureFeedTransform.FlipHorizontal, russian)));
        }
    }
}
