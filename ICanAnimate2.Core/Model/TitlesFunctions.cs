/*
 * Manages titles clips on a track, where each clip is a row in track.Clips (id, type, startTime)
 * plus a row with the same id in one of three type-specific tables. The create methods write both
 * rows, InsertDataTuple writes only the type row, and Delete clears the id from all four tables.
 * Centered and subtitle rows store their own duration. Scroll-up durations are derived by
 * measuring the text with GDI+ on a shared 1x1 bitmap. EndTimes and TrackDuration build on
 * Durations to give per-clip end times and the latest of them.
 */
using System;
using System.Linq;
using Relational2;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
    public static class TitlesFunctions
    {
		/// <summary>
		/// Height is fixed at 480 pixels, and width follows the aspect ratio with integer
		/// arithmetic: Standard gives 640, and any other ratio gives 7680/9 = 853.
		/// </summary>
		private static Size GetRenderTargetSize(Project project)
        {
            int smallerDimension = 480;
            return new Size(project.AspectRatio.Current == AspectRatio.Standard ? smallerDimension * 4 / 3 : smallerDimension * 16 / 9, smallerDimension);
        }
        

		/// <summary>
		/// The font height is one screen height divided by linesPerScreen. The text is wrapped to
		/// the render width, and its height in lines is rounded. One screen of lines is then added
		/// and the total divided by linesPerSecond. Example: linesPerScreen 10 gives a 48 px font,
		/// and a 150 px text height gives 3.125, rounded to 3; adding 10 makes 13 lines, so 2 lines
		/// per second gives 6.5 seconds.
		/// </summary>
		public static TimeSpan ScrollUpDuration(Project project, dynamic record)
		{
			// The bitmap is never drawn on; it only supplies a Graphics object for MeasureString.
			using (Graphics g = Graphics.FromImage(bmp))
			{
                Size renderSize = GetRenderTargetSize(project);
				double fontEmSize = renderSize.Height / record.linesPerScreen;
				StringFormat stringFormat = StringFormat.GenericTypographic;
				stringFormat.Alignment = StringAlignment.Center;
				Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, (float)fontEmSize, GraphicsUnit.Pixel);
				SizeF textSize = g.MeasureString(record.text, font, renderSize.Width, stringFormat);
                double linesFloat = textSize.Height / fontEmSize;
                int lines = (int)Math.Round(linesFloat);
                // A floor of two lines applies even when the text is empty or fits on one line.
                lines = Math.Max(lines, 2);
                lines += record.linesPerScreen;
				return TimeSpan.FromSeconds((double)lines / (double)record.linesPerSecond);
			}
		}

        /// <summary>
        /// Reads the clip's type from Clips, then returns the matching row from that type's table.
        /// Any type not handled here yields null.
        /// </summary>
        public static object GetDataTuple(int id, MyTitlesTrack track)
        {
            switch (track.Clips.Where(x => x.id == id).Select("type").FirstCellOrDefault<TitlesClipType>())
            {
                case TitlesClipType.ScrollUp:
                    return track.ScrollUpTable.Where(x => x.id == id).Tuples.FirstOrDefault();
                case TitlesClipType.Centered:
                    return track.CenteredTable.Where(x => x.id == id).Tuples.FirstOrDefault();
                case TitlesClipType.Subtitles:
                    return track.SubtitlesTable.Where(x => x.id == id).Tuples.FirstOrDefault();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the type-specific table is written; the matching Clips row must be inserted
        /// separately. Other types are ignored.
        /// </summary>
        public static void InsertDataTuple(TitlesClipType type, object tuple, MyTitlesTrack track)
        {
            switch (type)
            {
                case TitlesClipType.ScrollUp:
                    track.ScrollUpTable.Insert(tuple);
                    break;
                case TitlesClipType.Centered:
                    track.CenteredTable.Insert(tuple);
                    break;
                case TitlesClipType.Subtitles:
                    track.SubtitlesTable.Insert(tuple);
                    break;
            }
        }

		/// <summary>
		/// Builds the whole duration relation for the track, then filters it to the requested id.
		/// </summary>
		public static TimeSpan DurationOf(int id, MyTitlesTrack track, Project project)
		{
            return Durations(track, project).Where(x => x.id == id).Select("duration").FirstCellOrDefault<TimeSpan>();
		}

        public static Relation Durations(this MyTitlesTrack track, Project project)
        {
            // Scroll-up rows hold no duration column, so one is computed per row before projecting
            // to id and duration.
            Relation scrollUpDurations = track.ScrollUpTable.Calculate<dynamic>("duration", x => ScrollUpDuration(project, x)).Select("id", "duration");
			Relation centeredDurations = track.CenteredTable.Select("id", "duration");
			Relation subtitlesDurations = track.SubtitlesTable.Select("id", "duration");
            return RelationComposition.Union(scrollUpDurations, centeredDurations, subtitlesDurations);
        }

        public static Relation EndTimes(this MyTitlesTrack track, Project project)
        {
            // Joining with Clips supplies each clip's startTime, and end time is start plus
            // duration.
            return Durations(track, project).Join(track.Clips).Calculate<dynamic>("endTime", x => x.startTime + x.duration).Select("id", "endTime");
        }

        public static Relation TrackDuration(this MyTitlesTrack track, Project project)
        {
            // A running maximum seeded with TimeSpan.Zero, so the result is the latest end time of
            // any clip.
            return EndTimes(track, project).Aggregate("duration", TimeSpan.Zero, (acc, item) => (item.endTime > acc) ? item.endTime : acc);
        }

        /// <summary>
        /// The caller supplies the id, and both the Clips row and the data row use it.
        /// </summary>
        public static int CreateCentered(int newId, TimeSpan startTime, MyTitlesTrack track)
        {
            track.Clips.Insert(new { id = newId, type = TitlesClipType.Centered, startTime = startTime});
			track.CenteredTable.Insert(new { id = newId, text = "", duration = CenteredTitlesDefaults.DefaultDuration, fontFamily = TitlesDefaults.DefaultFontFamily, fontHeight = CenteredTitlesDefaults.DefaultFontHeight, textColor = TitlesDefaults.DefaultTextColor});
			return newId;
        }

        public static int CreateSubtitles(int newId, TimeSpan startTime, MyTitlesTrack track)
        {
            track.Clips.Insert(new { id = newId, type = TitlesClipType.Subtitles, startTime = startTime });
            track.SubtitlesTable.Insert(new { id = newId, text = "", duration = CenteredTitlesDefaults.DefaultDuration, fontFamily = TitlesDefaults.DefaultFontFamily, fontHeight = CenteredTitlesDefaults.DefaultFontHeight, textColor = TitlesDefaults.DefaultTextColor });
            return newId;
        }

        public static int CreateScrollUp(int newId, double linesPerScreen, double linesPerSecond, string fontFamily, string text, TimeSpan startTime, MyTitlesTrack track, System.Windows.Media.Color textColor)
        {
            track.Clips.Insert(new { id = newId, type = TitlesClipType.ScrollUp, startTime = startTime });
            // No duration is stored here; ScrollUpDuration derives it from the other fields.
            track.ScrollUpTable.Insert(new { id = newId, linesPerScreen = linesPerScreen, linesPerSecond = linesPerSecond, fontFamily = fontFamily, text = text , textColor=textColor });
            return newId;
        }

		static Bitmap bmp = new Bitmap(1, 1);

        /// <summary>
        /// The id is removed from every type table, so the clip's type does not need to be looked
        /// up first.
        /// </summary>
        public static void Delete(int id, MyTitlesTrack track)
        {
            track.Clips.Delete(x => x.id == id);
            track.ScrollUpTable.Delete(x => x.id == id);
            track.CenteredTable.Delete(x => x.id == id);
            track.SubtitlesTable.Delete(x => x.id == id);
        }
    }
}
