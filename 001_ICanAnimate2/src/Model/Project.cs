using System;
using System.Collections.Generic;
using NAudio.Wave;
using System.IO;
using System.Xml.Serialization;
using AppKit.Drawing2D;
using AppKit.Drawing;

using ICanAnimate2.ReactiveModel;
using System.Reactive.Linq;
using System.Windows;
using System.Xml.Schema;
using System.Security;
using System.Security.Cryptography;


namespace ICanAnimate2.Model {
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
