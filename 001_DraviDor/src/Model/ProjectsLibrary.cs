using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DraviDor.Rendering;
using System.Drawing.Imaging;
using Ionic.Zip;
using DraviDor.DocumentEnumeration;
using System.Reactive.Subjects;

namespace DraviDor.Model {

    /// <summary>
    /// Manages the project summaries or "previews" of all projects with folders somewhere under the application documents folder
    /// </summary>
    public class ProjectsLibrary {

        public IEnumerable<ProjectPreview> Previews { get { return projectPreviews; } }

        public IObservable<Unit> PreviewsChanged { get { return previewsChanged; } }

        private readonly ApplicationModel appModel;

        /// <summary>
        /// Ids are only unique within this instance; they are handed out in increasing order from
        /// 10 and never reused, so a restart may give a project a different id.
        /// </summary>
        private int nextProjectId = 10;
        private List<ProjectPreview> projectPreviews = new List<ProjectPreview>();
        private readonly Subject<Unit> previewsChanged = new Subject<Unit>();

        // only stored to make it available for the file backend requests
        private readonly string documentsFolder;

        // the template to generate a new project name. The {0} key will be replaced with a number
        private readonly string newProjectNameTemplate;

        private readonly ProjectPreviewRenderer previewRenderer;

        public ProjectsLibrary(string documentsFolder, ApplicationModel appModel, string newProjectNameTemplate, ProjectPreviewRenderer previewRenderer) {
            this.appModel = appModel;
            this.previewRenderer = previewRenderer;
            this.documentsFolder = documentsFolder;
            this.newProjectNameTemplate = newProjectNameTemplate;

            // setup the file backend
            FolderBackendIO.Init(documentsFolder);
            // The list starts empty, so the first refresh loads every project folder found and
            // assigns ids from 10 upward.
            RefreshSummaries();
        }
        public Project OpenProject(ProjectPreview preview, out Clip activeClip) {
            return ProjectReader.LoadProject(preview.ProjectFolder, preview.ProjectId, appModel, out activeClip);
        }

        /// <summary>
        /// Image files are named by index, so a later render with fewer frames leaves the
        /// higher-numbered old files in the folder but out of the path list.
        /// </summary>
        private void UpdatePreviewImages(Project project) {
            // regenerate the summary preview images
            var imgs = previewRenderer.RenderPreviewFrames(project);
            try {
                int summaryIx = projectPreviews.FindIndex(x => x.ProjectId == project.ProjectId);
                if (summaryIx >= 0) {
                    var summary = projectPreviews[summaryIx];
                    // imgs is enumerated again by Count and ElementAt; this relies on it returning
                    // the same images each time, since the finally block disposes what it
                    // enumerates.
                    var paths = new string[imgs.Count()];
                    for (int i = 0; i < imgs.Count(); i++) {
                        // generate a unique name for the image
                        var imgName = string.Format("preview{0}.jpg", i);
                        var imgPath = Path.Combine(summary.ProjectFolder, paths[i] = imgName);
                        // save the image as a jpg into the project folder
                        imgs.ElementAt(i).Save(imgPath, ImageFormat.Jpeg);
                    }

                    // update the info in the summary
                    var updatedPreview = new ProjectPreview(summary.ProjectId, summary.ProjectFolder, documentsFolder, paths, summary.DateCreatedUtc, summary.LastModifiedUtc, summary.TotalDuration, summary.TotalFrames);
                    DocumentIO.WritePreviewInfo(updatedPreview);

                    // update the current list of summaries
                    projectPreviews[summaryIx] = updatedPreview;
                    previewsChanged.OnNext(Unit.unit);
                }
            }
            finally {
                // The rendered images are disposed even when saving or writing the summary throws.
                imgs.ForEach(x => x.Dispose());
            }
        }

        private ProjectPreview ReloadPreview(ProjectPreview preview) {
            var previewIx = projectPreviews.FindIndex(x => x.ProjectId == preview.ProjectId);
            if (previewIx >= 0) {
                var oldPreview = projectPreviews[previewIx];
                // overwrite the in-memory summary with an up-to-date version
                var newSummary = DocumentIO.LoadPreview(oldPreview.ProjectId, oldPreview.ProjectFolder, documentsFolder);
                projectPreviews[previewIx] = newSummary;
                previewsChanged.OnNext(Unit.unit);
                return newSummary;
            }
            return preview;
        }

        public ProjectPreview Rename(ProjectPreview preview, string newName) {
            var previewIx = projectPreviews.FindIndex(x => x.ProjectId == preview.ProjectId);
            if (previewIx >= 0) {
                var summary = projectPreviews[previewIx];
                // Renaming to the current name, or to an invalid or taken name, leaves everything
                // as is and returns the stored summary.
                if (newName != summary.ProjectName && IsDocumentNameValidAndUnused(newName) == FolderNameStatus.ValidAndUnused) {
                    // update the title on the file system and return the path the project should now be at
                    var newFolderName = newName + ProjectStructureConstants.ProjectFolderExtension;
                    // If the move fails the old folder is returned, and the summary is still
                    // replaced and listeners notified with an unchanged path.
                    var newPath = DoRenamePreview(summary.ProjectFolder, newFolderName);
                    // update the in-memory summary with the new path
                    var newPreview = new ProjectPreview(summary.ProjectId, newPath, documentsFolder, summary.PreviewFrames, summary.DateCreatedUtc, summary.LastModifiedUtc, summary.TotalDuration, summary.TotalFrames);
                    projectPreviews[previewIx] = newPreview;
                    previewsChanged.OnNext(Unit.unit);
                    return newPreview;
                }
                return summary;
            }
            // Returned when the preview's id is not in the library.
            return preview; // rename failed in some way
        }

        public FolderNameStatus IsDocumentNameValidAndUnused(string projectName) {
            return FolderBackendIO.IsNameValidAndUnused(documentsFolder, projectName);
        }

        /// <summary>
        /// Blocking import of a project backup; takes V1 and V2 project backups
        /// </summary>
        public void ImportProject(string sourceFile, string documentFolderName) {
            // Extensions are compared case-insensitively, so ".KSICA" and ".ksica" both count as
            // V1.
            var isV2Source = Path.GetExtension(sourceFile).ToLowerInvariant() == ".ica2project".ToLowerInvariant();
            var isV1Source = Path.GetExtension(sourceFile).ToLowerInvariant() == ".ksica".ToLowerInvariant();

            if (isV2Source) {
                ImportV2Package(sourceFile, documentFolderName);
            } else if (isV1Source) {
                ImportV1Package(sourceFile, documentFolderName);
            } else
                throw new ArgumentException("Unrecognized file extension: " + Path.GetExtension(sourceFile), "sourceFile");
        }

        public string MakeUniqueProjectName() {
            return FolderBackendIO.MakeNewProjectName(documentsFolder, newProjectNameTemplate);
        }

        public Try<ProjectPreview, string> MakeNewProject(string projectName) {

            // calculate the project's path in the file system
            var projectPath = Path.Combine(documentsFolder, projectName);

            // makes no sense to create a new project in a folder that exists - we should use an import to do that
            // also means no need to move directories later on
            if (Directory.Exists(projectPath))
                return TryValue.Error<ProjectPreview, string>("Project directory already exists");

            // The id is taken before creation can fail, so a failed attempt skips a number.
            var newProjectId = AllocProjectId();

            try {
                Directory.CreateDirectory(projectPath);

                var project = new Project(projectPath, newProjectId);
                var clip = project.CreateClip();

                ProjectWriter.SaveProject(project, clip);
            }
            catch (Exception ex) {
                return TryValue.Error<ProjectPreview, string>(ex.ToString());
            }

            // load an summary that points to the project
            var summary = DocumentIO.LoadPreview(newProjectId, projectPath, documentsFolder);

            // write the summary file into the folder
            var writeSummary = DocumentIO.WritePreviewInfo(summary);
            // If the summary cannot be written, the project folder exists on disk but is not added
            // to the list.
            if (!writeSummary.Success)
                return TryValue.Error<ProjectPreview, string>(writeSummary.Error.ToString());

            // store the summary so it's also handed out in subsequent enumerations
            projectPreviews.Add(summary);
            previewsChanged.OnNext(Unit.unit);

            return TryValue.Result<ProjectPreview, string>(summary);
        }

        /// <summary>
        /// Blocking save to the project's folder; updates summary if one exists in the library
        /// </summary>
        public void SaveProject(Project project, Clip activeClip) {

            ProjectWriter.SaveProject(project, activeClip);

            // re-write the project summary
            var summary = projectPreviews.FirstOrDefault(x => x.ProjectId == project.ProjectId);
            // Info is updated before the images so that the images step copies the new duration,
            // frame count and date into its summary.
            if (summary != null)
                UpdateProjectInfo(summary, project);
            UpdatePreviewImages(project);  // regenerate the preview images
        }


        private int AllocProjectId() {
            return nextProjectId++;
        }

        private void UpdateProjectInfo(ProjectPreview preview, Project project) {
            // update the date modified and the project duration
            var previewIx = projectPreviews.FindIndex(x => x.ProjectId == preview.ProjectId);
            if (previewIx >= 0) {
                var oldSummary = projectPreviews[previewIx];
                var newDateModified = DateTime.UtcNow;
                var newDuration = ProjectFunc.GetTotalDuration(project);
                var newFrames = project.GetDisplayFrameCount();
                var newSummary = new ProjectPreview(oldSummary.ProjectId, oldSummary.ProjectFolder, documentsFolder, oldSummary.PreviewFrames, oldSummary.DateCreatedUtc, newDateModified, newDuration, newFrames);

                DocumentIO.WritePreviewInfo(newSummary);
                projectPreviews[previewIx] = newSummary;
                previewsChanged.OnNext(Unit.unit);
            }
        }

        private string DoRenamePreview(string oldProjectFolder, string newName) {
            var newProjectFolderPath = Path.Combine(documentsFolder, newName);
            try {
                FolderBackendIO.MoveProjectFolder(oldProjectFolder, newProjectFolderPath);
                return newProjectFolderPath;
            }
            catch { return oldProjectFolder; } // could not rename the folder/project
        }

        /// <summary>
        /// Diffs by folder path rather than by id: folders gone from disk are dropped, new folders
        /// get a fresh id, and entries present in both keep their id and in-memory data. Listeners
        /// are notified even when nothing changed.
        /// </summary>
        private void RefreshSummaries() {
            var inMemory = Previews.Select(x => x.ProjectFolder).ToList();
            var onDisk = FolderBackendIO.GetAllProjectFolders(documentsFolder);

            // Except is lazy and both sequences are walked once before the list is touched;
            // inMemory is a copied list, so removing from projectPreviews while iterating it is
            // allowed.
            var remove = inMemory.Except(onDisk);
            var add = onDisk.Except(inMemory);

            remove.ForEach(x => {
                projectPreviews.RemoveAll(y => y.ProjectFolder == x);
            });

            add.ForEach(x => {
                projectPreviews.Add(DocumentIO.LoadPreview(AllocProjectId(), x, documentsFolder));
            });

            previewsChanged.OnNext(Unit.unit);
        }

        /// <summary>
        /// Removes from memory and disk; the client is asked to remove their references otherwise it's a likely use of deleted data
        /// </summary>
        public void DeleteProject(ProjectPreview projectPreview) {
            // Contains uses the preview's equality, which may differ from the id matching used
            // elsewhere, so a stale preview object may not be found and nothing is deleted.
            if (projectPreviews.Contains(projectPreview)) {
                // The folder is deleted before the entry is removed; if deletion throws, the entry
                // stays listed.
                FolderBackendIO.DeleteProjectFolder(projectPreview.ProjectFolder);
                projectPreviews.Remove(projectPreview);
                previewsChanged.OnNext(Unit.unit);
            }
        }

        /// <summary>
        /// Blocking call; creates a new project folder and imports the V1 package into it
        /// </summary>
        private void ImportV1Package(string sourceFile, string newProjectFolder) {
            // create a new project/folder with the given folder name
            var result = MakeNewProject(newProjectFolder);

            if (result.Success) {
                // import the V1 elements into the project
                var projectToImportInto = new Project(result.Result.ProjectFolder, result.Result.ProjectId) {
                    UserSaved = true // user imports are definite keepers
                };
                V1Importer.ImportIntoEmptyProject(sourceFile, projectToImportInto);

                // write the project and reflect it in the project explorer
                SaveProject(projectToImportInto, null);
                // Reloads from disk so the listed summary reflects the saved import.
                ReloadPreview(result.Result);
            }
        }

        /// <summary>
        /// Blocking call; creates a new project folder and imports all V2 package items into it
        /// </summary>
        private void ImportV2Package(string packagePath, string newProjectName) {

            var result = MakeNewProject(newProjectName);
            if (result.Success) {
                var projFolderPath = result.Result.ProjectFolder;

                using (var zip = new ZipFile(packagePath)) {
                    // Every entry is checked before anything is written, so a package with one
                    // outside entry extracts nothing; the new project folder made above stays on
                    // disk and in the list.
                    foreach (var entry in zip) {
                        if (!IsEntryInsideFolder(projFolderPath, entry.FileName))
                            throw new InvalidDataException("Package entry points outside the project folder: " + entry.FileName);
                    }
                    // Existing files are overwritten, so package files replace the ones the fresh
                    // project just saved, including its project definition.
                    zip.ExtractAll(projFolderPath, ExtractExistingFileAction.OverwriteSilently);
                }

                // The preview held in the result was built before extraction, so it is reloaded
                // from disk to pick up the imported contents.
                ReloadPreview(result.Result);
            }
        }

        /// <summary>
        /// Checks that a package entry name resolves to the folder itself or a path below it. Both
        /// sides are made absolute and stripped of trailing separators, so "Frames/x.jpg" under
        /// C:\Docs\A passes while "..\B\x.jpg" resolves to C:\Docs\B\x.jpg and fails. The separator
        /// appended before StartsWith stops a sibling such as C:\Docs\AB from matching C:\Docs\A.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName) {
            var baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var target = Path.GetFullPath(Path.Combine(baseFull, entryName)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(target, baseFull, StringComparison.OrdinalIgnoreCase)
                || target.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Constants about project folder structure so that a project of V2 format can be viewed on disk
    /// </summary>
    public static class ProjectStructureConstants {

        /// <summary>
        /// Filename of the project definition file; the project's contents are defined here
        /// </summary>
        public const string ProjectFilename = "project.xml";

        /// <summary>
        /// All project folder names in the environment end in this extension
        /// </summary>
        public const string ProjectFolderExtension = ".dravidor";

        /// <summary>
        /// Directory to store imported audio tracks in after a clip copy
        /// </summary>
        public const string ImportedAudioDir = "Imported Audio";
        /// <summary>
        /// Directory to store imported images in after a clip copy
        /// </summary>
        public const string ImportedImagesDir = "Imported Images";
        /// <summary>
        /// Directory to store imported videos in after a clip copy
        /// </summary>
        public const string ImportedVideoDir = "Imported Video";

        /// <summary>
        /// Template for a recording with one index for the recording count
        /// </summary>
        public const string RecordingTemplate = "Recording {0}.wav";

        /// <summary>
        /// Template for uniquely generated raw frame files
        /// </summary>
        public const string FrameRawTemplate = @"Frames\Raw\{0:00000}.jpg";

        /// <summary>
        /// Template for uniquely generated preview image frame files
        /// </summary>
        public const string FramePreviewTemplate = @"Frames\Preview Frames\{0:00000}.jpg";

        /// <summary>
        /// Template for uniquely generated thumbnail files
        /// </summary>
        public const string FrameThumbTemplate = @"Frames\Thumbnails\{0:00000}.jpg";

        /// <summary>
        /// "Proper" size of a preview image maintained at animation resolution (4:3)
        /// </summary>
        public static readonly System.Drawing.Size PreviewImageBounds = new System.Drawing.Size(640, 480);

        /// <summary>
        /// "Proper" size of a thumbnail image maintained at scaled-down animation resolution
        /// </summary>
        public static readonly System.Drawing.Size ThumbnailImageBounds = new System.Drawing.Size(200, 150);
    }
}
