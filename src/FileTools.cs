using System;

namespace ValsaZo.MiviTra
{
    /// <summary>
    /// Static helpers for temporary files, file extensions, path joining and starting external
    /// processes; exceptions from starting processes are rewrapped with the file name in the
    /// message.
    /// </summary>
    public static class FileTools
    {
        private const string TempPrefix = "TORTALIX-";
        /// <summary>
        /// One random id per process, so names from this run do not clash with names made by
        /// another running instance.
        /// </summary>
        private static string _TempNameId = System.Guid.NewGuid().ToString().Replace("-", "");
        private static int _TempNameIndex = 0;
        private static object _LockToken = new object();

        private static string _TempPath = null;

        private static string MakeTempName()
        {
            string int_result;
            // The lock keeps increment and read together, so two threads never get the same index.
            lock(_LockToken)
            {
                _TempNameIndex++;
                // Gives names such as the prefix, 32 hex digits, then "_1", "_2" and so on; no
                // extension is added here.
                int_result = TempPrefix + _TempNameId + "_" + _TempNameIndex;
            }
            return int_result;
        }

        public static string TempPath
        {
            get
            {
                string int_result;
                // Falls back to the system temp folder until a path is assigned; assigning null
                // restores that fallback.
                if(_TempPath == null)
                    int_result = System.IO.Path.GetTempPath();
                else
                    int_result = _TempPath;
                return int_result;
            }
            set
            {
                _TempPath = value;
            }
        }

        public static string MakeTempFileName(string Extension)
        {
            // Null means the default extension "tmp", while an empty string means no extension at
            // all.
            if(Extension == null) 
                Extension = "tmp";

            // Accepts the extension with or without its dot: "txt" and ".txt" both give ".txt".
            if(Extension != string.Empty && !Extension.StartsWith("."))
                Extension = "." + Extension;

            return CombinePath(TempPath, MakeTempName()) + Extension;
        }

        public static string MakeTempFile(string Extension)
        {
            string int_result = MakeTempFileName(Extension);

            // CreateNew throws if the name already exists rather than overwriting, and the empty
            // using block only creates the empty file and closes it at once.
            using(new System.IO.FileStream(int_result, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.Read))
            { }

            return int_result;
        }

        public static string GetFileExt(string FileName)
        {
            // A dot before the last separator belongs to a folder name, so "C:\a.b\file" returns
            // an empty string. The result keeps the dot: "x.cs" gives ".cs".
            int int_index_dot       = FileName.LastIndexOf('.');
            int int_index_separator = FileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);

            if(int_index_dot < 0 || int_index_dot < int_index_separator)
                return string.Empty;
            else
                return FileName.Substring(int_index_dot, FileName.Length - int_index_dot);
        }

        public static string CombinePath(string Part1, string Part2)
        {
            // An empty first part is returned unchanged with the second part, so no leading
            // separator is added.
            if(Part1 != string.Empty)
            {
                if(!Part1.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    Part1 += System.IO.Path.DirectorySeparatorChar.ToString();
            }

            return Part1 + Part2;
        }

        /// <summary>
        /// Launches the application associated with a document file.
        /// </summary>
        /// <param name="FileName">The file to run</param>
        public static void RunFile(string FileName)
        {
            try
            {
                System.Diagnostics.Process.Start(FileName);
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to run the file \"" + FileName + "\"", ex);
            }
        }

        /// <summary>
        /// Launches a program.
        /// </summary>
        /// <param name="FileName">The program to run</param>
        /// <param name="CommandLine">The command line to pass to the program</param>
        /// <param name="WaitUntilExit">Determines wether or not to wait before returning</param>
        /// <param name="StdOut">Receives the output of the program if "WaitUntilExit" is True</param>
        /// <param name="StdError">Receives the error output (if any) of the program if the "WaitUntilExit" is True</param>
        /// <returns>If the "WaitUntilExit" is false, the function returns -1.  Otherwise, it returns the exit code of the program.</returns>
        public static int RunProgram(string FileName, string CommandLine, bool WaitUntilExit, out string StdOut, out string StdError)
        {
            // Stays -1 when the call does not wait, because no exit code exists yet.
            int int_result = -1;
            StdOut = null;
            StdError = null;

            try
            {
                System.Diagnostics.Process prog = new System.Diagnostics.Process();
                prog.StartInfo.FileName                = FileName;
                prog.StartInfo.Arguments               = CommandLine;
                prog.StartInfo.CreateNoWindow          = true;
                prog.StartInfo.WindowStyle             = System.Diagnostics.ProcessWindowStyle.Hidden;
                // Shell execute has to be off for stream redirection to be allowed.
                prog.StartInfo.UseShellExecute         = false;
                prog.StartInfo.RedirectStandardError   = true;
                prog.StartInfo.RedirectStandardOutput  = true;
                prog.Start();

                if(WaitUntilExit)
                {
                    // Reads both streams to the end before waiting for exit, the error stream on
                    // another task, so a program that fills either one cannot block.
                    System.Threading.Tasks.Task<string> error = prog.StandardError.ReadToEndAsync();
                    StdOut = prog.StandardOutput.ReadToEnd();
                    StdError = error.Result;
                    prog.WaitForExit();
                    int_result = prog.ExitCode;
                    prog.Close();
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to run the program \"" + FileName + " " + CommandLine + "\"", ex);
            }

            return int_result;

        }

        /// <summary>
        /// Fire-and-forget launch; output streams are redirected but never read.
        /// </summary>
        public static void RunProgram(string FileName, string CommandLine)
        {
            RunProgram(FileName, CommandLine, false);
        }

        public static int RunProgram(string FileName, string CommandLine, bool WaitUntilExit)
        {
            string StdOut;
            string StdError;
        
            return RunProgram(FileName, CommandLine, WaitUntilExit, out StdOut, out StdError);
        }

    } // FileTools

} // namespace ValsaZo.MiviTra
