using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using ICanAnimate2.DocumentEnumeration;
using ICanAnimate2.Rendering;
using Ionic.Zip;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// The project folders of the documents folder: lists their previews and makes, opens, saves,
    /// renames, deletes and imports projects. A new project is an empty folder until its first
    /// save writes project.xml and preview.xml.
    /// </summary>
    public class ProjectsLibrary
    {
        private readonly string documentsFolder;
        private readonly ApplicationModel appModel;
        private readonly string newProjectNameTemplate;
        private readonly ProjectPreviewRenderer previewRenderer;
        private readonly Subject<Unit> previewsChanged = new Subject<Unit>();
        /// <summary>
        /// One id per project folder for this run, so caches keyed by project id never mix two
        /// projects.
        /// </summary>
        private readonly Dictionary<string, int> projectIds = new Dictionary<string, int>();
        private List<ProjectPreview> previews;

        public ProjectsLibrary(string documentsFolder, ApplicationModel appModel, string newProjectNameTemplate, ProjectPreviewRenderer previewRenderer)
        {
            this.documentsFolder = documentsFolder;
            this.appModel = appModel;
            this.newProjectNameTemplate = newProjectNameTemplate;
            this.previewRenderer = previewRenderer;
            FolderBackendIO.Init(documentsFolder);
            RefreshPreviews();
        }

        /// <summary>
        /// Most recently modified first.
        /// </summary>
        public IEnumerable<ProjectPreview> Previews
        {
            get { return previews; }
        }

        /// <summary>
        /// Fires after each change the library makes to its projects.
        /// </summary>
        public IObservable<Unit> PreviewsChanged
        {
            get { return previewsChanged; }
        }

        public string MakeUniqueProjectName()
        {
            return FolderBackendIO.MakeNewProjectName(documentsFolder, newProjectNameTemplate);
        }

        public FolderNameStatus IsDocumentNameValidAndUnused(string name)
        {
            return FolderBackendIO.IsNameValidAndUnused(documentsFolder, name);
        }

        /// <summary>
        /// Makes the folder of a new project; the error is the name's status or the IO failure.
        /// </summary>
        public Try<ProjectPreview, string> MakeNewProject(string name)
        {
            var status = IsDocumentNameValidAndUnused(name);
            if (status != FolderNameStatus.ValidAndUnused)
                return TryValue.Error<ProjectPreview, string>(status.ToString());

            var folder = FolderPath(name);
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                return TryValue.Error<ProjectPreview, string>(ex.Message);
            }
            Changed();
            return TryValue.Result<ProjectPreview, string>(previews.First(x => x.ProjectFolder == folder));
        }

        /// <summary>
        /// A folder without project.xml opens as a new, empty project.
        /// </summary>
        public Project OpenProject(ProjectPreview preview, out Clip activeClip)
        {
            if (!File.Exists(Path.Combine(preview.ProjectFolder, ProjectStructureConstants.ProjectFilename)))
            {
                activeClip = null;
                return new Project(preview.ProjectFolder, preview.ProjectId);
            }
            return ProjectReader.LoadProject(preview.ProjectFolder, preview.ProjectId, appModel, out activeClip);
        }

        /// <summary>
        /// Writes project.xml, the preview images and preview.xml, keeping the creation date.
        /// </summary>
        public void SaveProject(Project project, Clip activeClip)
        {
            ProjectWriter.SaveProject(project, activeClip);

            var previewFrames = previewRenderer.RenderPreviewFrames(project)
                .Select((bitmap, index) => SavePreviewImage(project.Folder, bitmap, index))
                .ToArray();
            var dateCreated = DocumentIO.LoadPreview(project.ProjectId, project.Folder, documentsFolder).DateCreatedUtc;
            var totalFrames = project.Clips.Sum(clip => clip.Tracks.OfType<StopMotionTrack>().Sum(track => track.Frames.Count));
            DocumentIO.WritePreviewInfo(new ProjectPreview(
                projectId: project.ProjectId,
                projectFolder: project.Folder,
                documentsFolder: documentsFolder,
                previews: previewFrames,
                dateCreatedUtc: dateCreated,
                lastModifiedUtc: DateTime.UtcNow,
                totalDuration: project.GetTotalDuration(),
                totalFrames: totalFrames));
            Changed();
        }

        private static string SavePreviewImage(string projectFolder, Bitmap bitmap, int index)
        {
            var name = string.Format(DocumentConstants.PreviewImageTemplate, index);
            using (bitmap)
            {
                bitmap.Save(Path.Combine(projectFolder, name), ImageFormat.Jpeg);
            }
            return name;
        }

        /// <summary>
        /// Does nothing unless the new name is valid and unused.
        /// </summary>
        public void Rename(ProjectPreview preview, string newName)
        {
            if (IsDocumentNameValidAndUnused(newName) != FolderNameStatus.ValidAndUnused)
                return;
            FolderBackendIO.MoveProjectFolder(preview.ProjectFolder, FolderPath(newName));
            Changed();
        }

        /// <summary>
        /// Sends the folder to the recycle bin.
        /// </summary>
        public void DeleteProject(ProjectPreview preview)
        {
            FolderBackendIO.DeleteProjectFolder(preview.ProjectFolder);
            Changed();
        }

        /// <summary>
        /// Imports a version 1 project (.ksica) or unpacks a shared package (.ica2project) into a
        /// new folder of the library.
        /// </summary>
        public void ImportProject(string file, string folderName)
        {
            var folder = FolderPath(folderName);
            if (file.EndsWith(ApplicationConstants.V1Extension, StringComparison.OrdinalIgnoreCase))
            {
                Directory.CreateDirectory(folder);
                var project = new Project(folder, ProjectIdFor(folder));
                V1Importer.ImportIntoEmptyProject(file, project);
                SaveProject(project, null);
            }
            else
            {
                using (var zipFile = ZipFile.Read(file))
                {
                    zipFile.ExtractAll(folder);
                }
                Changed();
            }
        }

        private string FolderPath(string name)
        {
            if (!name.EndsWith(DocumentConstants.ProjectFolderExtension))
                name = name + DocumentConstants.ProjectFolderExtension;
            return Path.Combine(documentsFolder, name);
        }

        private int ProjectIdFor(string folder)
        {
            int id;
            if (!projectIds.TryGetValue(folder, out id))
            {
                id = projectIds.Count + 1;
                projectIds[folder] = id;
            }
            return id;
        }

        private void RefreshPreviews()
        {
            previews = FolderBackendIO.GetAllProjectFolders(documentsFolder)
                .Select(folder => DocumentIO.LoadPreview(ProjectIdFor(folder), folder, documentsFolder))
                .OrderByDescending(x => x.LastModifiedUtc)
                .ToList();
        }

        private void Changed()
        {
            RefreshPreviews();
            previewsChanged.OnNext(Unit.unit);
        }
    }
}
