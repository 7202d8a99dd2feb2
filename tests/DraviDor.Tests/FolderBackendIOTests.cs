using System;
using System.IO;
using System.Linq;
using DraviDor.DocumentEnumeration;
using Xunit;

namespace DraviDor.Tests
{
    public class FolderBackendIOTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty library
        /// folder and removes it afterwards.
        /// </summary>
        private readonly string library = Path.Combine(Path.GetTempPath(), "dravidor-tests-" + Guid.NewGuid().ToString("N"));

        public FolderBackendIOTests()
        {
            FolderBackendIO.Init(library);
        }

        public void Dispose()
        {
            if (Directory.Exists(library))
                Directory.Delete(library, true);
        }

        [Fact]
        public void NewProjectNameSkipsUsedFolders()
        {
            Directory.CreateDirectory(Path.Combine(library, "Project 1.dravidor"));
            Directory.CreateDirectory(Path.Combine(library, "Project 2.dravidor"));

            // The ".dravidor" suffix is added to the formatted name; numbers 1 and 2 are taken, so
            // 3 is the first free one.
            Assert.Equal("Project 3.dravidor", FolderBackendIO.MakeNewProjectName(library, "Project {0}"));
        }

        [Fact]
        public void NamesAreCheckedForUseBeforeValidity()
        {
            Directory.CreateDirectory(Path.Combine(library, "Walk.dravidor"));

            Assert.Equal(FolderNameStatus.Used, FolderBackendIO.IsNameValidAndUnused(library, "Walk"));
            // A name matches the same folder with or without the ".dravidor" suffix.
            Assert.Equal(FolderNameStatus.Used, FolderBackendIO.IsNameValidAndUnused(library, "Walk.dravidor"));
            Assert.Equal(FolderNameStatus.Invalid, FolderBackendIO.IsNameValidAndUnused(library, "Run/Walk"));
            Assert.Equal(FolderNameStatus.ValidAndUnused, FolderBackendIO.IsNameValidAndUnused(library, "Run"));
        }

        [Fact]
        public void ANameAPathCannotHoldIsInvalid()
        {
            // A NUL character cannot be part of a path.
            Assert.Equal(FolderNameStatus.Invalid, FolderBackendIO.IsNameValidAndUnused(library, "Walk\0"));
        }

        [Fact]
        public void ProjectFoldersAreListedMovedAndDeleted()
        {
            var walk = Path.Combine(library, "Walk.dravidor");
            var run = Path.Combine(library, "Run.dravidor");
            Directory.CreateDirectory(walk);
            // A folder without the ".dravidor" suffix is not listed as a project.
            Directory.CreateDirectory(Path.Combine(library, "notes"));

            FolderBackendIO.MoveProjectFolder(walk, run);
            Assert.Equal(new[] { run }, FolderBackendIO.GetAllProjectFolders(library).ToArray());

            FolderBackendIO.DeleteProjectFolder(run);
            Assert.Empty(FolderBackendIO.GetAllProjectFolders(library));
        }
    
        [Fact]
        public void APreviewIsReadBackAfterTheFolderMovesAndACorruptOneGivesDefaults()
        {
            var walk = Path.Combine(library, "Walk.dravidor");
            var run = Path.Combine(library, "Run.dravidor");
            Directory.CreateDirectory(walk);
            var frames = new[] { "preview0.jpg", "preview1.jpg", "preview2.jpg", "preview3.jpg" };
            Assert.True(DocumentIO.WritePreviewInfo(new DraviDor.Model.ProjectPreview(1, walk, library, frames, DateTime.UtcNow, DateTime.UtcNow, TimeSpan.FromSeconds(3), 75)).Success);

            FolderBackendIO.MoveProjectFolder(walk, run);
            var moved = DocumentIO.LoadPreview(1, run, library);

            Assert.Equal(frames, moved.PreviewFrames);
            Assert.Equal(TimeSpan.FromSeconds(3), moved.TotalDuration);
            Assert.Equal(75, moved.TotalFrames);
            // The project name comes from the folder it is loaded from, not from what was written.
            Assert.Equal("Run", moved.ProjectName);

            // The XML is cut off and has no closing tag.
            File.WriteAllText(Path.Combine(run, "preview.xml"), "<ica2Preview>");
            var corrupt = DocumentIO.LoadPreview(1, run, library);
            // Loading a corrupt preview does not throw; it gives four empty frame names and zero
            // frames.
            Assert.Equal(new string[4], corrupt.PreviewFrames);
            Assert.Equal(0, corrupt.TotalFrames);
        }
    }
}
