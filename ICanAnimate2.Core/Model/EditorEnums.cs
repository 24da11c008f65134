/*
 * Enums for editor modes: color picking, drawing and mask tools, tabs, export formats, fills,
 * frame quality, titles and transitions.
 */
namespace ICanAnimate2.Model {
  public enum ColorPickType {
    Composited,
    StopMotion
  }

  public enum DrawingMode {
    Select,
    VertexEdit,
    Ellipse,
    Rectangle,
    Polygon,
    Freehand,
    Text
  }

  public enum EditorTab {
    Capture,
    Timeline,
    Audio,
    Context
  }

  /// <summary>
  /// Values are explicit and run in reverse of declaration order.
  /// </summary>
  public enum ExportVideoFormat {
    UncompressedAvi = 2,
    DvAvi = 1,
    Asf = 0
  }

  public enum FillType {
    None,
    Color,
    Image
  }

  public enum FrameQuality {
    Raw,
    Preview,
    Thumb
  }

  public enum MaskEditTool {
    Select,
    Vertex,
    Polygon
  }

  public enum TitlesClipType {
    ScrollUp,
    Centered,
    Subtitles
  }

  public enum TransitionType {
    None,
    Crossfade,
    WipeLeftToRight,
    WipeRightToLeft
  }
}
