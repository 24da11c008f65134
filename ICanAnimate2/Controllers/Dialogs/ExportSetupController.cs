/*
 * Fills the export setup view with its choices and reports the user's picks through a callback. It
 * adds two video formats, four sizes derived from the project's aspect ratio and two output types.
 * The defaults are the first format, the 480-line size and the single-video type. The export
 * button passes the selected output index, size and format to the caller unchanged.
 */
using ICanAnimate2.Model;
using ICanAnimate2.View3.Dialogs;
using ICanAnimate2.WpfHelpers;
using System;
using System.Threading;
using System.Windows;

namespace ICanAnimate2.Controllers.Dialogs
{
    //Dto
    public class VideoTypeViewModel
    {
        public ExportVideoFormat VideoType { get; set; }
        public string Text { get; set; }
        public VideoTypeViewModel(ExportVideoFormat videoType, string text)
        {
            this.VideoType = videoType;
            this.Text = text;
        }

        /// <summary>
        /// The lists display items through ToString, so this returns the translated label.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    //Dto
    public class SizeViewModel
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string Text { get; set; }
        public SizeViewModel(int width, int height)
        {
            Width = width;
            Height = height;
            // Label such as "640 x 480".
            Text = width.ToString() + " x " + height.ToString();
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class ExportSetupController
    {
        public static void BuildSetup(CancellationToken lifetime, ExportSetup setupView, Project project, Action cancel, Action<int, SizeViewModel, VideoTypeViewModel> export)
        {
            setupView.formats.Items.Add(new VideoTypeViewModel(ExportVideoFormat.Asf, XamlTranslate.TranslationManager.TranslateString("ExportWmvDescription")));
            setupView.formats.Items.Add(new VideoTypeViewModel(ExportVideoFormat.UncompressedAvi, XamlTranslate.TranslationManager.TranslateString("ExportAviDescription")));
            setupView.formats.SelectedIndex = 0;

            // Width follows the aspect ratio and is rounded up to a multiple of 4. For a size of
            // 16 by 9 and a height of 480, 480*16/9 truncates to 853, leaving a remainder of 1, so
            // 3 is added to give 856.
            Action<int> addSizeOption = (int height) =>
            {
                var size = project.AspectRatio.Current.AsSize();
                int width = (int)(height * size.Width / size.Height);
                //Must be divisible by 4
                int modulo = 4;
                int mod = width % modulo;
                width += mod == 0 ? 0 : modulo - mod;
                setupView.sizes.Items.Add(new SizeViewModel(width, height));
            };

            addSizeOption(240);
            addSizeOption(480);
            addSizeOption(720);
            addSizeOption(1080);
            // Index 1 is the 480 option.
            setupView.sizes.SelectedIndex = 1;


            setupView.outputTypes.Items.Add(XamlTranslate.TranslationManager.TranslateString("ExportTypeSingleVideo"));
            setupView.outputTypes.Items.Add(XamlTranslate.TranslationManager.TranslateString("ExportTypeSeparateClips"));
            setupView.outputTypes.SelectedIndex = 0;

            setupView.exportButton.WhenClicked(lifetime, () =>
            {
                // The casts assume the size and format lists hold only the view models added
                // above.
                export(setupView.outputTypes.SelectedIndex, (SizeViewModel)setupView.sizes.SelectedItem, (VideoTypeViewModel)setupView.formats.SelectedItem);
            });
            setupView.cancelButton.WhenClicked(lifetime, cancel);

        }

    }
}
