using System;
using System.IO;
using System.Linq;
using DraviDor.DocumentEnumeration;
using Xunit;

namespace DraviDor.Tests
{
    public class FolderBackendIOTests : IDisposable
    {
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

            Assert.Equal("Project 3.dravidor", FolderBackendIO.MakeNewProjectName(library, "Project {0}"));
        }

        [Fact]
        public void NamesAreCheckedForUseBeforeValidity()
        {
            Directory.CreateDirectory(Path.Combine(library, "Walk.dravidor"));

            Assert.Equal(FolderNameStatus.Used, FolderBackendIO.IsNameValidAndUnused(library, "Walk"));
            Assert.Equal(FolderNameStatus.Used, FolderBackendIO.IsNameValidAndUnused(library, "Walk.dravidor"));
            Assert.Equal(FolderNameStatus.Invalid, FolderBackendIO.IsNameValidAndUnused(library, "Run/Walk"));
            Assert.Equal(FolderNameStatus.ValidAndUnused, FolderBackendIO.IsNameValidAndUnused(library, "Run"));
        }

        [Fact]
        public void ProjectFoldersAreListedMovedAndDeleted()
        {
            var walk = Path.Combine(library, "Walk.dravidor");
            var run = Path.Combine(library, "Run.dravidor");
            Directory.CreateDirectory(walk);
            Directory.CreateDirectory(Path.Combine(library, "notes"));

            FolderBackendIO.MoveProjectFolder(walk, run);
            Assert.Equal(new[] { run }, FolderBackendIO.GetAllProjectFolders(library).ToArray());

            FolderBackendIO.DeleteProjectFolder(run);
            Assert.Empty(FolderBackendIO.GetAllProjectFolders(library));
        }
    }
}
