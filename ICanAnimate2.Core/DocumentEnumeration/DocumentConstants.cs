/*
 * Constants for the project folder extension, the preview file and the preview images, plus status
 * values for a proposed folder name.
 */
namespace ICanAnimate2.DocumentEnumeration {
  public static class DocumentConstants {
    public const string ProjectFolderExtension = ".icananimate2";
    public const string PreviewFilename = "preview.xml";
    public const int NumPreviewFrames = 4;
    public const string PreviewImageTemplate = "preview{0}.jpg";
  }

  public enum FolderNameStatus {
    ValidAndUnused,
    Invalid,
    Used
  }
}
