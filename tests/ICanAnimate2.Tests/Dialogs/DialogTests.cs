using System;
using System.Linq;
using ICanAnimate2.Controllers.Dialogs;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Dialogs
{
    public class DialogTests
    {
        [Fact]
        public void ProjectSettingsNamesEveryAspectRatioAndFindsTheProjectsRatioInTheList()
        {
            var listed = Enum.GetValues(typeof(AspectRatio)).Cast<AspectRatio>().Select(x => new AspectRatioDisplay(x)).ToList();

            Assert.All(listed, x => Assert.False(string.IsNullOrEmpty(x.ToString())));
            Assert.Equal(listed.Count, listed.Select(x => x.ToString()).Distinct().Count());
            // The dialog selects the project's ratio with a fresh display object, found by Equals.
            Assert.Equal(2, listed.IndexOf(new AspectRatioDisplay(AspectRatio.Cinema)));
        }
    }
}
