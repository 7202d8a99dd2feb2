using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraviDor.Logging;

namespace DraviDor.DocumentEnumeration
{
	internal static class FolderBackendIO
	{
		public static void Init(string libraryFolder)
		{
			if (!Directory.Exists(libraryFolder))
				Directory.CreateDirectory(libraryFolder);
		}

		public static IEnumerable<string> GetAllProjectFolders(string libraryFolder)
		{
			// Only folders with the .dravidor extension count as projects.
			return Directory.EnumerateDirectories(libraryFolder, "*.dravidor");
		}

		public static void MoveProjectFolder(string oldFolder, string newFolder)
		{
			Directory.Move(oldFolder, newFolder);
		}

		/// <summary>
		/// Sends the folder to the recycle bin; any failure, including a user cancel, is swallowed.
		/// </summary>
		public static void DeleteProjectFolder(string projectFolder)
		{
			try
			{
				Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(projectFolder,
					Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
					Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin,
					Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
			}
			catch { }
		}

		/// <summary>
		/// Tries index 1, 2, 3 and so on in the template until the folder name is free, so "Project
		/// {0}" may give "Project 3.dravidor".
		/// </summary>
		public static string MakeNewProjectName(string libraryFolder, string newProjectNameTemplate)
		{
			// Get a new and valid document name.
			string validFolderName = "";
			int index = 1;
			do
			{
				validFolderName = string.Format(newProjectNameTemplate, index) + ".dravidor";
				index++;
			}
			while (NameExists(libraryFolder, validFolderName));

			return validFolderName;
		}

		/// <summary>
		/// The extension is added before checking, so "Walk" and "Walk.dravidor" test the
		/// same folder. A used name is reported before an invalid one.
		/// </summary>
		public static FolderNameStatus IsNameValidAndUnused(string libraryFolder, string name)
		{
			if (!name.EndsWith(".dravidor"))
				name += ".dravidor";

			if (NameExists(libraryFolder, name))
				return FolderNameStatus.Used;

			if (!NameIsValid(name))
				return FolderNameStatus.Invalid;

			return FolderNameStatus.ValidAndUnused;
		}

		static bool NameExists(string libraryFolder, string documentFolderName)
		{
			// An empty name, or one a path cannot hold, never counts as existing.
			if (string.IsNullOrEmpty(documentFolderName) || documentFolderName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return false;

			return Directory.Exists(Path.Combine(libraryFolder, documentFolderName));
		}

		static bool NameIsValid(string documentFolderName)
		{
			if (string.IsNullOrEmpty(documentFolderName))
				return false;

			char[] invalidNameCharacters = Path.GetInvalidFileNameChars();
			foreach (char c in invalidNameCharacters)
				if (documentFolderName.Contains(c))
					return false;
			
			return true;
		}
	}
}
