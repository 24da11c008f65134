using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;

using MvvmLib;
using Relational2;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModelView;

namespace ICanAnimate2.ViewModel.Pages
{
    /// <summary>
    /// Editor of one scrolling titles clip: each field shows the clip's row in the track's
    /// ScrollUpTable and writes through AppCommands, so every edit is undoable.
    /// </summary>
    public class ScrollingProperties : ViewModelBase
    {
        public FRPViewModel TempChildVM { get { return tempChildVm; } }
        private readonly FRPViewModel tempChildVm = new FRPViewModel();

        public ScrollingProperties(MyTitlesTrack track, int clipId, AppCommands commands)
        {
            var row = track.ScrollUpTable.Where(x => x.id == clipId);

            TitlesProperties.RegisterText(tempChildVm, row,
                x => commands.SetScrollUpTitlesText(track, clipId, x),
                x => commands.SetScrollUpTitlesTextColor(track, clipId, x));

            TitlesProperties.RegisterNumber(tempChildVm, "LinesPerSecond", row, "linesPerSecond",
                x => commands.SetScrollUpTitlesLinesPerSecond(track, clipId, x));
            TitlesProperties.RegisterNumber(tempChildVm, "LinesPerScreen", row, "linesPerScreen",
                x => commands.SetScrollUpTitlesLinesPerScreen(track, clipId, x));

            TitlesProperties.RegisterFontFamily(tempChildVm, row,
                x => commands.SetScrollUpTitlesFontFamily(track, clipId, x));
        }
    }

    /// <summary>
    /// Editor of one centred titles clip, over the clip's row in the track's CenteredTable.
    /// </summary>
    public class CenteredProperties : ViewModelBase
    {
        public FRPViewModel TempChildVM { get { return tempChildVm; } }
        private readonly FRPViewModel tempChildVm = new FRPViewModel();

        public CenteredProperties(MyTitlesTrack track, int clipId, AppCommands commands)
        {
            var row = track.CenteredTable.Where(x => x.id == clipId);

            TitlesProperties.RegisterText(tempChildVm, row,
                x => commands.SetCenteredTitlesText(track, clipId, x),
                x => commands.SetCenteredTitlesTextColor(track, clipId, x));

            TitlesProperties.RegisterDuration(tempChildVm, row,
                x => commands.SetCenteredTitlesDuration(track, clipId, x));
            TitlesProperties.RegisterNumber(tempChildVm, "FontHeight", row, "fontHeight",
                x => commands.SetCenteredTitlesFontHeight(track, clipId, x));

            TitlesProperties.RegisterFontFamily(tempChildVm, row,
                x => commands.SetCenteredTitlesFontFamily(track, clipId, x));
        }
    }

    /// <summary>
    /// Editor of one subtitles clip, over the clip's row in the track's SubtitlesTable.
    /// </summary>
    public class SubtitlesProperties : ViewModelBase
    {
        public FRPViewModel TempChildVM { get { return tempChildVm; } }
        private readonly FRPViewModel tempChildVm = new FRPViewModel();

        public SubtitlesProperties(MyTitlesTrack track, int clipId, AppCommands commands)
        {
            var row = track.SubtitlesTable.Where(x => x.id == clipId);

            TitlesProperties.RegisterText(tempChildVm, row,
                x => commands.SetSubtitlesText(track, clipId, x),
                x => commands.SetSubtitlesTextColor(track, clipId, x));

            TitlesProperties.RegisterDuration(tempChildVm, row,
                x => commands.SetSubtitlesDuration(track, clipId, x));
            TitlesProperties.RegisterNumber(tempChildVm, "FontHeight", row, "fontHeight",
                x => commands.SetSubtitlesFontHeight(track, clipId, x));

            TitlesProperties.RegisterFontFamily(tempChildVm, row,
                x => commands.SetSubtitlesFontFamily(track, clipId, x));
        }
    }

    static class TitlesProperties
    {
        /// <summary>
        /// The text and its colour, which every kind of titles clip has.
        /// </summary>
        public static void RegisterText(FRPViewModel vm, Relation row, Action<string> setText, Action<Color> setColor)
        {
            RelationalVM.RegisterOutput<string>(vm, "Text", row.Select("text"));
            vm.RegisterInput<string>("Text").Subscribe(setText);

            RelationalVM.RegisterOutput<Color>(vm, "TextColor", row.Select("textColor"));
            vm.RegisterInput<Color>("TextColor").Subscribe(setColor);
        }

        /// <summary>
        /// A number edited as text, as LineWidth is on the drawing page: text that doesn't parse
        /// sets nothing.
        /// </summary>
        public static void RegisterNumber(FRPViewModel vm, string property, Relation row, string column, Action<double> set)
        {
            RelationalVM.RegisterOutput<string>(vm, property, row.Calculate("shown", x => ((double)x.Get(column)).ToString()).Select("shown"));
            vm.RegisterInput<string>(property).ToDoubleWhereValid().Subscribe(set);
        }

        /// <summary>
        /// The duration is shown and edited in seconds; only a positive one is set.
        /// </summary>
        public static void RegisterDuration(FRPViewModel vm, Relation row, Action<TimeSpan> set)
        {
            RelationalVM.RegisterOutput<string>(vm, "Duration", row.Calculate("shown", x => ((TimeSpan)x.duration).TotalSeconds.ToString()).Select("shown"));
            vm.RegisterInput<string>("Duration").ToDoubleWhereValid().Where(x => x > 0).Subscribe(x => set(TimeSpan.FromSeconds(x)));
        }

        /// <summary>
        /// The font is chosen from PageFonts.AllFonts; the row keeps the family name.
        /// </summary>
        public static void RegisterFontFamily(FRPViewModel vm, Relation row, Action<string> set)
        {
            RelationalVM.RegisterOutput<FontFamily>(vm, "FontFamily", row.Calculate("shown", x => new FontFamily((string)x.fontFamily)).Select("shown"));
            vm.RegisterInput<FontFamily>("FontFamily").Where(x => x != null).Subscribe(x => set(x.Source));
        }
    }
}
