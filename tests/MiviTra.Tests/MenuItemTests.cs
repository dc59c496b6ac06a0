using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace ValsaZo.MiviTra.Tests
{
    // Each menu item run by its button text, through the package as the VsHost stand-in sites it,
    // with the difftool stand-in registered as the diff program.
    public class MenuItemTests : TempFolderTest
    {
        private readonly string _log;

        static MenuItemTests()
        {
            // Mono's registry store for this run, not the machine's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        }

        public MenuItemTests()
        {
            _log = Path.Combine(Folder, "difftool.log");
            Environment.SetEnvironmentVariable("DIFFTOOL_LOG", _log);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\TORTALIX Software\Installed", "TORTALIXDiff", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "difftool"));
        }

        // Runs the menu item and returns the command line that the diff program was started with.
        private string Run(params string[] args)
        {
            Assert.Equal(0, VsHost.Program.Main(args));
            // The package does not wait for the program: wait for its log line.
            for(int i = 0; i < 100 && !(File.Exists(_log) && File.ReadAllText(_log).Contains("\n")); i++)
                Thread.Sleep(100);
            return File.ReadAllLines(_log)[0];
        }

        [Fact]
        public void ToolsMenuStartsTheProgramWithoutArguments()
        {
            Assert.Equal("difftool", Run("TORTALIX Diff"));
        }

        [Fact]
        public void OneSelectedItemIsPassedQuoted()
        {
            Assert.Equal("difftool \"/src/a b.cs\"", Run("Diff Selected Item", "--select", "/src/a b.cs"));
        }

        [Fact]
        public void OnlyTheFirstTwoSelectedItemsArePassed()
        {
            Assert.Equal("difftool \"/src/a b.cs\" \"/src/c.cs\"", Run("Diff Selected Items", "--select", "/src/a b.cs", "--select", "/src/c.cs", "--select", "/src/d.cs"));
        }

        [Fact]
        public void ASelectedProjectNodeHasNoFileToPass()
        {
            Assert.Equal("difftool \"/src/c.cs\"", Run("Diff Selected Items", "--project", "MiviTra", "--select", "/src/c.cs"));
        }

        [Theory]
        [InlineData("Diff Selection in Code Editor", "/src/a.cs", ".cs")]
        [InlineData("Diff Selection in Xaml Editor", "/src/Main.xaml", ".xaml")]
        public void EditorSelectionIsPassedInATempFile(string buttonText, string selectedItem, string extension)
        {
            string line = Run(buttonText, "--select", selectedItem, "--text", "int x = 1;");
            string prefix = "difftool \"-TextLeft=";
            Assert.StartsWith(prefix + Path.Combine(Folder, "TORTALIX-"), line);
            string tempFile = line.Substring(prefix.Length).TrimEnd('"');
            Assert.EndsWith(extension, tempFile);
            Assert.Equal("int x = 1;", File.ReadAllText(tempFile));
        }

        [Fact]
        public void EditorSelectionWithAProjectNodeSelectedGetsTheDefaultExtension()
        {
            Assert.EndsWith(".tmp\"", Run("Diff Selection in Code Editor", "--project", "MiviTra", "--text", "int x = 1;"));
        }

        [Fact]
        public void EditorWithoutSelectedTextDiffsTheSelectedItems()
        {
            Assert.Equal("difftool \"/src/a.cs\" \"/src/c.cs\"", Run("Diff Selection in Code Editor", "--select", "/src/a.cs", "--select", "/src/c.cs", "--text", ""));
        }
    }
}
