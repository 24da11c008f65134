using System;
using System.Collections.Generic;
using NAudio.Wave;
using System.IO;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Linq;
using AudioLib;

using ICanAnimate2.ReactiveModel;
using System.Reactive.Linq;
using System.Windows;
using System.Xml.Schema;
using System.Security;
using System.Security.Cryptography;


namespace ICanAnimate2.Model {
  /// <summary>
  /// An open project: its folder, settings, clips and the files imported into it. Frames and
  /// imported files are written into the project folder as they are made; the rest is saved
  /// through ProjectsLibrary.SaveProject.
  /// </summary>
  public class Project {
    public Project(string folder, int projectId) {
      Folder = folder;
      ProjectId = projectId;
      AspectRatio = new Value<AspectRatio>(ProjectDefaults.DefaultAspectRatio);
      Fps = new Value<double>(ProjectDefaults.DefaultFps);
      CommandBuffer = new CommandBuffer();
      ImageCache = new FrameImageCache(folder);
      Clips = new ObservableCollection<Clip>();
      ImportedAudio = new ReactiveList<AudioProjectResource>();
      ImportedVideo = new List<ProjectResource>();
      ImportedDrawingImages = new List<ProjectResource>();
    }

    public string Folder { get; private set; }
    public int ProjectId { get; private set; }

    /// <summary>
    /// The folder name without its extension.
    /// </summary>
    public string ProjectName {
      get { return Path.GetFileNameWithoutExtension(Folder); }
    }

    public bool UserSaved { get; set; }
    /// <summary>
    /// Numbers the frame image files; the last number used.
    /// </summary>
    public int FrameCounter { get; set; }
    /// <summary>
    /// Numbers the recording files; the last number used.
    /// </summary>
    public int RecordingCounter { get; set; }

    public Value<AspectRatio> AspectRatio { get; private set; }
    public Value<double> Fps { get; private set; }
    public CommandBuffer CommandBuffer { get; private set; }
    public FrameImageCache ImageCache { get; private set; }

    public ObservableCollection<Clip> Clips { get; private set; }
    public ReactiveList<AudioProjectResource> ImportedAudio { get; private set; }
    public List<ProjectResource> ImportedVideo { get; private set; }
    public List<ProjectResource> ImportedDrawingImages { get; private set; }

    /// <summary>
    /// Appends a clip with no tracks.
    /// </summary>
    public Clip AddEmptyClip(string name) {
      var clip = new Clip(this, CommandBuffer, name);
      Clips.Add(clip);
      return clip;
    }

    /// <summary>
    /// Appends a clip named "Clip N" with a stop-motion track and an audio track.
    /// </summary>
    public Clip CreateClip() {
      int number = Clips.Count + 1;
      while (Clips.Any(x => x.Name.Current == "Clip " + number)) {
        number++;
      }
      var clip = AddEmptyClip("Clip " + number);
      clip.Tracks.Add(new StopMotionTrack(Track.AllocId()));
      clip.Tracks.Add(new AudioTrack(Track.AllocId()));
      return clip;
    }

    public void DeleteClip(Clip clip) {
      Clips.Remove(clip);
    }

    /// <summary>
    /// Writes the raw, preview and thumbnail images of a new frame and disposes the bitmap. None
    /// when a file cannot be written.
    /// </summary>
    public Option<Frame> CreateFrame(System.Drawing.Bitmap bitmap) {
      try {
        int number = ++FrameCounter;
        string raw = string.Format(ProjectStructureConstants.FrameRawTemplate, number);
        string preview = string.Format(ProjectStructureConstants.FramePreviewTemplate, number);
        string thumb = string.Format(ProjectStructureConstants.FrameThumbTemplate, number);
        SaveJpeg(bitmap, raw);
        using (var previewImage = ImageResizing.ResizeKeepAspect(bitmap, ProjectStructureConstants.PreviewImageBounds)) {
          SaveJpeg(previewImage, preview);
        }
        using (var thumbImage = ImageResizing.ResizeKeepAspect(bitmap, ProjectStructureConstants.ThumbnailImageBounds)) {
          SaveJpeg(thumbImage, thumb);
        }
        return new Some<Frame>(new Frame(raw, preview, thumb, Frame.AllocId()));
      } catch (Exception) {
        return new None<Frame>();
      } finally {
        bitmap.Dispose();
      }
    }

    private void SaveJpeg(System.Drawing.Bitmap bitmap, string relativePath) {
      string path = Path.Combine(Folder, relativePath);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      bitmap.Save(path, ImageFormat.Jpeg);
    }

    public ProjectResource ImportDrawingImage(string file) {
      var resource = new ProjectResource(this, CopyIntoProject(file, ProjectStructureConstants.ImportedImagesDir));
      ImportedDrawingImages.Add(resource);
      return resource;
    }

    public ProjectResource ImportVideoClip(string file) {
      var resource = new ProjectResource(this, CopyIntoProject(file, ProjectStructureConstants.ImportedVideoDir));
      ImportedVideo.Add(resource);
      return resource;
    }

    /// <summary>
    /// Copies a wav or mp3 file into the project and adds it to ImportedAudio; the error is a
    /// message for the user.
    /// </summary>
    public Try<AudioProjectResource, string> ImportAudioClip(string file) {
      if (!AudioFileInspector.IsFileReadable(file)) {
        return TryValue.Error<AudioProjectResource, string>("the file cannot be read as audio");
      }
      try {
        var resource = new AudioProjectResource(this, CopyIntoProject(file, ProjectStructureConstants.ImportedAudioDir));
        ImportedAudio.Add(resource);
        return TryValue.Result<AudioProjectResource, string>(resource);
      } catch (Exception ex) {
        return TryValue.Error<AudioProjectResource, string>(ex.Message);
      }
    }

    /// <summary>
    /// A resource for a new recording, "Recording N.wav" in the imported audio folder; the
    /// recorder writes the file.
    /// </summary>
    public RecordingAudioProjectResource CreateRecordingItem() {
      Directory.CreateDirectory(Path.Combine(Folder, ProjectStructureConstants.ImportedAudioDir));
      string relativePath;
      do {
        relativePath = Path.Combine(ProjectStructureConstants.ImportedAudioDir, string.Format(ProjectStructureConstants.RecordingTemplate, ++RecordingCounter));
      } while (File.Exists(Path.Combine(Folder, relativePath)));
      return new RecordingAudioProjectResource(this, relativePath);
    }

    /// <summary>
    /// Copies the file into a folder of the project under a name no file there has, and gives the
    /// copy's path relative to the project folder.
    /// </summary>
    private string CopyIntoProject(string file, string folderName) {
      string folder = Path.Combine(Folder, folderName);
      Directory.CreateDirectory(folder);
      string name = FileHelpers.MakeUniqueFilename(folder, Path.GetFileName(file));
      File.Copy(file, Path.Combine(folder, name));
      return Path.Combine(folderName, name);
    }
  }

  public class ProjectResource {
    private WeakReference projectRef;

    public ProjectResource(Project project, string relativePath) {
      projectRef = new WeakReference(project);
      RelativePath = relativePath;
    }

    public string RelativePath { 
      get; 
      private set;
    }

    public string AbsolutePath {
      get {
        var project = projectRef.Target as Project;
        if (project == null)
          return RelativePath;
        EnsureInsideFolder(project.Folder, RelativePath);
        return Path.Combine(project.Folder, RelativePath);
      }
    }

    private static void EnsureInsideFolder(string folder, string relativePath) {
      string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
      string combined = Path.GetFullPath(Path.Combine(baseFull, relativePath));
      string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
      if (!combined.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        throw new UnauthorizedAccessException("Resource path is outside the project folder.");
    }

    public Stream OpenStream() {
      return new System.IO.FileStream(AbsolutePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
    }
  }

  public class RecordingAudioProjectResource : ProjectResource {
    public Value<TimeSpan> Duration { get; private set; }
    public List<byte> SummaryData = new List<byte>();

    public RecordingAudioProjectResource(Project project, string relativePath) : base(project, relativePath) {
      Duration = new Value<TimeSpan>(TimeSpan.Zero);
    }
  }

}
