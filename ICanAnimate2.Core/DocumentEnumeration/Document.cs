/*
 * Reads and writes the per-project preview XML and manages project folders inside a library
 * folder. DocumentIO.LoadPreview turns a project folder's preview file into a ProjectPreview and
 * falls back to defaults when anything fails. WritePreviewInfo writes the same element and
 * attribute names back, so the two methods must agree on names and formats. FolderBackendIO
 * creates the library folder, lists, moves and recycles project folders, and picks or checks
 * folder names, adding the project folder extension. Document and DocumentSet hold read-only
 * project data for listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Linq;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace ICanAnimate2.DocumentEnumeration
{
	public class Document
	{
		public Document(string projectFolder, string[] previewFrames, DateTime dateCreatedUtc, DateTime lastModifiedUtc, TimeSpan totalDuration, int totalFrames)
		{
			this.ProjectFolder = projectFolder;
			// Takes the folder's last path segment minus its extension, so a folder named Walk
			// plus the project extension gives Walk.
			this.ProjectName = Path.GetFileNameWithoutExtension(projectFolder);
			this.PreviewFrames = previewFrames;
			this.DateCreatedUtc = dateCreatedUtc;
			this.LastModifiedUtc = lastModifiedUtc;
			this.TotalDuration = totalDuration;
			this.TotalFrames = totalFrames;
		}

		/// <summary>
		/// Contains the path to the containing project folder.
		/// </summary>
		public string ProjectFolder { get; private set; }

		/// <summary>
		/// Just the name of the project folder, without the extension and without the surrounding folder name.
		/// </summary>
		public string ProjectName { get; private set; }

		/// <summary>
		/// Up to 4 images of the first frames for previewing the project.
		/// </summary>
		public string[] PreviewFrames { get; private set; }

		/// <summary>
		/// The time this project was created.
		/// </summary>
		public DateTime DateCreatedUtc { get; private set; }

		/// <summary>
		/// Last time the project was modified.
		/// </summary>
		public DateTime LastModifiedUtc { get; private set; }

		/// <summary>
		/// Total duration of project length.
		/// </summary>
		public TimeSpan TotalDuration { get; private set; }

		/// <summary>
		/// Total amount of frames.
		/// </summary>
		public int TotalFrames { get; private set; }
	}

	static class DocumentIO
	{
		/// <summary>
		/// Any exception while reading falls back to defaults with both dates set to now, so a
		/// broken project still lists. This covers a missing file, malformed XML, or a missing
		/// dateCreated, totalDuration or totalFrames element, whose explicit cast fails.
		/// </summary>
		internal static ProjectPreview LoadPreview(int projectId, string projectFolder, string documentsFolder)
		{
			string[] previews;
			DateTime dateCreated, lastModified;
			TimeSpan totalDuration;
			int totalFrames;

			try
			{
				// Determine preview path
				var previewPath = Path.Combine(projectFolder, DocumentConstants.PreviewFilename);

				// Load info from normal document
				var doc = XDocument.Load(previewPath);
				var rootElement = doc.Element("ica2Preview");

				// dateCreated holds the epoch number that WritePreviewInfo produces with ToEpoch,
				// and totalDuration holds raw ticks.
				dateCreated = DateTimeExtensions.FromEpoch((long)rootElement.Element("dateCreated"));
				// The modified date comes from the preview file's write time, not from the XML, so
				// any rewrite of that file counts as a modification.
				lastModified = File.GetLastWriteTimeUtc(previewPath);
				totalDuration = TimeSpan.FromTicks((long)rootElement.Element("totalDuration"));
				totalFrames = (int)rootElement.Element("totalFrames");

				// Load preview
				if (rootElement.Element("preview") != null)
				{
					var preview = rootElement.Element("preview");
					// Yields exactly NumPreviewFrames entries by reading the attributes frame0,
					// frame1 and so on; a missing attribute leaves null in its slot.
					previews = Enumerable.Range(0, DocumentConstants.NumPreviewFrames)
						.Select((index) =>
						{
							var attribute = preview.Attribute("frame" + index.ToString());
							return attribute == null ? null : attribute.Value;
						})
						.ToArray();
				}
				else
				{
					// With no preview element every slot is null, but the array keeps the same
					// length as in the branch above.
					previews = new string[DocumentConstants.NumPreviewFrames];
				}
			}
			catch(Exception)
			{
				previews = new string[DocumentConstants.NumPreviewFrames];
				dateCreated = DateTime.UtcNow;
				lastModified = DateTime.UtcNow;
				totalDuration = TimeSpan.Zero;
				totalFrames = 0;
			}

			return new ProjectPreview(
				projectId: projectId,
				projectFolder: projectFolder,
				documentsFolder: documentsFolder,
				previews: previews,
				dateCreatedUtc: dateCreated,
				lastModifiedUtc: lastModified,
				totalDuration: totalDuration,
				totalFrames: totalFrames);
		}

		/// <summary>
		/// Creates or overwrites the preview file that LoadPreview reads. A failure is returned as
		/// an error value rather than thrown, and success returns Unit.
		/// </summary>
		internal static Try<Unit, Exception> WritePreviewInfo(ProjectPreview document)
		{
			try
			{
				var path = Path.Combine(document.ProjectFolder, DocumentConstants.PreviewFilename);
				var settings = new System.Xml.XmlWriterSettings();
				settings.Encoding = Encoding.UTF8;
				settings.NewLineHandling = System.Xml.NewLineHandling.Replace;
				settings.NewLineChars = Environment.NewLine;
				settings.Indent = true;
				settings.IndentChars = "\t";
				var w = System.Xml.XmlWriter.Create(path, settings);

				w.WriteStartElement("ica2Preview");
				w.WriteAttributeString("formatVersion", "1");

				long epochCreated = document.DateCreatedUtc.ToEpoch();
				w.WriteElementString("dateCreated", epochCreated.ToString());
				w.WriteElementString("totalDuration", document.TotalDuration.Ticks.ToString());
				w.WriteElementString("totalFrames", document.TotalFrames.ToString());

				w.WriteStartElement("preview");
				// Writes one attribute per PreviewFrames entry, so that array's length sets how
				// many frameN attributes LoadPreview can find later.
				for(int i = 0; i < document.PreviewFrames.Length; i++)
				{
					w.WriteAttributeString("frame" + i.ToString(), document.PreviewFrames[i]);
				}
				w.WriteEndElement();

				w.WriteEndElement(/*ica2Preview*/);

				w.Close();
			}
			catch(Exception ex)
			{
				return TryValue.Error<Unit, Exception>(ex);
			}

			return TryValue.Result<Unit, Exception>(Unit.unit);
		}
	}

	public class DocumentSet : IEnumerable<Document>
	{
		List<Document> documents;

		public DocumentSet(IEnumerable<Document> documents)
		{
			// Copies the sequence into its own list, so later changes to the source sequence do
			// not show up in this set.
			this.documents = new List<Document>(documents);
		}

		// Iteration
		public IEnumerator<Document> GetEnumerator()
		{
			return documents.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.documents.GetEnumerator();
		}
	}

	static class FolderBackendIO
	{
		public static void Init(string libraryFolder)
		{
			if (!Directory.Exists(libraryFolder))
			{
				// Create the folder
				Directory.CreateDirectory(libraryFolder);
			}
		}

		public static IEnumerable<string> GetAllProjectFolders(string libraryFolder)
		{
			// Lazily lists subfolders whose names end in the project extension. The library folder
			// must exist, so call Init first.
			return Directory.EnumerateDirectories(libraryFolder, "*" + DocumentConstants.ProjectFolderExtension);
		}

		public static void MoveProjectFolder(string oldFolder, string newFolder)
		{
			// Directory.Move throws if newFolder already exists, so check the target name with
			// IsNameValidAndUnused beforehand.
			Directory.Move(oldFolder, newFolder);
		}

		public static void DeleteProjectFolder(string projectFolder)
		{
			try
			{
				// Sends the folder to the Recycle Bin, showing only error dialogs. A user cancel
				// throws and, like any other failure, is swallowed, so callers cannot tell whether
				// the folder is gone.
				FileSystem.DeleteDirectory(projectFolder, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
			}
			catch
			{ }
		}

		/// <summary>
		/// Tries suffix 1, 2, 3 and so on in the template's {0} slot until no folder of that name
		/// exists. For the template "Film {0}" with Film 1 taken, the result is Film 2 plus the
		/// extension.
		/// </summary>
		public static string MakeNewProjectName(string libraryFolder, string newProjectNameTemplate)
		{
			string name = "";
			int suffix = 1;

			// Determine an unused project name
			do
			{
				name = String.Format(newProjectNameTemplate, suffix) + DocumentConstants.ProjectFolderExtension;
				suffix++;
			}
			while (NameExists(libraryFolder, name));

			return name;
		}

		public static FolderNameStatus IsNameValidAndUnused(string libraryFolder, string name)
		{
			// Appends the extension when it is absent, so the checks below match real folder
			// names.
			if (!name.EndsWith(DocumentConstants.ProjectFolderExtension))
				name = name + DocumentConstants.ProjectFolderExtension;

			// The validity check runs first, so a name with characters invalid in paths reports
			// Invalid before the used check builds a path from it.
			if (!NameIsValid(name))
				return FolderNameStatus.Invalid;

			if (NameExists(libraryFolder, name))
				return FolderNameStatus.Used;

			return FolderNameStatus.ValidAndUnused;
		}

		static bool NameExists(string libraryFolder, string documentFolderName)
		{
			// An empty name counts as unused here; NameIsValid rejects it separately.
			if (String.IsNullOrEmpty(documentFolderName))
				return false;

			var documentPath = Path.Combine(libraryFolder, documentFolderName);

			return Directory.Exists(documentPath);
		}

		static bool NameIsValid(string documentFolderName)
		{
			if (String.IsNullOrEmpty(documentFolderName))
				return false;

			// Rejects any character that Path.GetInvalidFileNameChars lists for the current
			// platform.
			var invalidChars = Path.GetInvalidFileNameChars();
			foreach(var c in invalidChars)
			{
				if (documentFolderName.Contains(c))
					return false;
			}

			return true;
		}
	}
}
