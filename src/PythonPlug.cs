using System.IO;
using System.Diagnostics;

namespace DorleZo.classes
{
    public class pythonplug
    {
        public void SimplyRunPlugin(string PlugInFile, InitInstance InitClass)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                // Make sure the file exits, then escape, then start process
                if (File.Exists(PlugInFile))
                {
                    string WorkingDirectory = PlugInFile;
                    PlugInFile = "\"" + PlugInFile + "\"";

                    // Run Python CMD only
                    Process PythonBHVPlugInProcess = new Process();
                    PythonBHVPlugInProcess.StartInfo.UseShellExecute = false;
                    PythonBHVPlugInProcess.StartInfo.RedirectStandardOutput = true;
                    PythonBHVPlugInProcess.StartInfo.CreateNoWindow = true;
                    PythonBHVPlugInProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                    PythonBHVPlugInProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                    PythonBHVPlugInProcess.StartInfo.Arguments = PlugInFile;
                    PythonBHVPlugInProcess.Start();
                    PythonBHVPlugInProcess.StandardOutput.ReadToEnd();
                    PythonBHVPlugInProcess.Close();
                }
            });
        }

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
                    Process PythonBHVPlugInProcess = new Process();
                    PythonBHVPlugInProcess.StartInfo.UseShellExecute = false;
                    PythonBHVPlugInProcess.StartInfo.RedirectStandardOutput = true;
                    PythonBHVPlugInProcess.StartInfo.RedirectStandardError = true;
                    PythonBHVPlugInProcess.StartInfo.CreateNoWindow = true;
                    PythonBHVPlugInProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                    PythonBHVPlugInProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                    PythonBHVPlugInProcess.StartInfo.Arguments = @" -m py_compile " + PlugInFile;
                    PythonBHVPlugInProcess.Start();

                    // GET THE ERROR if there is a error
                    cmdOutput = PythonBHVPlugInProcess.StandardError.ReadToEnd();
                    cmdOutput = cmdOutput + PythonBHVPlugInProcess.StandardOutput.ReadToEnd();

                    PythonBHVPlugInProcess.WaitForExit(30000);

                    PythonBHVPlugInProcess.Close();
                }
                catch (System.Exception ex)
                {
                    cmdOutput = ex.Message;
                }
            }

            return cmdOutput;
        }

        public void RunPlugin(string PlugInFile, string PythonCommand, InitInstance InitClass, string atts)
        {
            // Make sure the file exits, then escape, then start process
            if (File.Exists(PlugInFile))
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    string atta = "";

                    // Add Attributes
                    if (atts != "")
                    {
                        // Add Attributes
                        foreach (string attt in atts.Split(new char[] { ';' }))
                        {
                            if (attt != "")
                            {
                                atta = atta + " \"" + attt.Replace("\"", "\\\"") + "\"";
                            }
                        }
                    }

                    string WorkingDirectory = PlugInFile;
                    PlugInFile = "\"" + PlugInFile + "\"";

                    // Run Python CMD only
                    Process PythonBHVPlugInProcess = new Process();
                    PythonBHVPlugInProcess.StartInfo.UseShellExecute = false;
                    PythonBHVPlugInProcess.StartInfo.RedirectStandardOutput = true;
                    PythonBHVPlugInProcess.StartInfo.CreateNoWindow = true;
                    PythonBHVPlugInProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                    PythonBHVPlugInProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                    PythonBHVPlugInProcess.StartInfo.Arguments = PlugInFile + " " + PythonCommand + atta;
                    PythonBHVPlugInProcess.Start();
                    PythonBHVPlugInProcess.StandardOutput.ReadToEnd();
                    PythonBHVPlugInProcess.Close();
                });
            }
        }

        public bool HasPlugin(string PlugInFile, string PythonCommand, InitInstance InitClass)
        {
            // Make sure the file exits, then escape, then start process
            if (File.Exists(PlugInFile))
            {
                string WorkingDirectory = PlugInFile;
                PlugInFile = "\"" + PlugInFile + "\"";

                // Run Python CMD only
                Process PythonBHVPlugInProcess = new Process();
                PythonBHVPlugInProcess.StartInfo.UseShellExecute = false;
                PythonBHVPlugInProcess.StartInfo.RedirectStandardOutput = true;
                PythonBHVPlugInProcess.StartInfo.CreateNoWindow = true;
                PythonBHVPlugInProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                PythonBHVPlugInProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                PythonBHVPlugInProcess.StartInfo.Arguments = PlugInFile + " " + PythonCommand;
                PythonBHVPlugInProcess.Start();

                if (PythonCommand == @"gui")
                {
                    // IF THERE IS AN OUTPUT THEN THERE IS A GUI
                    string test = PythonBHVPlugInProcess.StandardOutput.ReadToEnd();
                    PythonBHVPlugInProcess.WaitForExit(30000);
                    PythonBHVPlugInProcess.Close();

                    if (test != "") { return true; }
                    else { return false; }
                }
                else
                {
                    PythonBHVPlugInProcess.StandardOutput.ReadToEnd();
                    PythonBHVPlugInProcess.Close();
                    return false;
                }
            }
            else { return false; }
        }

        public string LoadPlugin(string PlugInFile, string PythonCommand, InitInstance InitClass, string atts = "")
        {
            if (File.Exists(PlugInFile))
            {
                string atta = "";

                // Add Attributes
                if (atts != "")
                {
                    // Add Attributes
                    foreach (string attt in atts.Split(new char[] { ';' }))
                    {
                        if (attt != "")
                        {
                            atta = atta + " \"" + attt.Replace("\"", "\\\"") + "\"";
                        }
                    }
                }

                string WorkingDirectory = PlugInFile;
                PlugInFile = "\"" + PlugInFile + "\"";

                // Run Python CMD only
                Process PythonBHVPlugInProcess = new Process();

                PythonBHVPlugInProcess.StartInfo.UseShellExecute = false;
                PythonBHVPlugInProcess.StartInfo.RedirectStandardOutput = true;
                PythonBHVPlugInProcess.StartInfo.CreateNoWindow = true;
                PythonBHVPlugInProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(WorkingDirectory) + @"\";
                PythonBHVPlugInProcess.StartInfo.FileName = InitClass.AppPaths["StartUpPath"] + @"python\python.exe";
                PythonBHVPlugInProcess.StartInfo.Arguments = PlugInFile + " " + PythonCommand + atta;
                PythonBHVPlugInProcess.Start();
                System.Threading.Thread.Sleep(500);

                if (PythonCommand == @"gui")
                {
                    // IF THERE IS AN OUTPUT THEN THERE IS A GUI
                    string test = PythonBHVPlugInProcess.StandardOutput.ReadToEnd();
                    PythonBHVPlugInProcess.WaitForExit(30000);
                    PythonBHVPlugInProcess.Close();

                    if (test != "") { return test; }
                    else { return "0"; }
                }
                else if (PythonCommand == @"load")
                {
                    string test = PythonBHVPlugInProcess.StandardOutput.ReadToEnd();
                    PythonBHVPlugInProcess.WaitForExit(3 * 1000);
                    PythonBHVPlugInProcess.Close();

                    if (test != "") { return test; }
                    else { return "0"; }
                }
                else
                {
                    PythonBHVPlugInProcess.StandardOutput.ReadToEnd();
                    PythonBHVPlugInProcess.Close();
                    return "0";
                }
            }
            else { return "0"; }
        }
    }
}
