using System;
using System.IO;
using System.Linq;
using ICanAnimate2.DocumentEnumeration;
using ICanAnimate2.Model;
using System.Windows.Threading;
using Xunit;

namespace ICanAnimate2.Tests.Projects
{
    /// <summary>
    /// The folder side of the projects library, as the projects screen drives it. Saving and
    /// loading project.xml use WPF colours and cannot run under Mono.
    /// </summary>
    public class ProjectsLibraryTests : IDisposable
    {
        readonly string documents = Path.Combine(Path.GetTempPath(), "library-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(documents))
                Directory.Delete(documents, true);
        }

        ProjectsLibrary NewLibrary()
        {
            return new ProjectsLibrary(documents, null, "Movie {0}", null);
        }

        [Fact]
        public void NewProjectsGetUniqueNames()
        {
            var library = NewLibrary();
            int changes = 0;
            library.PreviewsChanged.Subscribe(x => changes++);

            var first = library.MakeNewProject(library.MakeUniqueProjectName());
            var second = library.MakeNewProject(library.MakeUniqueProjectName());

            Assert.True(first.Success && second.Success);
            Assert.Equal(new[] { "Movie 1", "Movie 2" }, library.Previews.Select(x => x.ProjectName).OrderBy(x => x));
            Assert.Equal(2, changes);
            Assert.NotEqual(first.Result.ProjectId, second.Result.ProjectId);
            Assert.False(library.MakeNewProject("Movie 1").Success);
        }

        [Fact]
        public void ListsPreviewsOfTheProjectFoldersInTheDocumentsFolder()
        {
            var folder = Path.Combine(documents, "Walk.icananimate2");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(Path.Combine(documents, "not a project"));
            File.WriteAllText(Path.Combine(folder, "preview.xml"),
                "<ica2Preview formatVersion=\"1\"><dateCreated>1500000000</dateCreated><totalDuration>20000000</totalDuration>" +
                "<totalFrames>12</totalFrames><preview frame0=\"preview0.jpg\" frame1=\"preview1.jpg\" /></ica2Preview>");

            var preview = NewLibrary().Previews.Single();

            Assert.Equal("Walk", preview.ProjectName);
            Assert.Equal(12, preview.TotalFrames);
            Assert.Equal(TimeSpan.FromSeconds(2), preview.TotalDuration);
            Assert.Equal(new DateTime(2017, 7, 14, 2, 40, 0, DateTimeKind.Utc), preview.DateCreatedUtc);
            Assert.Equal(new[] { "preview0.jpg", "preview1.jpg", null, null }, preview.PreviewFrames);
        }

        [Fact]
        public void RenameMovesTheFolderOnlyForAValidUnusedName()
        {
            var library = NewLibrary();
            var walk = library.MakeNewProject("Walk").Result;
            library.MakeNewProject("Run");

            Assert.Equal(FolderNameStatus.Used, library.IsDocumentNameValidAndUnused("Run"));
            library.Rename(walk, "Run");
            Assert.Equal(FolderNameStatus.Invalid, library.IsDocumentNameValidAndUnused("a/b"));
            Assert.Equal(FolderNameStatus.Invalid, library.IsDocumentNameValidAndUnused("a\0b"));
            library.Rename(walk, "a/b");
            Assert.Equal(new[] { "Run", "Walk" }, library.Previews.Select(x => x.ProjectName).OrderBy(x => x));

            Assert.Equal(FolderNameStatus.ValidAndUnused, library.IsDocumentNameValidAndUnused("Jump"));
            library.Rename(walk, "Jump");
            Assert.Equal(new[] { "Jump", "Run" }, library.Previews.Select(x => x.ProjectName).OrderBy(x => x));
            Assert.True(Directory.Exists(Path.Combine(documents, "Jump.icananimate2")));
        }

        [Fact]
        public void DeleteRemovesTheProject()
        {
            var library = NewLibrary();
            var walk = library.MakeNewProject("Walk").Result;

            library.DeleteProject(walk);

            Assert.Empty(library.Previews);
            Assert.False(Directory.Exists(walk.ProjectFolder));
        }

        static void WaitUntilCompleted(ShareProgressFuture share)
        {
            var frame = new DispatcherFrame();
            var dispatcher = Dispatcher.CurrentDispatcher;
            share.PropertyChanged += (s, e) => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = !share.Completed));
            if (!share.Completed)
                Dispatcher.PushFrame(frame);
        }

        [Fact]
        public void ShareReportsAPackageThatCouldNotBeSaved()
        {
            var library = NewLibrary();
            var walk = library.MakeNewProject("Walk").Result;
            var share = walk.SavePackage(Path.Combine(documents, "no such folder", "Walk.ica2project"));

            WaitUntilCompleted(share);

            Assert.NotNull(share.Error);
        }

        [Fact]
        public void ImportUnpacksASharedPackageIntoANewProject()
        {
            var source = Path.Combine(documents, "Source.icananimate2");
            Directory.CreateDirectory(Path.Combine(source, "Imported Audio"));
            File.WriteAllText(Path.Combine(source, "preview.xml"),
                "<ica2Preview formatVersion=\"1\"><dateCreated>0</dateCreated><totalDuration>0</totalDuration><totalFrames>3</totalFrames></ica2Preview>");
            File.WriteAllBytes(Path.Combine(source, "Imported Audio", "Песня.wav"), new byte[] { 1, 2, 3 });
            var package = Path.Combine(documents, "shared.ica2project");
            var library = NewLibrary();
            WaitUntilCompleted(library.Previews.Single().SavePackage(package));
            Directory.Delete(source, true);

            library.ImportProject(package, "Shared.icananimate2");

            var preview = library.Previews.Single();
            Assert.Equal("Shared", preview.ProjectName);
            Assert.Equal(3, preview.TotalFrames);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(preview.ProjectFolder, "Imported Audio", "Песня.wav")));
        }
    }
}
