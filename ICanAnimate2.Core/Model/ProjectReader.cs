/*
 * Rebuilds an in-memory Project from the XML project file in a project folder. LoadProject reads
 * the root element and picks a loader by its formatVersion. Version 1 is read here, version 2 goes
 * to ProjectReaderV2, and any other value throws. The version 1 path fills project settings and
 * the imported audio, video and drawing-image lists before it builds clips, because tracks refer
 * to those lists by position. Small helpers turn text into colours, vectors and points, and the
 * saved active clip index is resolved only once every clip exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
	public static class ProjectReader
	{
		/// <summary>
		/// Invariant culture makes "1.5" parse the same on every machine; a locale with a decimal
		/// comma would otherwise misread or reject the saved numbers.
		/// </summary>
		private static IFormatProvider Inv
		{
			get { return CultureInfo.InvariantCulture; }
		}
		
		/// <summary>
		/// Loads a project
		/// </summary>
		public static Project LoadProject(string projectFolder, int projectId, ApplicationModel appModel, out Clip activeClip)
		{
			// The root must be named "ica2Project" and must carry a formatVersion attribute; if
			// either is missing, Element or Attribute returns null and the next line throws a
			// NullReferenceException.
			XElement projectElement = XDocument.Load(Path.Combine(projectFolder, ProjectStructureConstants.ProjectFilename)).Element("ica2Project");
			
			string formatVersion = projectElement.Attribute("formatVersion").Value;
			// The version is compared as an exact string, so a value such as "1.0" ends in the
			// FormatException below. Only the version 1 loader receives appModel.
			if (formatVersion == "1") {
				return LoadV1Project(projectFolder, projectId, projectElement, appModel, out activeClip);
			}
			else if (formatVersion == "2") {
				return ProjectReaderV2.LoadV2Project(projectFolder, projectId, projectElement, out activeClip);
			}
			else {
				throw new FormatException("Cannot load project with version " + formatVersion);
			}
		}
		
		/// <summary>
		/// Optional elements that are absent leave the values set by the Project constructor;
		/// aspectRatio and clips have no null checks and must be present.
		/// </summary>
		private static Project LoadV1Project(string projectFolder, int projectId, XElement projectElement, ApplicationModel appModel, out Clip activeClip)
		{
			Project project = new Project(projectFolder, projectId);
			
			if (projectElement.Attribute("userSaved") != null) {
				// Boolean.Parse accepts "true" or "false" in any letter case and throws on
				// anything else.
				project.UserSaved = Boolean.Parse(projectElement.Attribute("userSaved").Value);
			}
			
			if (projectElement.Element("frameCounter") != null) {
				project.FrameCounter = Int32.Parse(projectElement.Element("frameCounter").Value);
			}

			if (projectElement.Element("recordingCounter") != null) {
				project.RecordingCounter = Int32.Parse(projectElement.Element("recordingCounter").Value);
			}
			
			project.AspectRatio.Current = ProjectEncoding.DecodeAspect(projectElement.Element("aspectRatio").Value);
			if (projectElement.Element("fps") != null) {
				// The explicit XElement conversion reads the number in XML format, such as "12.5",
				// whatever the current culture is.
				project.Fps.Current = (double) projectElement.Element("fps");
			}

		    // The index is only held here, because project.Clips is still empty; it is turned into
		    // a clip after the clip loop.
		    int? activeClipIndex = null;

            XElement viewStateElement = projectElement.Element("viewState");
            if (viewStateElement != null)
            {
                XElement activeClipIndexElement = viewStateElement.Element("activeClipIndex");
                int parsedIndex;
                // A missing or non-numeric index leaves the project with no active clip instead of
                // failing the load.
                if (activeClipIndexElement != null && Int32.TryParse(activeClipIndexElement.Value, out parsedIndex))
                {
                    activeClipIndex = parsedIndex;
                }
            }

            // The order of entries in these lists matters: audio clips point into ImportedAudio by
            // clipIndex, video tracks into ImportedVideo by resourceIndex, and image fills into
            // ImportedDrawingImages by imageIndex.
            if (projectElement.Element("importedAudio") != null)
            {
                foreach (var audioFileElement in projectElement.Element("importedAudio").Elements("audioFile"))
                {
                    string relativePath = audioFileElement.Attribute("relativePath").Value;
                    project.ImportedAudio.Add(new AudioProjectResource(project, relativePath));
                }
            }

            if (projectElement.Element("importedVideo") != null) {
				foreach (var videoFileElement in projectElement.Element("importedVideo").Elements("resource")) {
					string relativePath = videoFileElement.Attribute("relativePath").Value;
					project.ImportedVideo.Add(new ProjectResource(project, relativePath));
				}
			}


            if (projectElement.Element("importedDrawingImages") != null)
            {
                foreach (var fileElement in projectElement.Element("importedDrawingImages").Elements("file"))
                {
                    string relativePath = fileElement.Attribute("relativePath").Value;
                    project.ImportedDrawingImages.Add(new ProjectResource(project, relativePath));
                }
            }
			
			// Each clip is created by name and its tracks are appended in file order; track
			// elements with any other name are skipped without error.
			foreach (var clipElement in projectElement.Element("clips").Elements("clip")) {
				var clip = project.AddEmptyClip(clipElement.Attribute("name").Value);
				
				if (clipElement.Attribute("frameCounter") != null) {
					clip.FrameCounter = Int32.Parse(clipElement.Attribute("frameCounter").Value);
				}
				if( clipElement.Element("backgroundColor") != null ) {
					clip.BackgroundColor.Current = DecodeColor(clipElement.Element("backgroundColor").Value);
				}
				if (clipElement.Element("introTransition") != null) {
					try {
						// Enum.Parse is case-sensitive, and an unknown name throws into the empty
						// catch, so a bad transition keeps the clip's default instead of aborting
						// the load.
						clip.IntroTransition.Current = (TransitionType)Enum.Parse(typeof(TransitionType), (string)clipElement.Element("introTransition"));
					}
					catch {
						
					}			
				}
				if(clipElement.Element("frameMultiplier") != null) {
					clip.FrameMultiplier.Current = (int) clipElement.Element("frameMultiplier");
				}
				
				foreach (var trackElement in clipElement.Element("tracks").Elements()) {
					if( trackElement.Name == "stopMotionTrack" ) {
						clip.Tracks.Add(ReadStopMotionTrack(project, trackElement));
					}
					else if(trackElement.Name == "audioTrack"){
						clip.Tracks.Add(ReadAudioTrack(project, trackElement));
					}
					else if(trackElement.Name == "drawingTrack"){
						clip.Tracks.Add(ReadDrawingTrack(project, trackElement));
					}
					else if(trackElement.Name == "videoTrack"){
						clip.Tracks.Add(ReadVideoTrack(appModel, project, trackElement));
					}
					else if(trackElement.Name == "titlesTrack"){
						clip.Tracks.Add(ReadTitlesTrack(project, trackElement));
					}
				}
			}

            if (activeClipIndex.HasValue) {
                // The saved index is used without a range check against the number of clips that
                // were loaded.
                activeClip = project.Clips[activeClipIndex.Value];
            }
            else {
                activeClip = null;
            }
			
			return project;
		}
		
		/// <summary>
		/// Accepts "#RRGGBB" or "#AARRGGBB"; with six digits the alpha stays 255. For example,
		/// "#80FF0000" gives a=128, r=255, g=0, b=0, while "#00FF00" gives a=255, r=0, g=255, b=0.
		/// With fewer than six digits Substring throws, and with seven the last digit is ignored.
		/// </summary>
		private static Color DecodeColor(string text)
		{
			string value = text.ToString();
			value = value.Replace("#", ""); 
    	    byte a = Convert.ToByte("ff", 16); 
        	byte start = 0;
    	    if (value.Length == 8) { 
	            a = Convert.ToByte(value.Substring(start, 2), 16); 
	            start = 2; 
        	} 
	        byte r = Convert.ToByte(value.Substring(start, 2), 16); 
	        start += 2; 
	        byte g = Convert.ToByte(value.Substring(start, 2), 16); 
	        start += 2; 
	        byte b = Convert.ToByte(value.Substring(start, 2), 16); 
	        return Color.FromArgb(a, r, g, b); 
		}
		
		/// <summary>
		/// Reads "x,y" in invariant format, so "1.5,-2" gives (1.5, -2); parts after the second are
		/// ignored, and text without a comma throws IndexOutOfRangeException.
		/// </summary>
		private static Vector DecodeVector(string text)
		{
			string[] xy = text.Split(new char[] { ',' });
			return new Vector(Double.Parse(xy[0], Inv), Double.Parse(xy[1], Inv));
		}

        private static Point DecodePoint(string text)
        { 
			string[] xy = text.Split(new char[] { ',' });
			return new Point(Double.Parse(xy[0], Inv), Double.Parse(xy[1], Inv));
        }
		
		/// <summary>
		/// Builds one Frame per "frame" element from its three image paths, read under the
		/// attribute names exactly as written, then adds the optional aperture sizes, transform and
		/// masks and the required chroma key settings.
		/// </summary>
		private static StopMotionTrack ReadStopMotionTrack(Project project, XElement trackElement)
		{
			var track = new StopMotionTrack(Track.AllocId());

			foreach (var frameElement in trackElement.Element("frames").Elements("frame")) {
				var frame = new Frame(frameElement.Attribute("rawImagePath").Value, frameElement.Attribute("previewPathPath").Value, frameElement.Attribute("thumbnailPath").Value, Frame.AllocId());
				XElement aperturesElement = frameElement.Element("apertures");
				if (aperturesElement != null) {
					XElement clean = aperturesElement.Element("cleanAperture");
					if (clean != null) {
						Vector v = DecodeVector(clean.Attribute("size").Value);
						// Sizes are saved as "width,height" and are read with the vector decoder,
						// so "1920,1080" becomes a 1920 by 1080 Size.
						frame.CleanAperture = new Size(v.X, v.Y);
					}
					
					XElement production = aperturesElement.Element("productionAperture");
					if (production != null) {
						Vector v = DecodeVector(production.Attribute("size").Value);
						frame.ProductionAperture = new Size(v.X, v.Y);
					}
				}
				
				XElement transformElement = frameElement.Element("transform");
				if (transformElement != null) {
					// Unlike the intro transition, an unknown transform name is not caught here
					// and fails the whole load.
					frame.FrameTransform = (CaptureFeedTransform) Enum.Parse(typeof(CaptureFeedTransform), transformElement.Value);
				}
				XElement chromaKeyElement = frameElement.Element("chromaKeySettings");
				// Every frame must have a chromaKeySettings element with all four attributes, or
				// this throws.
				frame.ChromaKeySettings.Current = new ChromaKeySettings(){
						Enabled=(bool)chromaKeyElement.Attribute("enabled"),
						Tolerance=(double)chromaKeyElement.Attribute("tolerance"),
						Smoothing=(double)chromaKeyElement.Attribute("smoothing"),
						Color=DecodeColor(chromaKeyElement.Attribute("keyColor").Value)};
				
				if (frameElement.Element("maskObjects") != null) {
					foreach (var maskObject in frameElement.Element("maskObjects").Elements()) {
						// Only polygon masks are read; mask elements of any other kind are
						// ignored.
						if (maskObject.Name == "polygonMask") {
							PolygonMaskShape mask = new PolygonMaskShape();
							foreach (var point in maskObject.Element("points").Elements("point")) {
								mask.Points.Add(DecodePoint(point.Attribute("coordinates").Value));
							}
							frame.MaskShapes.Add(mask);
						}
					}
				}
				
				track.Frames.Add(frame);	
			}
			return track;
		}
		
		/// <summary>
		/// Start, source start and length are stored as ticks of 100 ns, so startTime="10000000" is
		/// one second. Entries whose clipIndex is outside ImportedAudio are dropped without error.
		/// </summary>
		private static AudioTrack ReadAudioTrack(Project project, XElement trackElement)
		{
			var track = new AudioTrack(Track.AllocId());
			
			foreach (var audioClipElement in trackElement.Elements("audioClip")) {
				int sourceIndex = (int) audioClipElement.Attribute("clipIndex");
				if (sourceIndex >= 0 && sourceIndex < project.ImportedAudio.Count) {
					var theClip = new AudioClip(AudioClip.AllocId()) {
							Source = project.ImportedAudio[sourceIndex], 
							StartTime     = new ICanAnimate2.ReactiveModel.Value<TimeSpan>(TimeSpan.FromTicks((long) audioClipElement.Attribute("startTime"))),
							SourceStart   = new ICanAnimate2.ReactiveModel.Value<TimeSpan>(TimeSpan.FromTicks((long) audioClipElement.Attribute("sourceStart"))),
							SourceLength  = new ICanAnimate2.ReactiveModel.Value<TimeSpan>(TimeSpan.FromTicks((long) audioClipElement.Attribute("sourceLength"))),
							Volume = (float) audioClipElement.Attribute("volume")
						};
					track.AudioClips.Add(theClip);
				}
			}
			return track;
		}
		
		
		
		private static DrawingTrack ReadDrawingTrack(Project project, XElement trackElement)
		{
			var track = new DrawingTrack(Track.AllocId());
			
			// The length attribute is required; the cast throws if it is missing.
			track.Length.Current = (int) trackElement.Attribute("length");
			
			// Each child element becomes one drawing object; elements of unknown kinds reach
			// continue before any shared settings are read, so they never enter track.Objects.
			foreach (var objElement in trackElement.Element("objects").Elements()) {
				DrawingObject obj = null;
				if (objElement.Name == "rectangle") {
					obj = PathObject.CreateRectangle();
				}
				else if (objElement.Name == "ellipse") {
					obj = new EllipseObject();
				}
				else if (objElement.Name == "polygon") {
					// A polygon is loaded as an open PathObject: the first point is the start and
					// each further point adds a line segment, so three points give a start point
					// and two segments.
					List<Point> points = new List<Point>();
					foreach (var pointElement in objElement.Element("points").Elements("point")) {
						points.Add(DecodePoint(pointElement.Attribute("coordinates").Value));
					}
					// A polygon with no points has nothing to draw and is skipped, as unknown kinds
					// are.
					if (points.Count > 0) {
						var poly = new PathObject();
						poly.IsClosed = false;
						poly.StartPoint = points[0];
						for (int i = 1; i < points.Count; i++) {
							poly.Segments.Add(new LinePathSegment() { EndPoint = points[i]});
						}
						obj = poly;
					}
					else {
						continue;
					}
				}
				else if (objElement.Name == "path") {
					PathObject path = new PathObject();
					XElement segmentsElement = objElement.Element("segments");
					// The closed and startPoint attributes are required on the segments element.
					path.IsClosed = (bool) segmentsElement.Attribute("closed");
					path.StartPoint = DecodePoint(segmentsElement.Attribute("startPoint").Value);
					// Segment elements of other kinds are skipped, and the rest are kept in file
					// order.
					foreach (var segmentElement in segmentsElement.Elements()) {
						if (segmentElement.Name == "lineSegment") {
							path.Segments.Add(new LinePathSegment() { EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value)});
						}
						else if (segmentElement.Name == "bezierSegment") {
							path.Segments.Add(new BezierPathSegment() { 
								EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value),
								Control1 = DecodePoint(segmentElement.Attribute("control1").Value),
								Control2 = DecodePoint(segmentElement.Attribute("control2").Value)
							});
						}
					}
					obj = path;
				}
				else if (objElement.Name == "text") {
					obj = new TextObject() { 
						Text = objElement.Element("content").Value,
						FontFamily = { Current = objElement.Element("fontFamily").Value }
					};
				}
				else {
					continue;
				}

				// StartFrame and FrameSpan keep the object's defaults when their elements are
				// absent.
				var startFrameElement = objElement.Element("startFrame");
				if (startFrameElement != null) {
					obj.StartFrame = Int32.Parse(startFrameElement.Value);
				}
				var frameSpanElement = objElement.Element("frameSpan");
				if (frameSpanElement != null) {
					obj.FrameSpan = Int32.Parse(frameSpanElement.Value);
				}
				
					
				var lineElement = objElement.Element("line");
				if (lineElement != null) {
					obj.HasLine.Current = true;
					obj.LineWidth.Current = (double) lineElement.Attribute("thickness");
					obj.LineColor.Current = DecodeColor((string)lineElement.Attribute("color"));
				}
				else {
					obj.HasLine.Current = false;
				}
				
				// Fill starts at None; when both attributes exist, colour wins over image. An
				// out-of-range image index still sets the Image fill type but assigns no resource.
				obj.FillType.Current = FillType.None;
				var fillElement = objElement.Element("fill");
				if (fillElement != null) {
					var colorAttr = fillElement.Attribute("color");
					var imageIndexAttr = fillElement.Attribute("imageIndex");
					
					if (colorAttr != null) {
						obj.FillType.Current = FillType.Color;
						obj.FillColor.Current = DecodeColor((string) colorAttr);
					}
					else if (imageIndexAttr != null) {
					    obj.FillType.Current = FillType.Image;
					    int index = (int) imageIndexAttr;
					    if (index >= 0 && index < project.ImportedDrawingImages.Count) {
					        obj.ImageResource.Current = project.ImportedDrawingImages[index];
					    }
					}
				}
				
				
				// The keyframes element is required on every object; each keyframe is keyed by its
				// frame number, and rotation and skew keep their defaults when absent.
				var keyframesElement = objElement.Element("keyframes");
				foreach (var keyframeElement in keyframesElement.Elements("keyframe")) {
					int frameNum = (int) keyframeElement.Attribute("frame");
					DrawingKeyFrame keyframe = new DrawingKeyFrame() {
						Position = DecodeVector((string)keyframeElement.Attribute("position")),
						Scale    = DecodeVector((string)keyframeElement.Attribute("scale"))
					};
					if (keyframeElement.Attribute("rotation") != null) {
						keyframe.Rotation = (double) keyframeElement.Attribute("rotation");
					}
					if (keyframeElement.Attribute("skew") != null) {
						keyframe.Skew = (double) keyframeElement.Attribute("skew");
					}
					
					obj.KeyFrames.Add(frameNum, keyframe);
				}
				
				track.Objects.Add(obj);
			}
			
			// Groups are read after all objects because they refer to them by position in
			// track.Objects, which counts only the objects actually added, not skipped elements.
			if (trackElement.Element("groups") != null) {
				foreach (var groupElement in trackElement.Element("groups").Elements()) {
					track.Groups.Add(ReadDrawingGroup(track, groupElement));
				}
			}
			
			return track;
		}
		
		/// <summary>
		/// Reads nested groups first, recursively, then member objects; every group element needs
		/// both a "groups" and an "objects" child, even if empty.
		/// </summary>
		private static DrawingGroup ReadDrawingGroup(DrawingTrack track, XElement groupElement)
		{
			DrawingGroup result = new DrawingGroup();
			
			foreach (var g in groupElement.Element("groups").Elements()) {
				result.Groups.Add(ReadDrawingGroup(track, g));
			}
			
			foreach (var o in groupElement.Element("objects").Elements()) {
				// Each child's text is an object index; values outside track.Objects are dropped.
				int objectIndex = (int) o;
				if (objectIndex >= 0 && objectIndex < track.Objects.Count) {
					result.DrawingObjects.Add(track.Objects[objectIndex]);
				}
			}
			return result;
		}
		
		private static VideoTrack ReadVideoTrack(ApplicationModel appModel, Project project, XElement trackElement)
		{
			// The index is used without a range check against ImportedVideo.
			int resourceIndex = (int) trackElement.Attribute("resourceIndex");
			var resource = project.ImportedVideo[resourceIndex];
			
			var track = new VideoTrack(Track.AllocId());
			int clipId = VideoTrack.AllocID();
			// The whole video becomes one clip starting at time zero, with its length taken from
			// the video cache's duration for the resource file.
			var dur = appModel.MediaRendering.VideoCache.GetDuration(resource.AbsolutePath);
			track.Clips.Insert(new { id = clipId, resource = resource, 
			                         startTime = TimeSpan.Zero, sourceStart = TimeSpan.Zero, length = dur });
			return track;
		}
		
		private static MyTitlesTrack ReadTitlesTrack(Project project, XElement trackElement)
		{
			var track = new MyTitlesTrack(Track.AllocId(), project);
			int clipId = MyTitlesTrack.AllocID();
			
			// The text, fontFamily, linesPerSecond and linesPerScreen elements are all required; a
			// missing one throws.
			string titleText = trackElement.Element("text").Value;
			string fontFamily = trackElement.Element("fontFamily").Value;
			double linesPerSecond = (double) trackElement.Element("linesPerSecond");
			double linesPerScreen = (double) trackElement.Element("linesPerScreen");
				
			// A titles track always loads as a single scroll-up clip starting at time zero. Its
			// scroll settings go in ScrollUpTable under the same clipId, which links the two rows.
			// Version 1 files keep no text colour, so the default one is used.
			track.Clips.Insert(new { id = clipId, type = TitlesClipType.ScrollUp, startTime = TimeSpan.Zero });
			track.ScrollUpTable.Insert(new { id = clipId, linesPerScreen = linesPerScreen, linesPerSecond = linesPerSecond, fontFamily = fontFamily, text = titleText, textColor = TitlesDefaults.DefaultTextColor });
			
			
			return track;
		}
		
		
	}
}
