using System;

namespace ICanAnimate2.Model
{
    public static class ApplicationConstants
    {
        public const int MaxTrialFrames = 1000;
        public static readonly TimeSpan TrialTime = TimeSpan.FromDays(14);

        public const string PackageExtension = ".ica2project";
        public const string V1Extension = ".ksica";

        public const int FramesToReview = 6;

        public const int MaxAutosaveFails = 3;

        public static readonly string RegisterProductExe = PathHelper.ExeRelative("RegisterProduct.exe");

        public static readonly TimeSpan AutosaveInterval = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan AutosaveRetryInterval = TimeSpan.FromSeconds(5);

        public const double WaveSummaryPixelsPerSecond = 1600.0;

        public const string SingleInstanceMutexId = "{AD397FA9-3C5E-4631-B56E-53F77354CCA7}";

        public static AppSkuSettings SkuSettings { get; private set; }
        public static void Init(AppSkuSettings skuSettings)
        {
            SkuSettings = skuSettings;
        }
    }

    public static class ProjectStructureConstants
    {
        public const string ProjectFilename = "project.xml";

        public const string ProjectFolderExtension = ".icananimate2";

        public const string ImportedAudioDir = "Imported Audio";
        public const string ImportedImagesDir = "Imported Images";
        public const string ImportedVideoDir = "Imported Video";

        public const string RecordingTemplate = "Recording {0}.wav";

        public const string FrameRawTemplate = @"Frames\Raw\{0:00000}.jpg";
        public const string FramePreviewTemplate = @"Frames\Preview Frames\{0:00000}.jpg";
        public const string FrameThumbTemplate = @"Frames\Thumbnails\{0:00000}.jpg";

        public static readonly System.Drawing.Size PreviewImageBounds = new System.Drawing.Size(640, 480);
        public static readonly System.Drawing.Size ThumbnailImageBounds = new System.Drawing.Size(200, 150);
    }
    
    public static class ApplicationDefaults
    {
        public const int DefaultDrawingTrackLength = 12;

        public const double DefaultNormalizedFrameWidth = 1.0;

        public const int DefaultOnionSkinLayers = 0;
        public const double DefaultOnionSkinBalance = 0.5;
        
        static ApplicationDefaults()
        {
            DefaultChromaKeySettings = new ChromaKeySettings
            {
                Enabled = false,
                Tolerance = 0.4,
                Smoothing = 0.1,
                Color = System.Windows.Media.Color.FromRgb(0, 255, 0)
            };
        }

        public static readonly ChromaKeySettings DefaultChromaKeySettings;

        public const double BaseStopMotionHeight = 50;
        public const double BaseFrameWidth = 67;
        public const double FrameBigScale = 2;
        public const double FrameSmallScale = 1;
    }

    public static class AudioSettings
    {
        public static readonly TimeSpan MinClipLength = TimeSpan.FromSeconds(5 / 60.0);
    }

    public static class ClipDefaults
    {
        public const int DefaultFrameMultiplier = 2;

        public const TransitionType DefaultIntroTransition = TransitionType.None;

        public static readonly TimeSpan DefaultIntroTransitionDuration = TimeSpan.FromSeconds(1);

        public static readonly
            System.Windows.Media.Color
            DefaultClipBackgroundColor = System.Windows.Media.Color.FromRgb(58, 73, 153);
    }

    public static class TitlesDefaults
    {
        public const double DefaultLinesPerSecond = 5;
        public const double DefaultLinesPerScreen = 20;
        public const string DefaultRenderText = "Titles will appear here";

        public static readonly string DefaultFontFamily = System.Drawing.FontFamily.GenericSansSerif.Name;
        public static readonly System.Windows.Media.Color DefaultTextColor = System.Windows.Media.Colors.White;
    }

    public static class CenteredTitlesDefaults
    {
        public const double DefaultFontHeight = 16.0;
        public static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(5);
    }
}
