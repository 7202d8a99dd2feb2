/*
 * Returns a lowercase filename that no file in the directory already uses, ignoring case, by
 * putting a rising number before the extension.
 */
using System.IO;
using System.Linq;

namespace DraviDor
{
	public static class FileHelpers
	{
		public static string MakeUniqueFilename(string directory, string filename)
		{
			filename = filename.ToLowerInvariant();

			var files = Directory.GetFiles(directory)
				.Select(file => Path.GetFileName(file).ToLowerInvariant())
				.ToList();

			var result = filename;
			int i = 2;
			// Numbering starts at 2, so "Shot.PNG" with shot.png and shot2.png already present
			// gives shot3.png.
			while (files.Contains(result))
			{
				result = string.Format("{0}{1}{2}", 
					Path.GetFileNameWithoutExtension(filename), i, Path.GetExtension(filename));
				++i;
			}

			return result;
		}
	}
}
