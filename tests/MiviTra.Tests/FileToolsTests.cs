/*
 * Checks FileTools against a fresh per-test temp folder set up by TempFolderTest: temp file naming
 * and creation, extension and path helpers, and starting programs with or without waiting. Tests
 * run one at a time because TempPath is one static setting shared by all of them.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ValsaZo.MiviTra.Tests
{
    public class FileToolsTests : TempFolderTest
    {
        [Fact]
        public void TempFileNamesAreUniqueUnderTheTempPathWithTheirExtension()
        {
            string first = FileTools.MakeTempFileName(null);
            Assert.StartsWith(Path.Combine(Folder, "TORTALIX-"), first);
            Assert.EndsWith(".tmp", first);
            Assert.NotEqual(first, FileTools.MakeTempFileName(null));
            // An empty extension adds no dot, so the name ends in the underscore and digits.
            Assert.Matches(@"_\d+$", FileTools.MakeTempFileName(""));
            Assert.Matches(@"_\d+\.txt$", FileTools.MakeTempFileName("txt"));
            // A leading dot in the extension is not doubled: "txt" and ".txt" give the same
            // ending.
            Assert.Matches(@"_\d+\.txt$", FileTools.MakeTempFileName(".txt"));

            // Clearing TempPath makes it fall back to the system temp folder.
            FileTools.TempPath = null;
            Assert.Equal(Path.GetTempPath(), FileTools.TempPath);
        }

        [Fact]
        public void MakeTempFileLeavesAnEmptyFile()
        {
            string file = FileTools.MakeTempFile("cs");
            Assert.EndsWith(".cs", file);
            Assert.Equal(0, new FileInfo(file).Length);
        }

        [Fact]
        public void GetFileExtKeepsTheDotAndIgnoresDotsInFolderNames()
        {
            Assert.Equal(".cs", FileTools.GetFileExt("/src/x.cs"));
            Assert.Equal(string.Empty, FileTools.GetFileExt("/src/a.b/file"));
            Assert.Equal(string.Empty, FileTools.GetFileExt("file"));
        }

        [Fact]
        public void CombinePathAddsOneSeparatorOnlyWhereNeeded()
        {
            Assert.Equal("/a/b", FileTools.CombinePath("/a", "b"));
            Assert.Equal("/a/b", FileTools.CombinePath("/a/", "b"));
            Assert.Equal("b", FileTools.CombinePath(string.Empty, "b"));
        }

        [Fact]
        public void RunProgramWaitedOnReturnsExitCodeAndOutputs()
        {
            string output, error;
            int code = FileTools.RunProgram("/bin/sh", "-c \"echo out; echo err >&2; exit 3\"", true, out output, out error);
            Assert.Equal(3, code);
            Assert.Equal("out\n", output);
            Assert.Equal("err\n", error);

            // More error output than a pipe holds, while standard output is still open.
            string bigError = null;
            // Run on a task, so a run that never returns fails after 30 seconds instead of hanging
            // the test run.
            System.Threading.Tasks.Task run = System.Threading.Tasks.Task.Run(() => FileTools.RunProgram("/bin/sh", "-c \"head -c 200000 /dev/zero >&2\"", true, out output, out bigError));
            Assert.True(run.Wait(30000));
            Assert.Equal(200000, bigError.Length);

            // When not waited on, RunProgram returns -1 rather than an exit code.
            Assert.Equal(-1, FileTools.RunProgram("/bin/sh", "-c true", false));
        }

        [Fact]
        public void RunProgramThatCannotStartNamesIt()
        {
            Exception ex = Assert.Throws<Exception>(() => FileTools.RunProgram("/no/such/program", "-x"));
            Assert.Contains("/no/such/program -x", ex.Message);
        }

        [Fact]
        public void RunFileRunsAnExecutableAndNamesAFileThatFails()
        {
            string script = Path.Combine(Folder, "script");
            string marker = Path.Combine(Folder, "ran");
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
            // Waited on, so the script is executable before RunFile starts it.
            FileTools.RunProgram("chmod", "+x \"" + script + "\"", true);

            FileTools.RunFile(script);
            // RunFile does not wait for the script, so poll for its marker for up to 10 seconds
            // (100 × 100 ms).
            for(int i = 0; i < 100 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(marker));

            Exception ex = Assert.Throws<Exception>(() => FileTools.RunFile(string.Empty));
            // The message quotes the path as given, here an empty one.
            Assert.Equal("Failed to run the file \"\"", ex.Message);
        }
    }
}
