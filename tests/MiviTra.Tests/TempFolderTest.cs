using System;
using System.IO;
using ValsaZo.MiviTra;
using Xunit;

// FileTools.TempPath is one static setting for all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValsaZo.MiviTra.Tests
{
    // Each test gets its own FileTools.TempPath, away from the user's temp folder.
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp-" + Guid.NewGuid().ToString("N"));

        protected TempFolderTest()
        {
            Directory.CreateDirectory(Folder);
            FileTools.TempPath = Folder;
        }

        public void Dispose()
        {
            FileTools.TempPath = null;
            Directory.Delete(Folder, true);
        }
    }
}
