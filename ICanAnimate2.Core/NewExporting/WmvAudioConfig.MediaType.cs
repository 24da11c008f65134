using WindowsMediaLib;
using WindowsMediaLib.Defs;

namespace ICanAnimate2.NewExporting
{
    public static partial class WmvAudioConfig
    {
        static AMMediaType GetMediaType(IWMStreamConfig config)
        {
            return WmvVideoConfig.GetMediaType(config);
        }
    }
}
