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
}
