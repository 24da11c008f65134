using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;


using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Model {
  public static class ProjectReaderV2 {
    private static IFormatProvider Inv {
      get { return CultureInfo.InvariantCulture; }
    }

    public static Project LoadV2Project(string projectFolder, int projectId, XElement projectElement, out Clip activeClip) {
      Project project = new Project(projectFolder, projectId);

      if (projectElement.Attribute("userSaved") != null) {
        project.UserSaved = bool.Parse(projectElement.Attribute("userSaved").Value);
      }

      if (projectElement.Element("frameCounter") != null) {
        project.FrameCounter = int.Parse(projectElement.Element("frameCounter").Value);
      }

      if (projectElement.Element("recordingCounter") != null) {
        project.RecordingCounter = int.Parse(projectElement.Element("recordingCounter").Value);
      }

      project.AspectRatio.Current = ProjectEncoding.DecodeAspect(projectElement.Element("aspectRatio").Value);


      if(projectElement.Element("fps") != null) {
        project.Fps.Current = (double)(projectElement.Element("fps"));
      }

      int? activeClipIndex = null;
      
      XElement viewElement = projectElement.Element("viewState");
      if (viewElement != null) {
        XElement clipIndexElement = viewElement.Element("activeClipIndex");
        int activeClipIndexTemp;
        if (clipIndexElement != null && int.TryParse(clipIndexElement.Value, out activeClipIndexTemp)) {
          activeClipIndex = activeClipIndexTemp;
        }
      }

      if (projectElement.Element("importedAudio") != null) {
        foreach (XElement audioFileElement in projectElement.Element("importedAudio").Elements("audioFile")) {
          string source = audioFileElement.Attribute("relativePath").Value;
          project.ImportedAudio.Add(new AudioProjectResource(project, source));
        }
      }

      if (projectElement.Element("importedVideo") != null) {
        foreach (XElement resourceElement in projectElement.Element("importedVideo").Elements("resource")) {
          string source = resourceElement.Attribute("relativePath").Value;
          project.ImportedVideo.Add(new ProjectResource(project, source));
        }
      }

      if (projectElement.Element("importedDrawingImages") != null) {
        foreach (XElement fileElement in projectElement.Element("importedDrawingImages").Elements("file")) {
          string source = fileElement.Attribute("relativePath").Value;
          project.ImportedDrawingImages.Add(new ProjectResource(project, source));
        }
      }

      foreach (XElement clipElement in projectElement.Element("clips").Elements("clip")) {
        Clip clip = project.AddEmptyClip(clipElement.Attribute("name").Value);
        if (clipElement.Attribute("frameCounter") != null) {
          clip.FrameCounter = int.Parse(clipElement.Attribute("frameCounter").Value);
        }

        if (clipElement.Element("backgroundColor") != null) {
          clip.BackgroundColor.Current = DecodeColor(clipElement.Element("backgroundColor").Value);
        }
        

        if (clipElement.Element("introTransition") != null) {
          try {
            clip.IntroTransition.Current = (TransitionType)Enum.Parse(typeof(TransitionType), (string)clipElement.Element("introTransition"));
          } catch { 
            // unknown transition!
          }
        }

        if (clipElement.Element("frameMultiplier") != null) {
          clip.FrameMultiplier.Current = (int)clipElement.Element("frameMultiplier");
        }

        foreach (var trackElement in clipElement.Element("tracks").Elements()) {
          if (trackElement.Name == "stopMotionTrack") {
            clip.Tracks.Add(ReadStopMotionTrack(project, trackElement));
          } else if (trackElement.Name == "audioTrack") {
            clip.Tracks.Add(ReadAudioTrack(project, trackElement));
          } else if (trackElement.Name == "drawingTrack") {
            clip.Tracks.Add(ReadDrawingTrack(project, trackElement));
          } else if (trackElement.Name == "videoTrack") {
            clip.Tracks.Add(ReadVideoTrack(project, trackElement));
          } else if (trackElement.Name == "titlesTrack") {
            clip.Tracks.Add(ReadTitlesTrack(project, trackElement));
          }
        }
      }

      XElement transitionsElement = projectElement.Element("transitions");
      if (transitionsElement != null) {
        var startColor = DecodeColor(transitionsElement.Attribute("startColor").Value);
        var endColor = DecodeColor(transitionsElement.Attribute("endColor").Value);
        foreach (var transitionElement in transitionsElement.Elements()) {
          TransitionType transitionType = TransitionNameToType(transitionElement.Name.ToString());
          if (transitionType != TransitionType.None) {
            int beforeClipIndex = (int)transitionElement.Attribute("beforeClip");
            TimeSpan duration = TimeSpan.FromTicks((long)transitionElement.Attribute("duration"));

            if (beforeClipIndex < project.Clips.Count) {
              project.Clips[beforeClipIndex].IntroTransition.Current = transitionType;
              project.Clips[beforeClipIndex].IntroTransitionDuration = duration;
            }
          }
        }
      }

      if (activeClipIndex != null) {
        activeClip = project.Clips[activeClipIndex.Value];
      } else {
        activeClip = null;
      }
      
      return project;
    }

    private static TransitionType TransitionNameToType(string name) {
      switch (name) {
        case "crossfade": return TransitionType.Crossfade;
        case "wipeLeftToRight": return TransitionType.WipeLeftToRight;
        case "wipeRightToLeft": return TransitionType.WipeRightToLeft;
        default: return TransitionType.None;
      }
    }

    private static Color DecodeColor(string text) {
      string hex = text.ToString();
      hex = hex.Replace("#", "");
      byte a = Convert.ToByte("ff", 16);
      byte start = 0;
      if (hex.Length == 8) {
        a = Convert.ToByte(hex.Substring(start, 2), 16);
        start = 2;
      }
      byte r = Convert.ToByte(hex.Substring(start, 2), 16);
      start += 2;
      byte g = Convert.ToByte(hex.Substring(start, 2), 16);
      start += 2;
      byte b = Convert.ToByte(hex.Substring(start, 2), 16);
      return Color.FromArgb(a, r, g, b);
    }

    private static Vector DecodeVector(string text) {
      string[] comps = text.Split(',');
      return new Vector(double.Parse(comps[0], Inv), double.Parse(comps[1], Inv));
    }

    private static Point DecodePoint(string text) {
      string[] comps = text.Split(',');
      return new Point(double.Parse(comps[0], Inv), double.Parse(comps[1], Inv));
    }


    private static StopMotionTrack ReadStopMotionTrack(Project project, XElement trackElement) {
      StopMotionTrack track = new StopMotionTrack(Track.AllocId());
      foreach (XElement frameElement in trackElement.Element("frames").Elements("frame")) {
        Frame frame = new Frame(frameElement.Attribute("rawImagePath").Value, frameElement.Attribute("previewPathPath").Value, frameElement.Attribute("thumbnailPath").Value, Frame.AllocId());
        XElement aperturesElement = frameElement.Element("apertures");
        if (aperturesElement != null) {
          XElement cleanApertureElement = aperturesElement.Element("cleanAperture");
          if (cleanApertureElement != null) {
            Vector size = DecodeVector(cleanApertureElement.Attribute("size").Value);
            frame.CleanAperture = new Size(size.X, size.Y);
          }
          XElement productionApertureElement = aperturesElement.Element("productionAperture");
          if (productionApertureElement != null) {
            Vector size = DecodeVector(productionApertureElement.Attribute("size").Value);
            frame.ProductionAperture = new Size(size.X, size.Y);
          }
        }
        XElement frameTransformElement = frameElement.Element("transform");
        if (frameTransformElement != null) {
          frame.FrameTransform = (CaptureFeedTransform)Enum.Parse(typeof(CaptureFeedTransform), frameTransformElement.Value);
        }


        XElement chromaKeyElement = frameElement.Element("chromaKeySettings");
        frame.ChromaKeySettings.Current = new ChromaKeySettings() {
          Enabled = (bool)(chromaKeyElement.Attribute("enabled")),
          Tolerance = (double)(chromaKeyElement.Attribute("tolerance")),
          Smoothing = (double)(chromaKeyElement.Attribute("smoothing")),
          Color = DecodeColor(chromaKeyElement.Attribute("keyColor").Value)
        };

        if (frameElement.Element("maskObjects") != null) {
          foreach (XElement child in frameElement.Element("maskObjects").Elements()) {
            if (child.Name == "polygonMask") {
              PolygonMaskShape mask = new PolygonMaskShape();
              foreach (XElement pointElement in child.Element("points").Elements("point")) {
                mask.Points.Add(DecodePoint(pointElement.Attribute("coordinates").Value));
              }
              frame.MaskShapes.Add(mask);
            }
          }
        }

        track.Frames.Add(frame);
      }
      return track;
    }

    private static AudioTrack ReadAudioTrack(Project project, XElement trackElement) {
      AudioTrack track = new AudioTrack(Track.AllocId());
      foreach (XElement audioClipElement in trackElement.Elements("audioClip")) {
        int index = (int)audioClipElement.Attribute("clipIndex");
        if (index >= 0 && index < project.ImportedAudio.Count) {
          AudioClip dest = new AudioClip(AudioClip.AllocId()) {
            Source = project.ImportedAudio[index],
            StartTime = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("startTime"))),
            SourceStart = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("sourceStart"))),
            SourceLength = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("sourceLength"))),
            Volume = (float)audioClipElement.Attribute("volume")
          };
          track.AudioClips.Add(dest);
        }
      }
      return track;
    }

    private static DrawingTrack ReadDrawingTrack(Project project, XElement trackElement) {
      DrawingTrack track = new DrawingTrack(Track.AllocId());
      track.Length.Current = (int)trackElement.Attribute("length");
      foreach (XElement child in trackElement.Element("objects").Elements()) {
        DrawingObject obj = null;
        if (child.Name == "rectangle") {
          obj = PathObject.CreateRectangle();
        } else if (child.Name == "ellipse") {
          obj = new EllipseObject();
        } else if (child.Name == "polygon") {
          List<Point> points = new List<Point>();
          foreach (XElement pointElement in child.Element("points").Elements("point")) {
            points.Add(DecodePoint(pointElement.Attribute("coordinates").Value));
          }
          if (points.Count > 0) {
            PathObject path = new PathObject();
            path.IsClosed = false;
            path.StartPoint = points[0];
            for(int i=1;i<points.Count;i++) {
              path.Segments.Add(new LinePathSegment() { EndPoint = points[i] });
            }
            obj = path;
          }
        } else if (child.Name == "path") {
          PathObject path = new PathObject();
          XElement segmentsElement = child.Element("segments");
          path.IsClosed = (bool)segmentsElement.Attribute("closed");
          path.StartPoint = DecodePoint(segmentsElement.Attribute("startPoint").Value);
          foreach (XElement segmentElement in segmentsElement.Elements()) {
            if (segmentElement.Name == "lineSegment") {
              path.Segments.Add(new LinePathSegment() { EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value) });
            } else if (segmentElement.Name == "bezierSegment") {
              path.Segments.Add(new BezierPathSegment() { 
                EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value), 
                Control1 = DecodePoint(segmentElement.Attribute("control1").Value),
                Control2 = DecodePoint(segmentElement.Attribute("control2").Value),
              });
            }
          }
          obj = path;
        } else if (child.Name == "text") {
          obj = new TextObject() {
            Text = child.Element("content").Value,
            FontFamily = { Current = child.Element("fontFamily").Value },
          };
        }
        else {
          continue;
        }

        XElement startFrameElement = child.Element("startFrame");
        if (startFrameElement != null)
          obj.StartFrame = int.Parse(startFrameElement.Value);
        XElement frameSpanElement = child.Element("frameSpan");
        if (frameSpanElement != null)
          obj.FrameSpan = int.Parse(frameSpanElement.Value);

        XElement lineElement = child.Element("line");
        if (lineElement != null) {
          obj.HasLine.Current = true;
          obj.LineWidth.Current = (double)lineElement.Attribute("thickness");
          obj.LineColor.Current = DecodeColor((string)lineElement.Attribute("color"));
        } else {
          obj.HasLine.Current = false;
        }
        obj.FillType.Current = FillType.None;
        XElement fillElement = child.Element("fill");
        if (fillElement != null) {
          if (fillElement.Attribute("color") != null) {
            obj.FillType.Current = FillType.Color;
            obj.FillColor.Current = DecodeColor((string)fillElement.Attribute("color"));
          }else if (fillElement.Attribute("imageIndex") != null) {
            obj.FillType.Current = FillType.Image;
            int imageIndex = (int)fillElement.Attribute("imageIndex");
            if(imageIndex>=0 && imageIndex < project.ImportedDrawingImages.Count) {
              obj.ImageResource.Current = project.ImportedDrawingImages[imageIndex];
            }
          }
        }

        foreach(XElement keyframeElement in child.Element("keyframes").Elements("keyframe")) {
          int frame = (int)keyframeElement.Attribute("frame");
          DrawingKeyFrame keyFrame = new DrawingKeyFrame() {
            Position = DecodeVector((string)keyframeElement.Attribute("position")),
            Scale = DecodeVector((string)keyframeElement.Attribute("scale"))
          };
          if (keyframeElement.Attribute("rotation") != null) {
            keyFrame.Rotation = (double)keyframeElement.Attribute("rotation");
          }
          if (keyframeElement.Attribute("skew") != null) {
            keyFrame.Skew = (double)keyframeElement.Attribute("skew");
          }
          obj.KeyFrames.Add(frame, keyFrame);
        }

        track.Objects.Add(obj);
      }

      if (trackElement.Element("groups") != null) {
        foreach (XElement child in trackElement.Element("groups").Elements()) {
          track.Groups.Add(ReadDrawingGroup(track, child));
        }
      }

      return track;
    }


    private static DrawingGroup ReadDrawingGroup(DrawingTrack track, XElement groupElement) {
      DrawingGroup group = new DrawingGroup();
      foreach (XElement child in groupElement.Element("groups").Elements()) {
        group.Groups.Add(ReadDrawingGroup(track, child));
      }
      foreach (XElement child in groupElement.Element("objects").Elements()) {
        int index = (int)child;
        if (index >= 0 && index < track.Objects.Count) {
          group.DrawingObjects.Add(track.Objects[index]);
        }
      }
      return group;
    }

    private static VideoTrack ReadVideoTrack(Project project, XElement trackElement) {
      VideoTrack track = new VideoTrack(Track.AllocId());

      foreach (XElement videoClip in trackElement.Elements("videoClip")) {
        var resourceIndex = (int)videoClip.Attribute("resourceIndex");
        var startTime = TimeSpan.FromTicks((long)videoClip.Attribute("startTime"));
        var sourceStart = TimeSpan.FromTicks((long)videoClip.Attribute("sourceStart"));
        var length = TimeSpan.FromTicks((long)videoClip.Attribute("length"));
        var id = VideoTrack.AllocID();
        var resource = project.ImportedVideo[resourceIndex];
        track.Clips.Insert(new { id = id, resource = resource, startTime = startTime, sourceStart = sourceStart, length = length });
      }

      return track;
    }

    private static MyTitlesTrack ReadTitlesTrack(Project project, XElement trackElement) {
      MyTitlesTrack track = new MyTitlesTrack(Track.AllocId(), project);
      foreach (XElement child in trackElement.Elements()) {
        if (child.Name == "scrollUpTitles") {
          var id = MyTitlesTrack.AllocID();
          var startTime = TimeSpan.FromTicks((long)child.Attribute("startTime"));
          var text = child.Element("text").Value;
          var fontFamily = child.Element("fontFamily").Value;
          var linesPerSecond = (double)child.Element("linesPerSecond");
          var linesPerScreen = (double)child.Element("linesPerScreen");
          var textColor = global::System.Windows.Media.Colors.White;

          if (child.Element("textColor") != null) {
            textColor = DecodeColor((string)child.Element("textColor"));
          }
          track.Clips.Insert(new { id = id, type = TitlesClipType.ScrollUp, startTime = startTime });
          track.ScrollUpTable.Insert(new { id = id, linesPerScreen = linesPerScreen, linesPerSecond = linesPerSecond, fontFamily = fontFamily, text = text, textColor = textColor });
        }
        else if (child.Name == "centeredTitles") {
          var id = MyTitlesTrack.AllocID();
          var startTime = TimeSpan.FromTicks((long)child.Attribute("startTime"));
          var text = child.Element("text").Value;
          var fontFamily = child.Element("fontFamily").Value;
          var fontHeight = double.Parse(child.Element("fontHeight").Value.Replace(',', '.'), Inv);
          var duration = TimeSpan.FromTicks((long)(child.Element("duration")));
          var textColor = global::System.Windows.Media.Colors.White;

          if (child.Element("textColor") != null) {
            textColor = DecodeColor((string)child.Element("textColor"));
          }
          track.Clips.Insert(new { id = id, type = TitlesClipType.Centered, startTime = startTime });
          track.CenteredTable.Insert(new { id = id, fontHeight = fontHeight, duration = duration, fontFamily = fontFamily, text = text, textColor = textColor });
        }
        else if (child.Name == "subtitles") {
          var id = MyTitlesTrack.AllocID();
          var startTime = TimeSpan.FromTicks((long)child.Attribute("startTime"));
          var text = child.Element("text").Value;
          var fontFamily = child.Element("fontFamily").Value;
          var fontHeight = (double)child.Element("fontHeight");
          var duration = TimeSpan.FromTicks((long)(child.Element("duration")));
          var textColor = global::System.Windows.Media.Colors.White;
          if (child.Element("textColor") != null) {
            textColor = DecodeColor((string)child.Element("textColor"));
          }
          track.Clips.Insert(new { id = id, type = TitlesClipType.Subtitles, startTime = startTime });
          track.SubtitlesTable.Insert(new { id = id, fontHeight = fontHeight, duration = duration, fontFamily = fontFamily, text = text, textColor = textColor });
        }
      }
      return track;
    }

  }
}
