using System;
using ICanAnimate2.Model;
using Ionic.Zip;

namespace ICanAnimate2
{
	/// <summary>
	/// A project of the library as the projects screen shows it, read from its preview.xml, with
	/// the id the library gave the project and the documents folder it lies in.
	/// </summary>
	public class ProjectPreview : DocumentEnumeration.Document
	{
		public ProjectPreview(int projectId, string projectFolder, string documentsFolder, string[] previews, DateTime dateCreatedUtc, DateTime lastModifiedUtc, TimeSpan totalDuration, int totalFrames)
			: base(projectFolder, previews, dateCreatedUtc, lastModifiedUtc, totalDuration, totalFrames)
		{
			this.ProjectId = projectId;
			this.DocumentsFolder = documentsFolder;
		}

		public int ProjectId { get; private set; }

		public string DocumentsFolder { get; private set; }

		/// <summary>
		/// Zips the contents of the project folder into a package file (.ica2project) in the
		/// background; ProjectsLibrary.ImportProject unpacks it into a new folder.
		/// </summary>
		public ShareProgressFuture SavePackage(string fileName)
		{
			var zipFile = new ZipFile();
			zipFile.AddDirectory(this.ProjectFolder);
			return new ShareProgressFuture(zipFile, fileName);
		}
	}
}
