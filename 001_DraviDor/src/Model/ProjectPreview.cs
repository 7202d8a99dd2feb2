using System;
using DraviDor.DocumentEnumeration;
using Ionic.Zip;

namespace DraviDor.Model
{
	/// <summary>
	/// A project in the library as its preview file describes it, with the id the library gave it.
	/// </summary>
	public class ProjectPreview : Document
	{
		public int ProjectId { get; private set; }

		public ProjectPreview(int projectId, string projectFolder, string documentsFolder, string[] previewFrames, DateTime dateCreatedUtc, DateTime lastModifiedUtc, TimeSpan totalDuration, int totalFrames)
			: base(projectFolder, previewFrames, dateCreatedUtc, lastModifiedUtc, totalDuration, totalFrames)
		{
			this.ProjectId = projectId;
		}

		/// <summary>
		/// Zips the project folder into the package file in the background; entries are relative
		/// to the folder, as the import extracts them.
		/// </summary>
		public ShareProgressFuture SavePackage(string packageFile)
		{
			var zip = new ZipFile();
			zip.AddDirectory(ProjectFolder, "");
			return new ShareProgressFuture(zip, packageFile);
		}
	}
}
