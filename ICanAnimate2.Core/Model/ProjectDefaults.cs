namespace ICanAnimate2.Model {
  public enum AspectRatio {
    Wide,
    Standard,
    Cinema
  }

  public static class ProjectDefaults {
    /// <summary>
    /// Frames per second for new projects.
    /// </summary>
    public const double DefaultFps = 25.0;
    public const AspectRatio DefaultAspectRatio = AspectRatio.Standard;
  }

  public static class AspectRatioExtensions {
    /// <summary>
    /// Width and height in the proportion of the ratio: 16:9, 4:3, and 2.35:1 for Cinema.
    /// </summary>
    public static System.Windows.Size AsSize(this AspectRatio aspectRatio) {
      switch (aspectRatio) {
        case AspectRatio.Wide: return new System.Windows.Size(16, 9);
        case AspectRatio.Cinema: return new System.Windows.Size(2.35, 1);
        default: return new System.Windows.Size(4, 3);
      }
    }
  }
}
