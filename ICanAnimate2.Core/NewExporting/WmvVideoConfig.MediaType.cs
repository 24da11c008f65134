using WindowsMediaLib;
using WindowsMediaLib.Defs;

namespace ICanAnimate2.NewExporting
{
    public static partial class WmvVideoConfig
    {
        /// <summary>
        /// The media type of a codec format; the caller frees it with WMUtils.FreeWMMediaType.
        /// </summary>
        internal static AMMediaType GetMediaType(IWMStreamConfig config)
        {
            var props = (IWMMediaProps)config;
            int size = 0;
            props.GetMediaType(null, ref size);
            var mediaType = new AMMediaType();
            props.GetMediaType(mediaType, ref size);
            return mediaType;
        }
    }
}
