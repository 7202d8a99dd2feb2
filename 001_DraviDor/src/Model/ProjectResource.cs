/*
 * Keeps a resource's path relative to the project folder and resolves it to an absolute path for
 * reading, throwing InvalidDataException when the combined path lands outside that folder.
 */
using System;
using System.IO;
using DraviDor.ReactiveModel;

namespace DraviDor.Model {
    // base class for resources that are imported to the project and saved together within the project (such as video and audio) 
    public class ProjectResource {
        public string RelativePath { get; private set; }
        /// <summary>
        /// A weak reference: once the Project is collected, AbsolutePath falls back to the bare
        /// RelativePath.
        /// </summary>
        private WeakReference projectRef; 
        public string AbsolutePath { get {
            var proj = projectRef.Target as Project;
            if (proj == null) return RelativePath;
            var combined = Path.Combine(proj.Folder, this.RelativePath);
            if (!IsInsideFolder(proj.Folder, combined))
                throw new InvalidDataException("Resource path lies outside the project folder: " + this.RelativePath);
            return combined;
        } }

        private static bool IsInsideFolder(string folder, string path) {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops a folder like "C:\proj" from matching
            // "C:\project2\a.wav".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            // Case-insensitive prefix match on the normalized full paths.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public ProjectResource(Project project, string relativePath)
        {
            this.projectRef = new WeakReference(project);
            this.RelativePath = relativePath;
        }

        /// <summary>
        /// Opens read-only; a missing file throws.
        /// </summary>
        public Stream OpenStream() {
            return new FileStream(this.AbsolutePath, FileMode.Open, FileAccess.Read);
        }
    }
}
