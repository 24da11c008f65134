/*
 * Reads a version 1 project package and rebuilds each of its clips inside a v2 Project.
 * ImportIntoEmptyProject opens the package for reading and passes the Projects.xml root element to
 * DoImport. For each Clip element, DoImport creates a uniquely named clip with a stop-motion
 * track, an optional full-frame background track and an audio track. Each Frame element goes
 * through ImportFrame, which adds its capture image with chroma-key settings and, on the first
 * frame that has drawings, creates one drawing track that ImportDrawings and ImportPath fill with
 * path objects. Old pixel coordinates are mapped by ToNewCoords into the same v2 space used for
 * the background rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace ICanAnimate2.Model
{
   public static class V1Importer
   {
      /// <summary>
      /// Part names inside the package are built by putting an id from the XML into these
      /// templates, giving a .jpg part under /Capture or /Background.
      /// </summary>
      private const string CaptureTemplate = "/Capture/{0}.jpg";
      private const string BackgroundTemplate = "/Background/{0}.jpg";

      /// <summary>
      /// v1 chroma-key tolerance is divided by this to get the v2 value, so a tolerance of 4000
      /// becomes 0.5.
      /// </summary>
      private const double MaxChromaKeyTolerance = 8000.0;
      /// <summary>
      /// v1 stroke widths are multiplied by this, so a width of 5 becomes 2.0.
      /// </summary>
      private const double LineWidthScale = 0.4;

      /// <summary>
      /// Imports a v1 project into an empty v2 project
      /// </summary>
      public static void ImportIntoEmptyProject(string sourceFile, Project project)
      {
         // The package is only read, and FileShare.Read lets other readers open the same file
         // while the import runs.
         using (var package = Package.Open(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            var projectsUri = PackUriHelper.CreatePartUri(new Uri("Projects.xml", UriKind.Relative));
            PackagePart projectsPart = package.GetPart(projectsUri);
            // Without Projects.xml there is nothing to import, so the call stops here before any
            // clip is added.
            if (projectsPart == null)
               throw new Exception("Projects.xml cannot be found");
            var projectsElement = XDocument.Load(projectsPart.GetStream()).Element("ICanAnimate");
            DoImport(package, project, projectsElement);
         }
      }


      /// <summary>
      /// Returns desiredName unchanged when no clip uses it; otherwise it appends the first free
      /// number counting up from 2, so with Walk and Walk 2 already taken it returns Walk 3.
      /// </summary>
      private static string MakeUniqueClipName(Project project, string desiredName)
      {
         if (project.Clips.Any(x => x.Name.Current == desiredName) == false)
            return desiredName;

         var i = 2;
         string resultName;
         do
         {
            resultName = desiredName + " " + i;
            ++i;
         } while (project.Clips.Any(x => x.Name.Current == resultName));

         return resultName;
      }

      private static void DoImport(Package sourcePackage, Project project, XElement projectElement)
      {
         foreach (var clipElement in projectElement.Elements("Clip"))
         {
            // Each name is checked against the clips already in the project, including clips added
            // earlier in this loop.
            var name = clipElement.Attribute("clipName").Value;
            name = MakeUniqueClipName(project, name);

            var clip = project.AddEmptyClip(name);
            clip.BackgroundColor.Current = Colors.White;

            var smTrack = new StopMotionTrack(Track.AllocId());
            clip.Tracks.Add(smTrack);
            // The v1 limitingFactor attribute becomes the clip's frame multiplier.
            clip.FrameMultiplier.Current = (int)clipElement.Attribute("limitingFactor");

            // This is the v1 pixel size of the clip, and ToNewCoords uses it to scale every
            // drawing coordinate.
            var clipSize = new Size((double)clipElement.Attribute("clipWidth"), (double)clipElement.Attribute("clipHeight"));

            // The frames are counted first so that the background and drawing tracks can be given
            // a length equal to the number of frames.
            int totalFrames = clipElement.Elements("Frame").Count();

            if (clipElement.Element("BackgroundImage") != null)
            {
               var backgroundName = string.Format(BackgroundTemplate, clipElement.Element("BackgroundImage").Value);
               // The background image is copied to a temporary file because ImportDrawingImage
               // takes a file path rather than a stream.
               var srcBackgroundStream = sourcePackage.GetPart(new Uri(backgroundName, UriKind.Relative)).GetStream();
               var tempFile = Path.GetTempFileName();
               var backgroundStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);

               CopyStream(srcBackgroundStream, backgroundStream);
               
               // Both streams are closed before the import so that the temporary file is fully
               // written.
               srcBackgroundStream.Close();
               backgroundStream.Close();

               var backgroundResource = project.ImportDrawingImage(tempFile);

               var backgroundTrack = new DrawingTrack(Track.AllocId());
               backgroundTrack.Length.Current = totalFrames;
               clip.Tracks.Add(backgroundTrack);

               // The rectangle's offset (-1.33, -1.0) and size (2.67, 2.0) match the range
               // ToNewCoords produces, so the image covers the whole clip area.
               var rectPath = PathObject.CreateRectangle();
               rectPath.KeyFrames.Add(0,
                  new DrawingKeyFrame(
                     new Vector(-1.33, -1.0),
                     new Vector(2.67, 2.0),
                     0,
                     0));
               rectPath.ImageResource.Current = backgroundResource;
               rectPath.FillType.Current = FillType.Image;
               rectPath.HasLine.Current = false;
               // A span of Int32.MaxValue keeps the background on every frame.
               rectPath.FrameSpan = Int32.MaxValue;
               backgroundTrack.Objects.Add(rectPath);
            }

            // This stays null until a frame with drawings is found. ImportFrame then creates the
            // track and passes it back through the ref parameter, so all later frames add to the
            // same track.
            DrawingTrack drawingTrack = null;
            int frameIndex = 0;
            foreach (var frameElement in clipElement.Elements("Frame"))
            {
               // frameIndex counts every Frame element, including frames without a capture image,
               // so each drawing keeps the frame position it had in v1.
               ImportFrame(sourcePackage, project, clip, smTrack, ref drawingTrack, clipSize, frameElement, frameIndex);
               ++frameIndex;
            }

            // The length is set only when at least one frame had drawings and the track was
            // created.
            if (drawingTrack != null)
               drawingTrack.Length.Current = totalFrames;

            // An empty audio track is added last to every imported clip.
            var audioTrack = new AudioTrack(Track.AllocId());
            clip.Tracks.Add(audioTrack);
         }
      }


      /// <summary>
      /// Copies in 32 KB chunks until Read returns 0, leaving both streams open and the output
      /// positioned at its end.
      /// </summary>
      private static void CopyStream(Stream input, Stream output)
      {
         var buffer = new byte[32 * 1024];
         int bytesRead;

         while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
         {
            output.Write(buffer, 0, bytesRead);
         }
      }

      /// <summary>
      /// Handles one Frame element: its capture image goes to the stop-motion track and its
      /// drawings go to the shared drawing track.
      /// </summary>
      private static void ImportFrame(Package sourcePackage, Project project, Clip clip, StopMotionTrack smTrack, ref DrawingTrack drawingTrack, Size clipSize, XElement frameElement, int frameIndex)
      {
         // An empty GUID marks a frame without a captured image, and such a frame adds nothing to
         // the stop-motion track.
         if (Guid.Parse(frameElement.Attribute("CaptureID").Value) != Guid.Empty)
         {
            var captureName = string.Format(CaptureTemplate, frameElement.Attribute("CaptureID").Value);
            var captureStream = sourcePackage.GetPart(new Uri(captureName, UriKind.Relative)).GetStream();
            // The capture is read fully into memory and rewound to position 0 so that the Bitmap
            // decodes it from the start.
            var memoryStream = new MemoryStream((int)captureStream.Length);
            CopyStream(captureStream, memoryStream);
            memoryStream.Position = 0;

            var bitmap = new System.Drawing.Bitmap(memoryStream);

            var frame = project.CreateFrame(bitmap);
            // If the project cannot turn the bitmap into a frame, the whole import stops with an
            // IOException.
            if (frame.IsNone)
               throw new IOException("V1 import: an error occurred creating the frame");

            smTrack.Frames.Add(frame.Value);

            // The chroma-key settings are read from attributes on the same Frame element.
            frame.Value.ChromaKeySettings.Current = ParseChromaKeySettings(frameElement);

            bitmap.Dispose();
            memoryStream.Dispose();
            captureStream.Dispose();
         }

         if (frameElement.Element("Drawings") != null)
         {
            if (drawingTrack == null)
            {
               // The drawing track is inserted at index 0, ahead of the stop-motion and background
               // tracks, when the first frame with drawings is found.
               drawingTrack = new DrawingTrack(Track.AllocId());
               clip.Tracks.Insert(0, drawingTrack);
            }
            ImportDrawings(sourcePackage, project, clip, drawingTrack, frameIndex, clipSize,
               frameElement.Element("Drawings"));
         }
      }

      /// <summary>
      /// Starts from the application defaults and then sets the enabled flag, the tolerance and the
      /// key color from the frame's attributes; the tolerance is divided by MaxChromaKeyTolerance.
      /// </summary>
      private static ChromaKeySettings ParseChromaKeySettings(XElement frameElement)
      {
         var chromaKeySettings = ApplicationDefaults.DefaultChromaKeySettings;

         chromaKeySettings.Enabled = (bool)frameElement.Attribute("usesChromaKey");
         chromaKeySettings.Tolerance = (double)frameElement.Attribute("chromaKeyTolerance") / MaxChromaKeyTolerance;

         // Model types 0 and 1 read an explicit color, and 2, 3 and 4 select pure red, green or
         // blue; any other value keeps the default color.
         switch ((int)frameElement.Attribute("chromaKeyColorModelType"))
         {
            case 0:
            case 1:
               chromaKeySettings.Color = DecodeColor(frameElement.Attribute("chromaKeyColor").Value);
               break;
            case 2:
               chromaKeySettings.Color = Colors.Red;
               break;
            case 3:
               chromaKeySettings.Color = Colors.Green;
               break;
            case 4:
               chromaKeySettings.Color = Colors.Blue;
               break;
         }

         return chromaKeySettings;
      }

      /// <summary>
      /// Parses hex color text, with or without a leading #: eight digits are read as AARRGGBB and
      /// any other text as RRGGBB with alpha FF, so #80102030 gives alpha 0x80, red 0x10, green
      /// 0x20 and blue 0x30.
      /// </summary>
      private static Color DecodeColor(string text)
      {
         var allText = text.ToString();
         allText = allText.Replace("#", "");

         byte alpha = Convert.ToByte("ff", 16);
         byte red;
         byte green;
         byte blue;

         int index = 0;

         if (allText.Length == 8)
         {
            alpha = Convert.ToByte(allText.Substring(index, 2), 16);
            index += 2;
         }

         red = Convert.ToByte(allText.Substring(index, 2), 16);
         index += 2;

         green = Convert.ToByte(allText.Substring(index, 2), 16);
         index += 2;

         blue = Convert.ToByte(allText.Substring(index, 2), 16);

         return Color.FromArgb(alpha, red, green, blue);
      }


      /// <summary>
      /// Imports every DrawingPath at this level and then recurses into each DrawingGroup, so
      /// nested groups are flattened into the same track and frame.
      /// </summary>
      private static void ImportDrawings(Package sourcePackage, Project project, Clip clip, DrawingTrack drawingTrack, int frameIndex, Size clipSize, XElement drawingsElement)
      {
         foreach (var pathElement in drawingsElement.Elements("DrawingPath"))
            ImportPath(sourcePackage, project, clip, drawingTrack, frameIndex, clipSize, pathElement);

         foreach (var groupElement in drawingsElement.Elements("DrawingGroup"))
            ImportDrawings(sourcePackage, project, clip, drawingTrack, frameIndex, clipSize, groupElement);
      }

      /// <summary>
      /// Maps pixel coordinates to v2 space: x runs from 0..width to -1.33..1.34 and y from
      /// 0..height to -1.0..1.0. For example, on a clip 640 pixels wide, x = 320 gives 0.005.
      /// </summary>
      private static Point ToNewCoords(Point point, Size clipSize)
      {
         return new Point(
            (point.X / clipSize.Width) * 2.67 - 1.33,
            (point.Y / clipSize.Height) * 2.0 - 1.0);
      }

      private static void ImportPath(Package sourcePackage, Project project, Clip clip, DrawingTrack drawingTrack, int frameIndex, Size clipSize, XElement pathElement)
      {
         // The v1 path is stored as WPF path markup, which is parsed into a Geometry here.
         var geometry = Geometry.Parse(pathElement.Attribute("DrawingPathValue").Value);
         if (geometry != null)
         {
            // Curves are flattened with an absolute tolerance of 2.0 in v1 units. Then the start
            // point of each figure and the points of its line and polyline segments are collected
            // in order, and segments of any other type are skipped.
            var fg = geometry.GetFlattenedPathGeometry(2.0, ToleranceType.Absolute);
            var points = new List<Point>();

            foreach (var figure in fg.Figures)
            {
               points.Add(figure.StartPoint);

               foreach (var seg in figure.Segments)
               {
                  if (seg is LineSegment)
                     points.Add(((LineSegment)seg).Point);
                  else if (seg is PolyLineSegment)
                     points.AddRange(((PolyLineSegment)seg).Points);
               }
            }

            // The smallest X and the smallest Y over all points, taken separately, become the
            // object's origin. Every point is stored relative to this origin, so the key frame
            // position alone places the drawing.
            var minXY = points.Aggregate(points[0], (result, p) => new Point(Math.Min(p.X, result.X), Math.Min(p.Y, result.Y)));
            minXY = ToNewCoords(minXY, clipSize);

            // After mapping, minXY is subtracted from each point, so a point lying at the minimum
            // corner becomes (0, 0).
            var newpoints = points.Select(p => ToNewCoords(p, clipSize) - (Vector)minXY);

            var newPath = new PathObject();
            if (newpoints.Count() > 0)
            {
               // The first point starts the path and each later point adds a straight segment, so
               // several figures are joined into one polyline.
               newPath.StartPoint = newpoints.First();
               foreach (var next in newpoints.Skip(1))
               {
                  newPath.Segments.Add(new LinePathSegment() { EndPoint = next });
               }
            }

            // The drawing starts on its own frame and has one key frame placed at the origin, with
            // a (1.0, 1.0) vector and the last two values set to zero.
            newPath.StartFrame = frameIndex;
            newPath.KeyFrames[frameIndex] =
               new DrawingKeyFrame((Vector)minXY, new Vector(1.0, 1.0), 0.0, 0.0);
            newPath.FillType.Current = FillType.Color;
            newPath.FillColor.Current = Colors.Purple;

            var graphicAttribsElement = pathElement.Element("GraphicAttributes");
            // Stroke settings and fill color come from GraphicAttributes, and hasFill chooses
            // between a color fill and no fill.
            newPath.HasLine.Current = (bool)graphicAttribsElement.Attribute("hasStroke");
            newPath.LineWidth.Current = (double)graphicAttribsElement.Attribute("strokeWidth") * LineWidthScale;
            newPath.LineColor.Current = DecodeColor(graphicAttribsElement.Attribute("strokeColor").Value);
            newPath.FillType.Current = (bool)graphicAttribsElement.Attribute("hasFill") ? FillType.Color : FillType.None;
            newPath.FillColor.Current = DecodeColor(graphicAttribsElement.Attribute("fillColor").Value);

            drawingTrack.Objects.Add(newPath);
         }
      }

   }
}
