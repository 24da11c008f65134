using System.Collections.Generic;
using ICanAnimate2.ReactiveModel;
using System.Windows;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// The data model that represents a single animation frame.
    /// </summary>
    public class Frame
    {
        /// <summary>
        /// Ids start at 11 so allocated ids never collide with small fixed frame ids used
        /// elsewhere.
        /// </summary>
        static int nextId = 11; // be larger than 1, the static frameIds, and 8. Just for easier debugging.
        public static int AllocId()
        {
            return nextId++;
        }

        public string RawImagePath { get; private set; }
        public string PreviewPath { get; private set; }
        public string ThumbnailPath { get; private set; }

        public Size? CleanAperture { get; set; }
        public Size? ProductionAperture { get; set; }

        public Value<ChromaKeySettings> ChromaKeySettings { get; private set; }

        public CaptureFeedTransform FrameTransform { get; set; }

        public List<MaskShape> MaskShapes { get; private set; }

        /// <summary>
        /// Used to match frames across undo steps, so it should stay unique per frame; take new
        /// ones from AllocId.
        /// </summary>
        public int FrameId { get; private set; } // for keeping track of frames in undo

        public Frame(string rawImagePath, string previewPath, string thumbPath, int frameId)
        {
            this.RawImagePath = rawImagePath;
            this.PreviewPath = previewPath;
            this.ThumbnailPath = thumbPath;
            this.FrameId = frameId;
            this.FrameTransform = CaptureFeedTransform.None;

            this.MaskShapes = new List<MaskShape>();
            // Each frame gets its own Value wrapper, starting from the default chroma-key
            // settings.
            ChromaKeySettings = new Value<ChromaKeySettings>(ApplicationDefaults.DefaultChromaKeySettings);
        }
    }
}
