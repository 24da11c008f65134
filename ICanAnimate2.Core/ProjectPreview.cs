using System;
using System.Text;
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
			// Names outside IBM437 (imported files keep the user's name) are stored as UTF-8, and
			// Zip64 is used for packages past 65,535 entries or 4 GB.
			var zipFile = new ZipFile { AlternateEncoding = Encoding.UTF8, AlternateEncodingUsage = ZipOption.AsNecessary, UseZip64WhenSaving = Zip64Option.AsNecessary };
			zipFile.AddDirectory(this.ProjectFolder);
			return new ShareProgressFuture(zipFile, fileName);
		}
	}
}
