using System;

namespace DraviDor.DocumentEnumeration
{
	/// <summary>
	/// Represents a saved document in a project library.
	/// No document state is loaded - only the preview information in the preview file is loaded.
	/// </summary>
	public class Document
	{
		/// <summary>
		/// ProjectName is the folder name without its extension, so "Walk.dravidor" gives
		/// "Walk".
		/// </summary>
		public string ProjectFolder { get; private set; }
		public string ProjectName { get; private set; }
		/// <summary>
		/// Four slots, any of which may be null when a preview frame is missing.
		/// </summary>
		public String[] PreviewFrames { get; private set; }
		public DateTime DateCreatedUtc { get; private set; }
		public DateTime LastModifiedUtc { get; private set; }
		public TimeSpan TotalDuration { get; private set; }
		public int TotalFrames { get; private set; }

		public Document(string projectFolder, String[] previewFrames, DateTime dateCreatedUtc, DateTime lastModifiedUtc, TimeSpan totalDuration, int totalFrames)
		{
			this.ProjectFolder = projectFolder;
			this.ProjectName = System.IO.Path.GetFileNameWithoutExtension(projectFolder);
			this.PreviewFrames = previewFrames;
			this.DateCreatedUtc = dateCreatedUtc;
			this.LastModifiedUtc = lastModifiedUtc;
			this.TotalDuration = totalDuration;
			this.TotalFrames = totalFrames;
		}
	}
}
