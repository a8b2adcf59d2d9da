/*
 * Runs Python plugin scripts with the interpreter at python\python.exe under the application's
 * start-up path. Each run uses the script's folder as working directory and the quoted script path
 * as first argument. SimplyRunPlugin and RunPlugin fire and forget on pool tasks. CheckPlugin
 * byte-compiles a script and returns the error and output text. HasPlugin and LoadPlugin run a
 * script with a command word and report on its standard output. A missing script is never run; the
 * methods then do nothing, return false, return "0" or return an empty string.
 */
using System.IO;
using System.Diagnostics;

namespace DorleZo.classes
{
    public class pythonplug
    {
        /// <summary>
        /// Runs the script with no arguments on a pool task. Reading standard output to the end
        /// holds that task until the script closes its output, and exceptions there are not seen by
        /// the caller.
        /// </summary>
        public void SimplyRunPlugin(string PlugInFile, InitInstance InitClass)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                // Make sure the file exits, then escape, then start process
                if (File.Exists(PlugInFile))
                {
                    // The unquoted path is kept for GetDirectoryName, and the quoted form keeps a
                    // path with spaces as a single argument.
                    string WorkingDirectory = PlugInFile;
                    PlugInFile = "\"" + PlugInFile + "\"";

                    // Run Python CMD only
                    Process PythonProcess = new Process();
                    PythonProcess.StartInfo.UseShellExecute = false;
                    PythonProcess.StartInfo.RedirectStandardOutput = true;
                    PythonProcess.StartInfo.CreateNoWindow = true;
                    // The script's own folder becomes the working directory, so relative paths
                    // inside the script resolve there.
                    PythonProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                    // AppPaths["StartUpPath"] must end in a separator, since python\python.exe is
                    // appended directly.
                    PythonProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                    PythonProcess.StartInfo.Arguments = PlugInFile;
                    PythonProcess.Start();
                    PythonProcess.StandardOutput.ReadToEnd();
                    PythonProcess.Close();
                }
            });
        }

        /// <summary>
        /// Runs python -m py_compile on the script and returns standard error followed by standard
        /// output. An empty result means it compiled. Any exception from starting the process is
        /// returned as its message text instead.
        /// </summary>
        public string CheckPlugin(string PlugInFile, InitInstance InitClass)
        {
            string cmdOutput = "";

            if (File.Exists(PlugInFile))
            {
                try
                {
                    string WorkingDirectory = PlugInFile;
                    PlugInFile = "\"" + PlugInFile + "\"";

                    // Run Python CMD only
                    Process PythonProcess = new Process();
                    PythonProcess.StartInfo.UseShellExecute = false;
                    PythonProcess.StartInfo.RedirectStandardOutput = true;
                    PythonProcess.StartInfo.RedirectStandardError = true;
                    PythonProcess.StartInfo.CreateNoWindow = true;
                    PythonProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                    PythonProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                    PythonProcess.StartInfo.Arguments = @" -m py_compile " + PlugInFile;
                    PythonProcess.Start();

                    // GET THE ERROR if there is a error
                    cmdOutput = PythonProcess.StandardError.ReadToEnd();
                    cmdOutput = cmdOutput + PythonProcess.StandardOutput.ReadToEnd();

                    // Both streams have already reached end-of-file here, so the 30-second limit
                    // only bounds the final wait for exit.
                    PythonProcess.WaitForExit(30000);

                    PythonProcess.Close();
                }
                catch (System.Exception ex)
                {
                    cmdOutput = ex.Message;
                }
            }

            return cmdOutput;
        }

        /// <summary>
        /// Works like SimplyRunPlugin but also passes PythonCommand and the options. The file check
        /// happens on the calling thread, before the task starts.
        /// </summary>
        public void RunPlugin(string PlugInFile, string PythonCommand, InitInstance InitClass, string Options)
        {
            // Make sure the file exits, then escape, then start process
            if (File.Exists(PlugInFile))
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    string OptionArgs = "";

                    // Add Attributes
                    if (Options != "")
                    {
                        // Add Attributes
                        foreach (string Option in Options.Split(new char[] { ';' }))
                        {
                            if (Option != "")
                            {
                                // Each non-empty segment becomes one double-quoted argument with
                                // inner quotes backslash-escaped. For example, the options
                                // title;say "hi" give "title" and "say \"hi\"". Empty segments
                                // from ;; or a trailing ; are dropped.
                                OptionArgs = OptionArgs + " \"" + Option.Replace("\"", "\\\"") + "\"";
                            }
                        }
                    }

                    string WorkingDirectory = PlugInFile;
                    PlugInFile = "\"" + PlugInFile + "\"";

                    // Run Python CMD only
                    Process PythonProcess = new Process();
                    PythonProcess.StartInfo.UseShellExecute = false;
                    PythonProcess.StartInfo.RedirectStandardOutput = true;
                    PythonProcess.StartInfo.CreateNoWindow = true;
                    PythonProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                    PythonProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                    PythonProcess.StartInfo.Arguments = PlugInFile + " " + PythonCommand + OptionArgs;
                    PythonProcess.Start();
                    PythonProcess.StandardOutput.ReadToEnd();
                    PythonProcess.Close();
                });
            }
        }

        /// <summary>
        /// Returns true only for the gui command when the script printed anything. Any other
        /// command runs the script to the end of its output and returns false.
        /// </summary>
        public bool HasPlugin(string PlugInFile, string PythonCommand, InitInstance InitClass)
        {
            // Make sure the file exits, then escape, then start process
            if (File.Exists(PlugInFile))
            {
                string WorkingDirectory = PlugInFile;
                PlugInFile = "\"" + PlugInFile + "\"";

                // Run Python CMD only
                Process PythonProcess = new Process();
                PythonProcess.StartInfo.UseShellExecute = false;
                PythonProcess.StartInfo.RedirectStandardOutput = true;
                PythonProcess.StartInfo.CreateNoWindow = true;
                PythonProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                PythonProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                PythonProcess.StartInfo.Arguments = PlugInFile + " " + PythonCommand;
                PythonProcess.Start();

                if (PythonCommand == @"gui")
                {
                    // IF THERE IS AN OUTPUT THEN THERE IS A GUI
                    string Output = PythonProcess.StandardOutput.ReadToEnd();
                    PythonProcess.WaitForExit(30000);
                    PythonProcess.Close();

                    if (Output != "") { return true; }
                    else { return false; }
                }
                else
                {
                    PythonProcess.StandardOutput.ReadToEnd();
                    PythonProcess.Close();
                    return false;
                }
            }
            else { return false; }
        }

        /// <summary>
        /// Works like HasPlugin but returns the script's output text. "0" stands for no output, a
        /// missing file, or a command other than gui or load, so callers compare against "0".
        /// Options are turned into arguments as in RunPlugin.
        /// </summary>
        public string LoadPlugin(string PlugInFile, string PythonCommand, InitInstance InitClass, string Options = "")
        {
            if (File.Exists(PlugInFile))
            {
                string OptionArgs = "";

                // Add Attributes
                if (Options != "")
                {
                    // Add Attributes
                    foreach (string Option in Options.Split(new char[] { ';' }))
                    {
                        if (Option != "")
                        {
                            OptionArgs = OptionArgs + " \"" + Option.Replace("\"", "\\\"") + "\"";
                        }
                    }
                }

                string WorkingDirectory = PlugInFile;
                PlugInFile = "\"" + PlugInFile + "\"";

                // Run Python CMD only
                Process PythonProcess = new Process();

                PythonProcess.StartInfo.UseShellExecute = false;
                PythonProcess.StartInfo.RedirectStandardOutput = true;
                PythonProcess.StartInfo.CreateNoWindow = true;
                PythonProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                PythonProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                PythonProcess.StartInfo.Arguments = PlugInFile + " " + PythonCommand + OptionArgs;
                PythonProcess.Start();
                // The 500 ms pause blocks the calling thread, so each call costs at least half a
                // second. CalculatePlayList pays this once per plugin item that has plugin
                // commands.
                System.Threading.Thread.Sleep(500);

                if (PythonCommand == @"gui")
                {
                    // IF THERE IS AN OUTPUT THEN THERE IS A GUI
                    string Output = PythonProcess.StandardOutput.ReadToEnd();
                    PythonProcess.WaitForExit(30000);
                    PythonProcess.Close();

                    if (Output != "") { return Output; }
                    else { return "0"; }
                }
                else if (PythonCommand == @"load")
                {
                    string Output = PythonProcess.StandardOutput.ReadToEnd();
                    // Output has already ended here; for load, the wait for exit is capped at 3
                    // seconds instead of 30.
                    PythonProcess.WaitForExit(3 * 1000);
                    PythonProcess.Close();

                    if (Output != "") { return Output; }
                    else { return "0"; }
                }
                else
                {
                    PythonProcess.StandardOutput.ReadToEnd();
                    PythonProcess.Close();
                    return "0";
                }
            }
            else { return "0"; }
        }
    }
}
