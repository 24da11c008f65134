/*
 * Loads frame images from the project folder and shares them through a reference-counted
 * dictionary keyed by frame and quality. The dictionary gets a loader that returns the bitmap
 * together with a disposable that frees it. GetFrameImage takes a reference on the key and hands
 * the bitmap out in a ResourceRef whose release action gives that reference back. The loader
 * copies the file into memory before decoding, and it turns any failure into a None result instead
 * of an exception. Each quality maps to one of the frame's stored relative paths.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Drawing;
using AudioLib;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Loads frame images
    /// </summary>
    public class FrameImageCache
    {
        private readonly string projectFolder;
        /// <summary>
        /// The key pairs a Frame instance with a quality; the value is None when the file could not
        /// be opened or decoded.
        /// </summary>
        private readonly RefCountedLazyDictionary<Tuple<Frame, FrameQuality>, Option<System.Drawing.Bitmap>> frameImages;

        public FrameImageCache(string projectFolder)
        {
            this.projectFolder = projectFolder;
            // The loader returns a pair: the loaded value, and a disposable that the dictionary
            // can use to free it.
            frameImages = new RefCountedLazyDictionary<Tuple<Frame, FrameQuality>, Option<System.Drawing.Bitmap>>(key =>
                                                                                                                  {
                                                                                                                      try
                                                                                                                      {
                                                                                                                          using (var stream =
                                                                                                                                 new FileStream(
                                                                                                                                     GetFrameImagePath(projectFolder, key.Item1, key.Item2),
                                                                                                                                     FileMode.Open,
                                                                                                                                     FileAccess.Read))
                                                                                                                          {
                                                                                                                              // The bitmap reads its stream for as long as it lives, so it gets a copy in
                                                                                                                              // memory rather than the file, which closes here.
                                                                                                                              var memoryStream = new MemoryStream();
                                                                                                                              stream.CopyTo(memoryStream);
                                                                                                                              // CopyTo leaves the memory stream at its end, so it
                                                                                                                              // must be rewound or decoding would find no data.
                                                                                                                              memoryStream.Position = 0;
                                                                                                                              var ret = (System.Drawing.Bitmap)
                                                                                                                                        System.Drawing.Image.FromStream(memoryStream);
                                                                                                                              return Tuple.Create<Option<System.Drawing.Bitmap>, IDisposable>(
                                                                                                                                  new Some<Bitmap>(ret), new DelegateDisposable(() => ret.Dispose()));
                                                                                                                          }
                                                                                                                      }
                                                                                                                      catch
                                                                                                                      {
                                                                                                                          // Any exception yields None with a disposable that
                                                                                                                          // does nothing. Causes include a missing file,
                                                                                                                          // unreadable data, or an image that cannot be cast
                                                                                                                          // to Bitmap.
                                                                                                                          return Tuple.Create<Option<System.Drawing.Bitmap>, IDisposable>(new None<System.Drawing.Bitmap>(), DelegateDisposable.NullDisposable);
                                                                                                                      }
                                                                                                                  });
        }

        /// <summary>
        /// A successful result carries ReleaseRef for this key as its release action, so the caller
        /// gives the reference back through the ResourceRef.
        /// </summary>
        public Option<ResourceRef<System.Drawing.Bitmap>> GetFrameImage(Frame frame, FrameQuality quality)
        {
            var key = Tuple.Create(frame, quality);
            Option<Bitmap> bitmap = frameImages.AllocRef(key);
            if (bitmap.IsSome)
            {
                return new Some<ResourceRef<Bitmap>>(new ResourceRef<Bitmap>(bitmap.Value, () => frameImages.ReleaseRef(key)));
            }

            // On failure the reference taken above is returned at once, because no ResourceRef
            // exists to release it later.
            frameImages.ReleaseRef(key);
            return new None<ResourceRef<Bitmap>>();
        }

        /// <summary>
        /// Joins the project folder with the frame's relative path for the quality; any quality
        /// other than Raw and Thumb uses the preview path.
        /// </summary>
        private static string GetFrameImagePath(string projectFolder, Frame frame, FrameQuality quality)
        {
            switch (quality)
            {
                case FrameQuality.Raw:
                    return Path.Combine(projectFolder, frame.RawImagePath);
                case FrameQuality.Thumb:
                    return Path.Combine(projectFolder, frame.ThumbnailPath);
                default:
                    return Path.Combine(projectFolder, frame.PreviewPath);
            }
        }
    }
}
