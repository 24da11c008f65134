/*
 * Serializes a Project and its clips into an XML project file. It writes to a temporary file in
 * the project folder, then replaces the main project file with it. SaveProject writes the
 * project-level elements in a fixed order, then passes each clip to WriteLayers, which dispatches
 * on the runtime track type to one writer per track kind. Imported audio, video and drawing images
 * are written once as lists, and tracks refer back to them by their position in those same project
 * collections. Every number written through the helpers uses the invariant culture, so the file
 * reads the same under any system locale.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Relational2;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Holds no state: every method writes into whatever element is currently open on the given
    /// XmlWriter, so each one must close every element it starts before returning.
    /// </summary>
    public static class ProjectWriter
    {
        /// <summary>
        /// Suffix for the file being written, so a save that fails while the XML is written leaves
        /// the existing project file untouched.
        /// </summary>
        private const string TempExtension = ".tmp";

        /// <summary>
        /// Writes the whole project to the temporary file and only then swaps it in for the main
        /// project file. activeClip may be null or may not belong to the project; in that case
        /// viewState is written empty.
        /// </summary>
        public static void SaveProject(Project project, Clip activeClip)
        {
            // The invariant culture keeps number text independent of the locale, e.g. 12.5 is
            // written as "12.5" even where the system would write "12,5".
            IFormatProvider numberFormat = CultureInfo.InvariantCulture;

            string tempProjectFileName = System.IO.Path.Combine(project.Folder, ProjectStructureConstants.ProjectFilename + TempExtension);
            // UTF-8 output, tab indentation, and any line breaks inside text content replaced by
            // the platform newline.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.NewLineHandling = NewLineHandling.Replace;
            settings.NewLineChars = Environment.NewLine;
            settings.Indent = true;
            settings.IndentChars = "\t";
            XmlWriter writer = XmlWriter.Create(tempProjectFileName, settings);

            // info
            writer.WriteStartElement("ica2Project");
            // Fixed format marker on the root element, written before any child so a reader can
            // check it first.
            writer.WriteAttributeString("formatVersion", "2");

            writer.WriteAttributeString("userSaved", project.UserSaved.ToString(numberFormat));

            // counters
            writer.WriteElementString("frameCounter", project.FrameCounter.ToString(numberFormat));
            writer.WriteElementString("recordingCounter", project.RecordingCounter.ToString(numberFormat));

            // project setup
            writer.WriteElementString("aspectRatio", ProjectEncoding.EncodeAspect(project.AspectRatio.Current));
            writer.WriteElementString("fps", project.Fps.Current.ToString(numberFormat));

            writer.WriteStartElement("viewState");
            // The index is written only when the clip is actually in project.Clips, so viewState
            // never holds a position that points at no clip.
            if (activeClip != null && project.Clips.Contains(activeClip))
                writer.WriteElementString("activeClipIndex", project.Clips.IndexOf(activeClip).ToString(numberFormat));
            writer.WriteEndElement();

            // imported resources
            writer.WriteStartElement("importedAudio");
            // The three resource lists are written in the order of the project's collections.
            // Audio, video and drawing-image references later in the file are positions in these
            // lists, e.g. the second imported audio file is referenced as 1.
            foreach (ProjectResource audioResource in project.ImportedAudio)
            {
                writer.WriteStartElement("audioFile");
                writer.WriteAttributeString("relativePath", audioResource.RelativePath);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("importedVideo");
            foreach (ProjectResource videoResource in project.ImportedVideo)
            {
                writer.WriteStartElement("resource");
                writer.WriteAttributeString("relativePath", videoResource.RelativePath);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("importedDrawingImages");
            foreach (ProjectResource imageResource in project.ImportedDrawingImages)
            {
                writer.WriteStartElement("file");
                writer.WriteAttributeString("relativePath", imageResource.RelativePath);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // transition
            writer.WriteStartElement("transitions");
            // Both transition colors are fixed to black and written in RGB form as "#000000".
            writer.WriteAttributeString("startColor", EncodeColorRgb(Colors.Black));
            writer.WriteAttributeString("endColor", EncodeColorRgb(Colors.Black));
            // Each clip's intro transition becomes one element whose beforeClip is that clip's
            // position. A clip with TransitionType.None, or with any value not listed in the
            // switch, produces no element; a crossfade into the third clip is written as crossfade
            // with beforeClip 2.
            for (int i = 0; i < project.Clips.Count; i++)
            {
                Clip clip = project.Clips[i];
                TransitionType transition = clip.IntroTransition.Current;
                switch (transition)
                {
                    case TransitionType.None:
                        break;

                    case TransitionType.Crossfade:
                        writer.WriteStartElement("crossfade");
                        writer.WriteAttributeString("beforeClip", i.ToString(numberFormat));
                        // The duration is stored as its Ticks count, not as a formatted time
                        // string.
                        writer.WriteAttributeString("duration", clip.IntroTransitionDuration.Ticks.ToString(numberFormat));
                        writer.WriteEndElement();
                        break;

                    case TransitionType.WipeLeftToRight:
                        writer.WriteStartElement("wipeLeftToRight");
                        writer.WriteAttributeString("beforeClip", i.ToString(numberFormat));
                        writer.WriteAttributeString("duration", clip.IntroTransitionDuration.Ticks.ToString(numberFormat));
                        writer.WriteEndElement();
                        break;

                    case TransitionType.WipeRightToLeft:
                        writer.WriteStartElement("wipeRightToLeft");
                        writer.WriteAttributeString("beforeClip", i.ToString(numberFormat));
                        writer.WriteAttributeString("duration", clip.IntroTransitionDuration.Ticks.ToString(numberFormat));
                        writer.WriteEndElement();
                        break;
                }
            }
            writer.WriteEndElement();

            // clips
            writer.WriteStartElement("clips");
            // Clips are written in list order, which is the order whose positions activeClipIndex
            // and beforeClip refer to.
            foreach (Clip clip in project.Clips)
            {
                writer.WriteStartElement("clip");
                writer.WriteAttributeString("name", clip.Name.Current);
                writer.WriteAttributeString("frameCounter", clip.FrameCounter.ToString(numberFormat));
                writer.WriteElementString("backgroundColor", EncodeColor(clip.BackgroundColor.Current));
                writer.WriteElementString("frameMultiplier", clip.FrameMultiplier.Current.ToString(numberFormat));

                WriteLayers(writer, project, clip);

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Closes the root ica2Project element. Flush and Close must finish before the
            // temporary file can be moved.
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();

            // rename temp file to main project file
            string mainProjectFile = System.IO.Path.Combine(project.Folder, ProjectStructureConstants.ProjectFilename);

            // The old file is deleted first because File.Move throws when the destination already
            // exists. Between the delete and the move, only the temporary file holds the project.
            if (System.IO.File.Exists(mainProjectFile))
                System.IO.File.Delete(mainProjectFile);
            System.IO.File.Move(tempProjectFileName, mainProjectFile);
        }

        #region encode color/vector/point/...

        /// <summary>
        /// Encodes alpha, red, green and blue as two uppercase hex digits each, e.g. opaque red
        /// (255, 255, 0, 0) gives "#FFFF0000".
        /// </summary>
        private static string EncodeColor(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Same as EncodeColor without the alpha byte: opaque red gives "#FF0000", and any
        /// transparency is dropped.
        /// </summary>
        private static string EncodeColorRgb(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Writes X and Y separated by a comma and a space, e.g. (1.5, -2) gives "1.5, -2".
        /// Invariant formatting keeps a decimal comma from being mistaken for the separator.
        /// </summary>
        private static string EncodeVector(Vector vector)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", vector.X, vector.Y);
        }

        /// <summary>
        /// Same "X, Y" text form as EncodeVector, applied to a Point.
        /// </summary>
        private static string EncodePoint(Point point)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", point.X, point.Y);
        }

        #endregion

        #region write tracks
        /// <summary>
        /// Wraps all of a clip's tracks in one tracks element and keeps the clip's track order.
        /// </summary>
        private static void WriteLayers(XmlWriter writer, Project project, Clip clip)
        {
            writer.WriteStartElement("tracks");

            // Each track goes to its writer by runtime type. A track matching none of the five
            // types is skipped and leaves no element in the file.
            foreach (var track in clip.Tracks)
            {
                if (track is StopMotionTrack)
                {
                    WriteStopMotionTrack(writer, (StopMotionTrack)track);
                }
                else if (track is AudioTrack)
                {
                    WriteAudioTrack(writer, project, (AudioTrack)track);
                }
                else if (track is DrawingTrack)
                {
                    WriteDrawingTrack(writer, project, (DrawingTrack)track);
                }
                else if (track is VideoTrack)
                {
                    WriteVideoTrack(writer, project, (VideoTrack)track);
                }
                else if (track is MyTitlesTrack)
                {
                    WriteTitlesTrack(writer, project, (MyTitlesTrack)track);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one frame element per frame, holding its image paths, optional aperture sizes,
        /// transform, chroma key settings and mask shapes, all inside stopMotionTrack and frames.
        /// </summary>
        private static void WriteStopMotionTrack(XmlWriter writer, StopMotionTrack smTrack)
        {
            var culture = CultureInfo.InvariantCulture;

            writer.WriteStartElement("stopMotionTrack");
            writer.WriteStartElement("frames");
            foreach (Frame frame in smTrack.Frames)
            {
                writer.WriteStartElement("frame");
                writer.WriteAttributeString("rawImagePath", frame.RawImagePath);
                writer.WriteAttributeString("previewPathPath", frame.PreviewPath);
                writer.WriteAttributeString("thumbnailPath", frame.ThumbnailPath);

                // frame transformation
                if (frame.ProductionAperture != null || frame.CleanAperture != null)
                {
                    // The apertures element is written only when at least one aperture is set.
                    // Inside it, the clean aperture comes before the production aperture, and each
                    // size is stored as a "width, height" vector string.
                    writer.WriteStartElement("apertures");
                    if (frame.CleanAperture != null)
                    {
                        writer.WriteStartElement("cleanAperture");
                        writer.WriteAttributeString("size", EncodeVector(new Vector(frame.CleanAperture.Value.Width, frame.CleanAperture.Value.Height)));
                        writer.WriteEndElement();
                    }
                    if (frame.ProductionAperture != null)
                    {
                        writer.WriteStartElement("productionAperture");
                        writer.WriteAttributeString("size", EncodeVector(new Vector(frame.ProductionAperture.Value.Width, frame.ProductionAperture.Value.Height)));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                // The transform is stored as whatever text its own ToString produces.
                writer.WriteElementString("transform", frame.FrameTransform.ToString());

                // chroma key settings
                ChromaKeySettings chromaKeySettings = frame.ChromaKeySettings.Current;
                // Chroma key settings are written for every frame, even when keying is disabled,
                // with the key color in #AARRGGBB form.
                writer.WriteStartElement("chromaKeySettings");
                writer.WriteAttributeString("enabled", chromaKeySettings.Enabled.ToString(culture));
                writer.WriteAttributeString("tolerance", chromaKeySettings.Tolerance.ToString(culture));
                writer.WriteAttributeString("smoothing", chromaKeySettings.Smoothing.ToString(culture));
                writer.WriteAttributeString("keyColor", EncodeColor(chromaKeySettings.Color));
                writer.WriteEndElement();

                // mask shapes
                writer.WriteStartElement("maskObjects");
                foreach (MaskShape maskShape in frame.MaskShapes)
                {
                    // Only polygon masks are serialized, as an ordered list of point coordinates.
                    // A mask shape of any other type leaves nothing inside maskObjects.
                    if (maskShape is PolygonMaskShape)
                    {
                        writer.WriteStartElement("polygonMask");
                        writer.WriteStartElement("points");
                        foreach (Point point in ((PolygonMaskShape)maskShape).Points)
                        {
                            writer.WriteStartElement("point");
                            writer.WriteAttributeString("coordinates", EncodePoint(point));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each audio clip refers to its source by position in project.ImportedAudio. It stores its
        /// timeline start, its offset into the source and its used length as tick counts, plus its
        /// volume.
        /// </summary>
        public static void WriteAudioTrack(XmlWriter writer, Project project, AudioTrack track)
        {
            var culture = CultureInfo.InvariantCulture;

            writer.WriteStartElement("audioTrack");

            foreach (AudioClip clip in track.AudioClips)
            {
                writer.WriteStartElement("audioClip");
                // Despite the name clipIndex, this is a position in project.ImportedAudio, not in
                // project.Clips.
                writer.WriteAttributeString("clipIndex", project.ImportedAudio.IndexOf(clip.Source).ToString());
                writer.WriteAttributeString("startTime", clip.StartTime.Current.Ticks.ToString(culture));
                writer.WriteAttributeString("sourceStart", clip.SourceStart.Current.Ticks.ToString(culture));
                writer.WriteAttributeString("sourceLength", clip.SourceLength.Current.Ticks.ToString(culture));
                writer.WriteAttributeString("volume", clip.Volume.ToString(culture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a drawing track in two parts: the drawing objects with their style and keyframes,
        /// then the groups, which refer to objects by position in track.Objects.
        /// </summary>
        public static void WriteDrawingTrack(XmlWriter writer, Project project, DrawingTrack track)
        {
            var culture = CultureInfo.InvariantCulture;

            writer.WriteStartElement("drawingTrack");
            writer.WriteAttributeString("length", track.Length.Current.ToString(culture));

            #region write drawing objects
            writer.WriteStartElement("objects");

            foreach (DrawingObject drawingObject in track.Objects)
            {
                if (drawingObject is PathObject)
                {
                    PathObject path = (PathObject)drawingObject;
                    writer.WriteStartElement("path");

                    // The segments element carries the path's start point and closed flag. Each
                    // line segment adds only its end point, and each Bezier segment adds its end
                    // point and two control points; segments of any other type are not written.
                    writer.WriteStartElement("segments");
                    writer.WriteAttributeString("startPoint", EncodePoint(path.StartPoint));
                    writer.WriteAttributeString("closed", path.IsClosed.ToString(culture));
                    foreach (DrawingPathSegment segment in path.Segments)
                    {
                        if (segment is LinePathSegment)
                        {
                            writer.WriteStartElement("lineSegment");
                            writer.WriteAttributeString("endPoint", EncodePoint(segment.EndPoint));
                            writer.WriteEndElement();
                        }
                        else if (segment is BezierPathSegment)
                        {
                            writer.WriteStartElement("bezierSegment");
                            writer.WriteAttributeString("endPoint", EncodePoint(segment.EndPoint));
                            writer.WriteAttributeString("control1", EncodePoint(((BezierPathSegment)segment).Control1));
                            writer.WriteAttributeString("control2", EncodePoint(((BezierPathSegment)segment).Control2));
                            writer.WriteEndElement();
                        }
                    }
                    // Closes only segments. The path element stays open so the shared object data
                    // below is written inside it.
                    writer.WriteEndElement();
                }
                else if (drawingObject is EllipseObject)
                {
                    // An ellipse writes no data of its own. Its element holds only the shared
                    // properties below and is closed at the end of the loop body.
                    writer.WriteStartElement("ellipse");
                }
                else if (drawingObject is TextObject)
                {
                    writer.WriteStartElement("text");
                    writer.WriteElementString("content", ((TextObject)drawingObject).Text);
                    writer.WriteElementString("fontFamily", ((TextObject)drawingObject).FontFamily.Current);
                }
                else
                {
                    // Unknown object types are skipped before any element is started, so nothing
                    // is left open. They still occupy positions in track.Objects, which is what
                    // group objectIndex values count.
                    continue;
                }
                // Everything from here on applies to every written object type and goes inside the
                // path, ellipse or text element opened above.
                writer.WriteElementString("startFrame", drawingObject.StartFrame.ToString(culture));
                writer.WriteElementString("frameSpan", drawingObject.FrameSpan.ToString(culture));

                // The line element is left out entirely when the object has no outline.
                if (drawingObject.HasLine.Current)
                {
                    writer.WriteStartElement("line");
                    writer.WriteAttributeString("thickness", drawingObject.LineWidth.Current.ToString(culture));
                    writer.WriteAttributeString("color", EncodeColor(drawingObject.LineColor.Current));
                    writer.WriteEndElement();
                }

                // Only color and image fills produce a fill element. It holds either an #AARRGGBB
                // color or the image's position in project.ImportedDrawingImages; any other fill
                // type writes no fill.
                if (drawingObject.FillType.Current == FillType.Color)
                {
                    writer.WriteStartElement("fill");
                    writer.WriteAttributeString("color", EncodeColor(drawingObject.FillColor.Current));
                    writer.WriteEndElement();
                }
                else if (drawingObject.FillType.Current == FillType.Image)
                {
                    writer.WriteStartElement("fill");
                    writer.WriteAttributeString("imageIndex", project.ImportedDrawingImages.IndexOf(drawingObject.ImageResource.Current).ToString(culture));
                    writer.WriteEndElement();
                }

                // keyframes
                writer.WriteStartElement("keyframes");
                // Each keyframe is keyed by frame number and stores position and scale as "X, Y"
                // vectors, plus rotation and skew.
                foreach (var keyframe in drawingObject.KeyFrames)
                {
                    writer.WriteStartElement("keyframe");
                    writer.WriteAttributeString("frame", keyframe.Key.ToString(culture));
                    writer.WriteAttributeString("position", EncodeVector(keyframe.Value.Position));
                    writer.WriteAttributeString("scale", EncodeVector(keyframe.Value.Scale));
                    writer.WriteAttributeString("rotation", keyframe.Value.Rotation.ToString(culture));
                    writer.WriteAttributeString("skew", keyframe.Value.Skew.ToString(culture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Closes the path, ellipse or text element opened for this object.
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            #endregion

            #region write drawing groups
            // Groups come after all objects and refer to them by position in track.Objects, not by
            // their order in the written objects list.
            writer.WriteStartElement("groups");

            foreach (DrawingGroup group in track.Groups)
            {
                WriteGroup(writer, track, group);
            }

            writer.WriteEndElement();
            #endregion

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a group recursively: nested groups first, each as a full group element, then the
        /// group's own objects as positions in track.Objects. For example, an object stored third
        /// in the track is written as objectIndex 2.
        /// </summary>
        public static void WriteGroup(XmlWriter writer, DrawingTrack track, DrawingGroup group)
        {
            var culture = CultureInfo.InvariantCulture;

            writer.WriteStartElement("group");

            // children
            writer.WriteStartElement("groups");
            foreach (DrawingGroup child in group.Groups)
            {
                WriteGroup(writer, track, child);
            }
            writer.WriteEndElement();

            // direct dependencies
            writer.WriteStartElement("objects");
            foreach (DrawingObject dobj in group.DrawingObjects)
            {
                writer.WriteElementString("objectIndex", track.Objects.IndexOf(dobj).ToString(culture));
            }
            writer.WriteEndElement();

            writer.WriteEndElement();

        }

        /// <summary>
        /// Video clips are read from the Clips table as dynamic tuples. The names resource,
        /// startTime, sourceStart and length are therefore resolved only at run time, and a
        /// mismatch throws during saving rather than at compile time.
        /// </summary>
        public static void WriteVideoTrack(XmlWriter writer, Project project, VideoTrack track)
        {
            var culture = CultureInfo.InvariantCulture;

            writer.WriteStartElement("videoTrack");

            foreach (dynamic clip in track.Clips.Tuples)
            {
                writer.WriteStartElement("videoClip");
                // resourceIndex is the clip's position in project.ImportedVideo, matching the
                // order written under importedVideo.
                writer.WriteAttributeString("resourceIndex", project.ImportedVideo.IndexOf(clip.resource).ToString(culture));
                writer.WriteAttributeString("startTime", clip.startTime.Ticks.ToString(culture));
                writer.WriteAttributeString("sourceStart", clip.sourceStart.Ticks.ToString(culture));
                writer.WriteAttributeString("length", clip.length.Ticks.ToString(culture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes all scroll-up titles, then all centered titles, then all subtitles, each from a
        /// join of track.Clips with that kind's table. The output is grouped by kind, not sorted by
        /// start time across kinds.
        /// </summary>
        public static void WriteTitlesTrack(XmlWriter writer, Project project, MyTitlesTrack track)
        {
            var culture = CultureInfo.InvariantCulture;

            writer.WriteStartElement("titlesTrack");

            // Unlike the other two kinds, scroll-up titles store lines per second and lines per
            // screen instead of a duration and a font height.
            foreach (dynamic scrollup in track.Clips.Join(track.ScrollUpTable).Tuples)
            {
                writer.WriteStartElement("scrollUpTitles");
                writer.WriteAttributeString("startTime", scrollup.startTime.Ticks.ToString(culture));
                writer.WriteElementString("text", scrollup.text);
                writer.WriteElementString("fontFamily", scrollup.fontFamily);
                writer.WriteElementString("linesPerSecond", scrollup.linesPerSecond.ToString(culture));
                writer.WriteElementString("linesPerScreen", scrollup.linesPerScreen.ToString(culture));
                // Title colors go through EncodeColorRgb, so only red, green and blue are kept.
                writer.WriteElementString("textColor", EncodeColorRgb(scrollup.textColor));
                writer.WriteEndElement();
            }

            // Centered titles and subtitles write the same fields in the same order and differ
            // only in their element name.
            foreach (dynamic centered in track.Clips.Join(track.CenteredTable).Tuples)
            {
                writer.WriteStartElement("centeredTitles");
                writer.WriteAttributeString("startTime", centered.startTime.Ticks.ToString(culture));
                writer.WriteElementString("text", centered.text);
                writer.WriteElementString("fontFamily", centered.fontFamily);
                writer.WriteElementString("duration", centered.duration.Ticks.ToString(culture));
                writer.WriteElementString("fontHeight", centered.fontHeight.ToString(culture));
                writer.WriteElementString("textColor", EncodeColorRgb(centered.textColor));
                writer.WriteEndElement();
            }

            foreach (dynamic subtitle in track.Clips.Join(track.SubtitlesTable).Tuples)
            {
                writer.WriteStartElement("subtitles");
                writer.WriteAttributeString("startTime", subtitle.startTime.Ticks.ToString(culture));
                writer.WriteElementString("text", subtitle.text);
                writer.WriteElementString("fontFamily", subtitle.fontFamily);
                writer.WriteElementString("duration", subtitle.duration.Ticks.ToString(culture));
                writer.WriteElementString("fontHeight", subtitle.fontHeight.ToString(culture));
                writer.WriteElementString("textColor", EncodeColorRgb(subtitle.textColor));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
