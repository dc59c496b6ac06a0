using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using EnvDTE;
using EnvDTE80;

namespace ValsaZo.MiviTra
{
    ///
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// </summary>
    /// <remarks>
    /// <para>The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </para>
    /// <para>
    /// The entry point of the designated package is the GUID used in the attribute of the package
    /// declaration, with which Visual Studio starts running the package when it starts. 
    /// </para>
    /// </remarks>
    // This attribute tells the registration utility (regpkg.exe) that this class needs
    // to be registered as package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the informations needed to show the this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    // This attribute lets the shell know that this package exposes menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    // This attribute registers the package guid
    [Guid(GuidList.MiviTraPkgString)]
    // This class extends the Package class to implement the required VS services
    public sealed class MiviTraPackage : Package
    {
        private DTE2 _applicationObject;
        private const string TORTALIXDiffRegistryKey  = @"HKEY_LOCAL_MACHINE\Software\TORTALIX Software\Installed";
        private const string TORTALIXDiffRegistryName = "TORTALIXDiff";
        
        public MiviTraPackage()
        {
        }

        ///
        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The DTE automation object is used later to read the selection and the active
            // document.
            _applicationObject = (DTE2)GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SDTE));

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // Without the menu service no commands are registered, and the menu items do nothing.
            if(null != mcs)
            {
                // Tools -> TORTALIXDiff
                CommandID menuCommandID = new CommandID(GuidList.TORTALIXDiffCmdSet, (int)PkgCmdIDList.ToolsMenuDiffCommand);
                MenuCommand menuItem = new MenuCommand(ToolsMenuDiffCommandCallback, menuCommandID);
                mcs.AddCommand( menuItem );

                // Diff Selected Item in Solution Explorer
                CommandID menuCommandID2 = new CommandID(GuidList.TORTALIXDiffCmdSet, (int)PkgCmdIDList.SolutionItemDiffCommand);
                MenuCommand menuItem2 = new MenuCommand(SolutionItemDiffCommandCallback, menuCommandID2);
                mcs.AddCommand(menuItem2);

                // Diff Selected Items in Solution Explorer
                CommandID menuCommandID3 = new CommandID(GuidList.TORTALIXDiffCmdSet, (int)PkgCmdIDList.SolutionMultiItemDiffCommand);
                MenuCommand menuItem3 = new MenuCommand(SolutionMultiItemDiffCommandCallback, menuCommandID3);
                mcs.AddCommand(menuItem3);

                // Diff Selection in Code Editor
                CommandID menuCommandID4 = new CommandID(GuidList.TORTALIXDiffCmdSet, (int)PkgCmdIDList.CodeEditorDiffCommand);
                MenuCommand menuItem4 = new MenuCommand(CodeEditorDiffCommandCallback, menuCommandID4);
                mcs.AddCommand(menuItem4);

                // Diff Selection in Xaml Editor
                CommandID menuCommandID5 = new CommandID(GuidList.TORTALIXDiffCmdSet, (int)PkgCmdIDList.XamlEditorDiffCommand);
                MenuCommand menuItem5 = new MenuCommand(XamlEditorDiffCommandCallback, menuCommandID5);
                mcs.AddCommand(menuItem5);
            }
        }

        private void ToolsMenuDiffCommandCallback(object sender, EventArgs e)
        {
            RunDiff();
        }

        /// <summary>
        /// The single- and multi-item commands share one handler; DiffFiles decides how many files
        /// to pass.
        /// </summary>
        private void SolutionItemDiffCommandCallback(object sender, EventArgs e)
        {
            DiffFiles();
        }

        private void SolutionMultiItemDiffCommandCallback(object sender, EventArgs e)
        {
            DiffFiles();
        }

        private void CodeEditorDiffCommandCallback(object sender, EventArgs e)
        {
            CodeEditorDiff();
        }

        /// <summary>
        /// The XAML editor command reuses the code editor handling.
        /// </summary>
        private void XamlEditorDiffCommandCallback(object sender, EventArgs e)
        {
            CodeEditorDiff();
        }

        // Copies all selecte text in the current code editor window
        // to a temporary file and loads it into TORTALIXDiff for comparing.
        private void CodeEditorDiff()
        {
            // Throws if no document is active or the active document is not a text document.
            TextSelection Selection = ((TextDocument)_applicationObject.ActiveDocument.Object("")).Selection;

            // If no text is selected, just DIff any files that are selected in the 
            // Solution Explorer using the normal DIff functionality
            if(Selection.Text.Length == 0)
            {
                DiffFiles();
                return;
            }

            string extension = null;
            // Only the extension of the first selected item is used, so the temp file gets the
            // same type as that file; with no selection, or a project node that has no file, the
            // default "tmp" extension applies.
            if(_applicationObject.SelectedItems.Count > 0 && _applicationObject.SelectedItems.Item(1).ProjectItem != null)
                extension = FileTools.GetFileExt(_applicationObject.SelectedItems.Item(1).ProjectItem.FileNames[1]);

            string temp_file = FileTools.MakeTempFile(extension);
            // The writer is closed before the tool starts, so the text is fully flushed to disk
            // when it is read.
            using(System.IO.StreamWriter w = new System.IO.StreamWriter(temp_file))
            {
                w.Write(Selection.Text);
            }
            // The temp file is not deleted here, because the tool may still be reading it after
            // this returns.
            RunDiff("-TextLeft=\"" + temp_file + "\"");

        }

        // Diffs any files selected in the Solution Explorer using TORTALIXDiff
        private void DiffFiles()
        {
            string args = string.Empty;
            // Only the first two selected items are passed, each in quotes to survive spaces in
            // paths; further items, and project nodes, which have no file, are ignored.
            if(_applicationObject.SelectedItems.Count > 0 && _applicationObject.SelectedItems.Item(1).ProjectItem != null)
                args = "\"" + _applicationObject.SelectedItems.Item(1).ProjectItem.FileNames[1] + "\"";

            if(_applicationObject.SelectedItems.Count > 1 && _applicationObject.SelectedItems.Item(2).ProjectItem != null)
                args += " \"" + _applicationObject.SelectedItems.Item(2).ProjectItem.FileNames[1] + "\"";

            RunDiff(args);
        }
        
        // Executes TORTALIXDiff.exe
        private void RunDiff(string CmdLine = "")
        {
            string diff_program = TORTALIXDiffInstalled();

            // A missing registry value means the tool is taken as not installed.
            if(diff_program == null)
            {
                if(System.Windows.Forms.MessageBox.Show("TORTALIX Diff does not appear to be installed.  Do you want do download it now?", "Error", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Passing a URL to the shell opens it in the default browser.
                    FileTools.RunFile("http://www.difftool-vendor.example/diff-compare-files-download.htm");
                }
                return;
            }

            // Does not wait for the tool to exit, so the editor stays responsive while the
            // comparison runs.
            FileTools.RunProgram(diff_program, CmdLine);
        }

        // Gets the full path of TORTALIXDiff.exe by looking in the registry key
        // that should have been set during the installation of TORTALIXDiff
        private string TORTALIXDiffInstalled()
        {
            // Returns null when the key or value is missing, and the cast throws if the value is
            // not a string.
            return (string)Registry.GetValue(TORTALIXDiffRegistryKey, TORTALIXDiffRegistryName, null);
        }

    }
}
