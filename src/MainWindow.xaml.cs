/*
 * Main window code-behind that routes keyboard shortcuts, menu items and window lifecycle events
 * to the MainPlaylist control, whose rows are the playlist_item children of PrimaryPlaylist. On
 * load it fills the AppPaths table with folders next to the executable and creates any that are
 * missing. It then picks a live mode or an offline list-editing mode depending on whether
 * PlayListFile was set before the window loaded. Copy, cut and paste are separate key presses that
 * share the CopyDG list and the iscut flag, so Ctrl+C or Ctrl+X has to come before Ctrl+V. Plugin
 * import unpacks a zip into the temp folder, reads and checks each top-level .py file, and copies
 * the package into the plugin folder.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Data;
using System.Windows.Shell;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.IO.Compression;
using System.Windows.Controls;
using System.ComponentModel;
using System.Text;

namespace DorleZo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Path of a playlist file. If it is still empty when Window_Loaded runs, the window starts
        /// in live mode; otherwise it starts in offline list-editing mode. Either way the value is
        /// passed on to MainPlaylist.PlayListFile during load.
        /// </summary>
        public string PlayListFile = "";
        /// <summary>
        /// Executable folder ending in a backslash. Window_Loaded fills it only if it is still
        /// empty, and only in that case registers the file association. The config file paths
        /// opened from the menu are built on it.
        /// </summary>
        public string StartUpPath = "";
        /// <summary>
        /// Named folders added once in Window_Loaded. Dictionary.Add throws on a duplicate key, so
        /// that fill must run only once. The menu handlers index it directly and rely on those keys
        /// being present.
        /// </summary>
        public Dictionary<string, string> AppPaths = new Dictionary<string, string>();
        /// <summary>
        /// Rows captured by the last Ctrl+C or Ctrl+X, in list order. They are kept after a paste,
        /// so the same rows can be pasted again.
        /// </summary>
        private ArrayList CopyDG = new System.Collections.ArrayList();
        private DorleZo.classes.SaveLoad SaveLoadClass = new DorleZo.classes.SaveLoad();


        /// <summary>
        /// Chooses between move (true) and duplicate (false) for the next Ctrl+V. Ctrl+X sets it;
        /// Ctrl+C and every paste clear it. So a second Ctrl+V after a cut inserts copies of the
        /// moved rows.
        /// </summary>
        private bool iscut = false;
        /// <summary>
        /// Arrow-key cursor into PrimaryPlaylist.Children. Window_PreviewKeyDown moves it one row
        /// per Up or Down press and clamps it against the row count.
        /// </summary>
        public int selectedkeyindex = 0;


        public MainWindow()
        {
            InitializeComponent();

            // UI-thread exceptions go to OnDispatcherUnhandledException, which marks them handled
            // so the dispatcher keeps running instead of ending the process.
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        /// <summary>
        /// Appends only the exception message, without a stack trace, as one UTF-8 line to
        /// error.log beside the executable. Setting Handled to true then suppresses the default
        /// crash behaviour.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            String FilePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\error.log";
            File.AppendAllText(FilePath, e.Exception.Message + Environment.NewLine, Encoding.UTF8);
            System.Threading.Thread.Sleep(10);
            e.Handled = true;
        }

        /// <summary>
        /// Registers the .plyt extension only when the OS version string contains WINDOWS.
        /// StartUpPath must already be set, because both the executable path and the icon path are
        /// built from it; Window_Loaded sets it just before calling this.
        /// </summary>
        private void RegisterFileAssoc()
        {
            String os = System.Environment.OSVersion.ToString().ToUpper();

            if(os.Contains("WINDOWS"))
            {
                RegisterForFileExtension(".plyt",StartUpPath + "DorleZo.exe", StartUpPath);
            }
        }


  
        /// <summary>
        /// Shows value/max as the taskbar progress fraction, rounded to two places; e.g. value 30
        /// and max 120 give 0.25. A ratio of zero or less leaves the previous value in place.
        /// Division of doubles does not throw, so the catch handles failures of TaskbarItemInfo
        /// itself, such as none being attached, by falling back to TaskBarPro(0).
        /// </summary>
        public void SetTaskBarLevels(double value, double max)
        {
            try
            {
                double Cal = value / max;
                if (Cal > 0.0)
                {
                    TaskbarItemInfo.ProgressValue = Math.Round(Cal, 2);
                }
            }
            catch
            {
                TaskBarPro(0);
            }
        }
        /// <summary>
        /// Maps state to a taskbar style: 0 shows a full bar in the error state, 1 the normal state
        /// and 2 indeterminate; any other number changes nothing. Offline mode leaves the taskbar
        /// untouched, and every exception is swallowed.
        /// </summary>
        public void TaskBarPro(int state = 0)
        {
            try
            {
                if (MainPlaylist.isOffline == false)
                {
                    if(state == 0) {
                        TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                        TaskbarItemInfo.ProgressValue = 1.0;
                    }

                    if(state == 1) {
                        TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    }
                    if(state == 2)
                    {
                        TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Shell32 import, called once after the registry keys are written so the shell is told
        /// about the change.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Writes directly under HKCU\Software\Classes\&lt;extension&gt;, without a separate ProgID
        /// key. The open command runs applicationPath with the clicked file as the quoted %1
        /// argument, and DefaultIcon points at index 0 of the icon file in the icon folder.
        /// CreateSubKey also opens keys that already exist, so repeated runs overwrite the same
        /// values. StartUpPaths must end in a backslash, because "icon" is appended to it without
        /// one.
        /// </summary>
        private static void RegisterForFileExtension(string extension, string applicationPath, String StartUpPaths)
        {
            var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension);
            key.CreateSubKey(@"shell\open\command").SetValue("", "\"" + applicationPath + "\" \"%1\"");
            key.CreateSubKey(@"DefaultIcon").SetValue("", "\"" + StartUpPaths + "icon\\dorlezo_template_icon.ico\",0");
            key.Close();
            SHChangeNotify(0x8000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
        }






        /// <summary>
        /// Playlist shortcuts, ignored while MainPlaylist is disabled. Each test is a separate if,
        /// so a press runs only the branch whose key matches. The Ctrl tests compare only the
        /// Control bit, so Ctrl+Shift+C copies too.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (MainPlaylist.IsEnabled == true)
            {
                // Copy records the selected rows in their current list order and marks the next
                // paste as a duplicate.
                if (e.Key == System.Windows.Input.Key.C && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    iscut = false;
                    CopyDG.Clear();
                    for (int i = 0; i < MainPlaylist.PrimaryPlaylist.Children.Count; i++)
                    {
                        playlist_item SelectedRow = (playlist_item)MainPlaylist.PrimaryPlaylist.Children[i];
                        if (SelectedRow.IsSelected)
                        {
                            CopyDG.Add(SelectedRow);
                        }
                    }
                }
                // The media play/pause and next keys call the same methods as the take and jump
                // menu items.
                if (e.Key == System.Windows.Input.Key.MediaPlayPause)
                {
                    MainPlaylist.TakeIt(null);
                }

                if (e.Key == System.Windows.Input.Key.MediaNextTrack)
                {
                    MainPlaylist.JumpNext();
                }

                if (e.Key == Key.MediaPreviousTrack)
                {

                }

                // Ctrl+Q calls StopPlayer(true), the same call as the stop menu item.
                if (e.Key == System.Windows.Input.Key.Q && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    MainPlaylist.StopPlayer(true);

                }
                // Cut captures rows the same way as copy, but the rows stay where they are until a
                // paste moves them.
                if (e.Key == System.Windows.Input.Key.X && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    iscut = true;
                    CopyDG.Clear();
                    for (int i = 0; i < MainPlaylist.PrimaryPlaylist.Children.Count; i++)
                    {
                        playlist_item SelectedRow = (playlist_item)MainPlaylist.PrimaryPlaylist.Children[i];
                        if (SelectedRow.IsSelected)
                        {
                            CopyDG.Add(SelectedRow);
                        }
                    }
                }
                // The paste target is the single row returned by GetSingleSelected. When that is
                // null nothing is inserted, but BeginCalculate still runs and iscut is still
                // cleared.
                if (e.Key == System.Windows.Input.Key.V && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    playlist_item final = MainPlaylist.GetSingleSelected();
                    if (final != null && iscut == true)
                    {
                        // Rows are inserted at the target's index, which pushes the target down.
                        // CopyDG is reversed so that inserting each row at the same index keeps
                        // the original order: A,B,C inserted at 5 as C, then B, then A ends as
                        // A,B,C at 5 to 7.
                        int Indexer = MainPlaylist.GetIndexByItem(final);
                        CopyDG.Reverse();
                        playlist_item lasti = final;
                        foreach (playlist_item item in CopyDG)
                        {

                            // Removing a row that sits above the target moves the target up by
                            // one, so Indexer is decremented first. Example: target at 5 and a cut
                            // row at 2; after removal the target is at 4, and inserting at 4
                            // places the row directly above it.
                            if (MainPlaylist.GetIndexByItem(item) > -1 && MainPlaylist.GetIndexByItem(item) < Indexer)
                            {
                                Indexer--;
                            }
                            MainPlaylist.PrimaryPlaylist.Children.Remove(item);
                            MainPlaylist.PrimaryPlaylist.Children.Insert(Indexer, item);
                            // A moved row with SourceFile Fix.plyevent whose StartTime is at or
                            // before now takes over the paste target's StartTime. Rows with a
                            // future StartTime keep theirs.
                            if(item.SourceFile == "Fix.plyevent")
                            {
                                if(item.StartTime <= DateTime.Now)
                                {
                                    item.StartTime = final.StartTime;
                                }
                            }
                            lasti = item;
                            // Each moved row ends up selected. This branch does not clear the
                            // target's selection; the copy branch does.
                            lasti.Select();
                        }
                        // Puts CopyDG back in list order, so a later paste reverses it from the
                        // same starting point.
                        CopyDG.Reverse();
                    }
                    if (final != null && iscut == false)
                    {
                        int Indexer = MainPlaylist.GetIndexByItem(final);
                        // The target is unselected first, so only the new copies remain selected.
                        final.UnSelect();
                        CopyDG.Reverse();
                        playlist_item lasti = final;
                        foreach (playlist_item EachMe in CopyDG)
                        {
                            // Each copy gets a new 32-hex-digit id (Guid format N), passed as the
                            // first argument to LoadByString.
                            string dd = Guid.NewGuid().ToString("N");
                            String logostring = "";
                            // Splits the row's bullets by CurrentBulletMode into comma-terminated
                            // id lists; e.g. logos 3 and 7 give "3,7,". Bullets in any other mode
                            // are left out of both lists.
                            foreach (bullet_logocg items in EachMe.cglogopanel.Children)
                            {
                                if (items.CurrentBulletMode == "logo")
                                {
                                    logostring += items.LogoID.ToString() + ",";
                                }
                            }

                            String cgstring = "";
                            foreach (bullet_logocg items in EachMe.cglogopanel.Children)
                            {
                                if (items.CurrentBulletMode == "cg")
                                {
                                    cgstring += items.LogoID.ToString() + ",";
                                }
                            }

                            // A new row is built from the source row's values as strings instead
                            // of inserting EachMe again, because a WPF element cannot sit in two
                            // parent panels at once.
                            playlist_item DLoad = MainPlaylist.InitInst.LoadByString(dd, EachMe.TC_IN.ToString(), EachMe.TC_OUT.ToString(), EachMe.StartTime.ToString(), EachMe.EndTime.ToString(), "", EachMe.isModule.ToString(), EachMe.TOTAL_ORIGINAL_DURATION.ToString(), EachMe.filename.Text, EachMe.SourceFile, MainPlaylist, logostring, cgstring, EachMe.PlugInsCommands, EachMe.Cats);

                            if (DLoad.SourceFile == "Fix.plyevent")
                            {
                                if (DLoad.StartTime <= DateTime.Now)
                                {
                                    DLoad.StartTime = final.StartTime;
                                }
                            }

                            DLoad.Select();
                            lasti = DLoad;
                            // Inserting each reversed copy at the same Indexer puts the copies
                            // directly above the target, in their original order.
                            MainPlaylist.PrimaryPlaylist.Children.Insert(Indexer, DLoad);
                        }
                        CopyDG.Reverse();
                    }
                    // Runs after either branch, or after neither when no target is selected. iscut
                    // is cleared afterwards.
                    MainPlaylist.BeginCalculate();
                    iscut = false;
                }
                if (e.Key == System.Windows.Input.Key.S && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    MainPlaylist.SavePlaylist();
                }
                // Escape calls BeginCalculate and then clears the selection in PrimaryPlaylist.
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    MainPlaylist.BeginCalculate();
                    MainPlaylist.ClearSelected(MainPlaylist.PrimaryPlaylist);
                }
                if (e.Key == System.Windows.Input.Key.F5)
                {
                    MainPlaylist.CleanUpItems();
                }
                // Rows are collected first and removed afterwards, because removing from Children
                // while enumerating it would invalidate the enumerator. A selected row is removed
                // when isAvailable is true, or when it is false and CurrentState is ASRUN. Other
                // unavailable rows stay.
                if (e.Key == System.Windows.Input.Key.Delete)
                {
                    System.Collections.ArrayList DeleteItems = new System.Collections.ArrayList();
                    foreach (playlist_item Des in MainPlaylist.PrimaryPlaylist.Children)
                    {

                        if (Des.IsSelected)
                        {
                            if (Des.isAvailable == true)
                            {
                                DeleteItems.Add(Des);
                            }
                            if (Des.isAvailable == false && Des.CurrentState == "ASRUN")
                            {
                                DeleteItems.Add(Des);
                            }
                        }
                    }
                    foreach (playlist_item Del in DeleteItems)
                    {
                        MainPlaylist.PrimaryPlaylist.Children.Remove(Del);
                    }
                    MainPlaylist.BeginCalculate();
                }

            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing is always cancelled here. With unsaved changes, SendMess shows a prompt whose
        /// last argument is closewithoutsave; otherwise CloseWindow calls ShutDownInfo.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            if (MainPlaylist.IsNotSaved == true)
            {
                MainPlaylist.SendMess("Exit without saving?", "The playlist is not saved! Do you really want to exit without saving?", "Save & Exit", "closewithoutsave");
                e.Cancel = true;
            }
            else
            {
                this.CloseWindow();
                e.Cancel = true;
            }
        }

        private void CloseWindow()
        {
            MainPlaylist.ShutDownInfo();
        }



        /// <summary>
        /// Runs in the preview phase, before Window_KeyDown. It moves selectedkeyindex one row per
        /// arrow press and selects the row there. Without Shift the current selection is cleared
        /// first; with either Shift key held it is kept, which extends the selection.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (MainPlaylist.IsEnabled == true)
            {
                if (e.Key == Key.Down)
                {
                    if (Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift))
                    {
                    }
                    else
                    {
                        MainPlaylist.ClearSelected(MainPlaylist.PrimaryPlaylist);
                    }
                    // Stops at the last row: with 4 rows and the index at 3, 3+1 <= 3 fails and
                    // nothing changes.
                    if (selectedkeyindex + 1 <= MainPlaylist.PrimaryPlaylist.Children.Count - 1)
                    {
                        playlist_item pli = (playlist_item)MainPlaylist.PrimaryPlaylist.Children[selectedkeyindex + 1];
                        pli.Select();
                        selectedkeyindex += 1;
                    }
                }
                if (e.Key == Key.Up)
                {
                    if (Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift))
                    {
                    }
                    else
                    {
                        MainPlaylist.ClearSelected(MainPlaylist.PrimaryPlaylist);
                    }
                    // The index can exceed the row count, for example after rows are deleted, so
                    // it is clamped to the count. With index 9 and 5 rows it becomes 5, and this
                    // Up press then selects row 4.
                    if (selectedkeyindex > MainPlaylist.PrimaryPlaylist.Children.Count)
                    {
                        selectedkeyindex = MainPlaylist.PrimaryPlaylist.Children.Count;
                    }
                    if (selectedkeyindex - 1 >= 0)
                    {
                        playlist_item pli = (playlist_item)MainPlaylist.PrimaryPlaylist.Children[selectedkeyindex - 1];
                        pli.Select();
                        selectedkeyindex -= 1;
                    }
                }
            }
        }

        private void takeselect_Click(object sender, RoutedEventArgs e)
        {
            MainPlaylist.TakeIt(null);
        }

        private void jumpselectnext_Click(object sender, RoutedEventArgs e)
        {
            MainPlaylist.JumpNext();
        }

        private void stopplayout_Click(object sender, RoutedEventArgs e)
        {
            MainPlaylist.StopPlayer(true);
        }

        /// <summary>
        /// A new template is not written here. The chosen path is passed to a new process through
        /// LoadTemplate.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = "Create New DorleZo Template";
            saveFileDialog.Filter = "DorleZo Template File (*.plyt)|*.plyt";
            if (saveFileDialog.ShowDialog() == true)
            {
                LoadTemplate(saveFileDialog.FileName);
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "DorleZo Template File (*.plyt)|*.plyt";
            openFileDialog.Title = "Open DorleZo Template";
            // The dialog result is not checked. A cancelled dialog leaves FileName empty, so no
            // process is started.
            openFileDialog.ShowDialog();
            string selectedpath = openFileDialog.FileName;
            if (selectedpath != "")
            {
                LoadTemplate(selectedpath);
            }
        }

        /// <summary>
        /// Starts another instance of the executable from the application base directory, with the
        /// file name quoted as its only argument. Each template therefore opens in its own process,
        /// and the current window is left as it is.
        /// </summary>
        private void LoadTemplate(String filename = "")
        {
            ProcessStartInfo sInfo = new ProcessStartInfo();
            sInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"\DorleZo.exe";
            sInfo.Arguments = "\"" + filename + "\"";
            Process.Start(sInfo);

        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            MainPlaylist.SavePlaylist();
        }

        /// <summary>
        /// Sets MainPlaylist.PlayListFile to the chosen path before calling SavePlaylist.
        /// Window_Loaded hides this item in live mode.
        /// </summary>
        private void saveass_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = "Save DorleZo Template As...";
            saveFileDialog.Filter = "DorleZo Template File (*.plyt)|*.plyt";
            if (saveFileDialog.ShowDialog() == true)
            {
                MainPlaylist.PlayListFile = saveFileDialog.FileName;
                MainPlaylist.SavePlaylist();
            }
        }

        private void MenuItem_Click_8(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void reloadautomation_Click(object sender, RoutedEventArgs e)
        {
            ReloadAutomation();
        }

        /// <summary>
        /// Calls DoLastSeen, LoadMainFile and LoadAutomations(true), in that order. Plugin import
        /// also calls it after copying files.
        /// </summary>
        public void ReloadAutomation()
        {
            MainPlaylist.DoLastSeen();
            MainPlaylist.InitInst.LoadMainFile();
            MainPlaylist.InitInst.LoadAutomations(true);
        }

        /// <summary>
        /// Opens a config file picked by the menu item's Tag in the editor bundled under
        /// StartUpPath's notepad++ folder. An unrecognised Tag leaves FilePath empty, so the editor
        /// gets an empty quoted argument. The editor is started on a pool thread so the UI thread
        /// does not wait on Process.Start.
        /// </summary>
        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = (MenuItem)sender;

            string FilePath = "";


            if (mnu.Tag.ToString() == "casparcg")
            {
                // This config lives in the videoserver folder rather than under StartUpPath, and a
                // notice that the server must be restarted is shown first.
                MessageBox.Show("As soon as you make changes to this file, you must restart the CasparCG Server.", "DorleZo", MessageBoxButton.OK, MessageBoxImage.Information);
                FilePath = AppPaths["VideoServerPath"] + @"casparcg.config";
            }
            if (mnu.Tag.ToString() == "dorlezo")
            {
                FilePath = AppPaths["StartUpPath"] + @"dorlezo.config";
            }
            if (mnu.Tag.ToString() == "dorlezocat")
            {
                FilePath = AppPaths["StartUpPath"] + @"cats.xml";
            }
            if (mnu.Tag.ToString() == "dorlezocg")
            {
                FilePath = AppPaths["StartUpPath"] + @"cg\cg.xml";
            }
            if (mnu.Tag.ToString() == "dorlezologo")
            {
                FilePath = AppPaths["StartUpPath"] + @"cg\logo.xml";
            }
            Task.Run(() =>
            {
                ProcessStartInfo pStart = new ProcessStartInfo();
                pStart.FileName = AppPaths["StartUpPath"] + @"notepad++\notepad++.exe";
                pStart.Arguments = "\"" + FilePath + "\" -nosession";
                Process.Start(pStart);

            });

            
        }

        private void MenuItem_Click_7(object sender, RoutedEventArgs e)
        {
            // Each of these folder items passes its AppPaths entry to Process.Start. The keys
            // exist only after Window_Loaded has filled the dictionary.
            Process.Start(AppPaths["LogPath"]);
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            Process.Start(AppPaths["PluginPath"]);
        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            Process.Start(AppPaths["CGLogoPath"]);
        }

        private void ReIngest_Click(object sender, RoutedEventArgs e)
        {
            MainPlaylist.ReIngest();
        }





        private void stoplogo_Click(object sender, RoutedEventArgs e)
        {
            MainPlaylist.DisableAllLogos();

        }

        private void stopcg_Click(object sender, RoutedEventArgs e)
        {
            MainPlaylist.DisableAllCG();
        }

        private void reloadlogo_Click(object sender, RoutedEventArgs e)
        {
            MainPlaylist.LoadLogoAgain();
        }

        private void reloadcg_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the help page with Process.Start on a pool thread, so the UI thread is not held
        /// up.
        /// </summary>
        private void MenuItem_MouseDown(object sender, RoutedEventArgs e)
        {
            string url = "https://www.dorlezo.example/readme/";
            Task.Run(() =>
            {
                Process.Start(url);
            });
        }

        private void MenuItem_Click_6(object sender, RoutedEventArgs e)
        {
            // The About window opens non-modal, centred on screen and not resizable.
            AboutWin win = new AboutWin();
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ResizeMode = System.Windows.ResizeMode.NoResize;
            win.Show();
        }

        /// <summary>
        /// Sets up folders and mode before starting the playlist. StartPlayList is called last,
        /// after PlayListFile, ParentWindow and the drag-and-drop handlers have been set on
        /// MainPlaylist.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a window whose StartUpPath was not set beforehand derives it from the
            // executable and registers the file association.
            if (this.StartUpPath == "")
            {
                this.StartUpPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\";
                RegisterFileAssoc();
            }

            // StartUpPath comes from the field; all other entries come from the executable's
            // directory. The two bases differ only when StartUpPath was set before loading.
            AppPaths.Add("StartUpPath", StartUpPath);
            AppPaths.Add("VideoServerPath", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\videoserver\");
            AppPaths.Add("LogPath", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\logs\");
            AppPaths.Add("PluginPath", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\plugins\");
            AppPaths.Add("CGLogoPath", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\cg\");
            AppPaths.Add("ffmpeg", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\ffmpeg\bin\");
            AppPaths.Add("temp", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\temp\");
            // Creates each folder that is missing, StartUpPath included.
            foreach (var item in AppPaths)
            {
                if (!Directory.Exists(item.Value))
                {
                    Directory.CreateDirectory(item.Value);
                }
            }

            if (this.PlayListFile == "")
            {
                saveass.Visibility = Visibility.Collapsed;
                MainPlaylist.isOffline = false;
                string String_Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                this.Title = System.Windows.Application.ResourceAssembly.GetName().Name + " V" + String_Version.Split('.')[0] + "." + String_Version.Split('.')[1];
            }
            else
            {
                // Offline mode hides the playout tabs, the clock and date labels, the progress bar
                // and other control-panel parts. The panel shrinks to 40 units and the list gets a
                // top margin of the same 40. The title shows the full four-part version.
                playlistreiter.Visibility = Visibility.Collapsed;
                logo_reiter.Visibility = Visibility.Collapsed;
                MainPlaylist.datelabel.Visibility = Visibility.Collapsed;
                MainPlaylist.timelabel.Visibility = Visibility.Collapsed;
                MainPlaylist.datelabel_next.Visibility = Visibility.Collapsed;
                MainPlaylist.timelabel_next.Visibility = Visibility.Collapsed;
                MainPlaylist.currclip.Visibility = Visibility.Collapsed;
                MainPlaylist.probar.Visibility = Visibility.Collapsed;
                MainPlaylist.downtimelabel.Visibility = Visibility.Collapsed;
                MainPlaylist.uptimelabel.Visibility = Visibility.Collapsed;
                MainPlaylist.labeladd.Visibility = Visibility.Collapsed;
                MainPlaylist.controlpanel.Height = 40;
                cg_reiter.Visibility = Visibility.Collapsed;
                MainPlaylist.PlayListViewer.Margin = new Thickness(0, 40, 0, 0);
                MainPlaylist.isOffline = true;
                string String_Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                this.Title = System.Windows.Application.ResourceAssembly.GetName().Name + "  ListManager V" + String_Version+ "";
            }

            MainPlaylist.PlayListFile = this.PlayListFile;
            MainPlaylist.ParentWindow = this;
            // The drag-and-drop handlers are attached on every load, so loading twice would attach
            // them twice.
            MainPlaylist.DragEnter += new System.Windows.DragEventHandler(MainPlaylist.PlayListHost_DragEnter);
            MainPlaylist.Drop += new System.Windows.DragEventHandler(MainPlaylist.PlayListHost_Drop);
            MainPlaylist.StartPlayList();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }





        /// <summary>
        /// Toggles the check mark in code and stores "1" or "0" as a string in
        /// InitInst.ChapterSupport.
        /// </summary>
        private void chaptersup_Click(object sender, RoutedEventArgs e)
        {
            if (chaptersup.IsChecked == true)
            {
                chaptersup.IsChecked = false;
                MainPlaylist.InitInst.ChapterSupport = "0";
            }
            else
            {
                chaptersup.IsChecked = true;
                MainPlaylist.InitInst.ChapterSupport = "1";
            }
        }

        private void MenuItem_Click_9(object sender, RoutedEventArgs e)
        {
            MainPlaylist.RefreshCats();
        }

        /// <summary>
        /// Imports a zipped plugin into a unique temp folder. For each .py file at the archive's
        /// top level, it reads the headers, compares the required version, validates the content,
        /// and copies the whole extracted tree into the plugin folder. If a file with the same name
        /// already exists, it asks first. Afterwards the temp folder is deleted and
        /// ReloadAutomation runs, whether or not anything was copied.
        /// </summary>
        private void importplugin_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Import Plugins";
            openFileDialog.Filter = "DorleZo Plusgin File (*.zip)|*.zip";
            if (openFileDialog.ShowDialog() == true)
            {

                String PlugInFile = openFileDialog.FileName;
                // A fresh Guid-named folder keeps separate imports from mixing files.
                String ExtractPath = AppPaths["temp"] + Guid.NewGuid().ToString("N") + "\\";
                Directory.CreateDirectory(ExtractPath);
                ZipFile.ExtractToDirectory(PlugInFile, ExtractPath);
                // Only top-level .py files are checked. Files in subfolders are still copied with
                // the rest of the tree.
                var files = Directory.GetFiles(ExtractPath, "*.py", SearchOption.TopDirectoryOnly);
                foreach (var item in files)
                {
                    ArrayList PlugInInfos = GetPlugInInfos(item);
                    if (PlugInInfos.Count != 0)
                    {
                        // GetPlugInInfos returns version, creator, license and required app
                        // version in that order, with an empty string for any header that is
                        // missing.
                        string version = PlugInInfos[0].ToString();
                        string creator = PlugInInfos[1].ToString();
                        string license = PlugInInfos[2].ToString();
                        string dorlezoversion = PlugInInfos[3].ToString();
                        try
                        {
                            dorlezoversion = dorlezoversion.Trim();
                        }
                        catch
                        {
                            dorlezoversion = "0";
                        }
                        // Despite the names, NeedVersion holds the running assembly's version and
                        // CurrVers holds the version the plugin requires.
                        Version NeedVersion = null;
                        Version CurrVers = null;

                        string currVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        bool NeedVersionBool = Version.TryParse(currVersion, out NeedVersion);
                        bool CurrVersBool = Version.TryParse(dorlezoversion, out CurrVers);
                        // Version.TryParse needs two to four numeric parts, such as "1.2". An
                        // empty or malformed DORLEZO header fails it, and the plugin is reported
                        // as having no valid header and skipped.
                        if (NeedVersionBool && CurrVersBool)
                        {
                            if (NeedVersion < CurrVers)
                            {
                                MessageBox.Show("This Plugin is not compatible with this DorleZo Version. ", "DorleZo Plugin", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {

                                String PlugInCheckResult = CheckPlugIn(item);
                                // An empty result from CheckPlugIn means every check passed.
                                if (PlugInCheckResult == "")
                                {
                                    String filename = Path.GetFileName(item);
                                    // The existence test looks only at this .py file's name. The
                                    // copy that follows takes every extracted file and overwrites
                                    // any same-named files in the plugin folder.
                                    if (!File.Exists(AppPaths["PluginPath"] + filename))
                                    {
                                        CopyFilesRecursively(ExtractPath, AppPaths["PluginPath"]);
                                    }
                                    else
                                    {
                                        ArrayList GetExistingInfos = GetPlugInInfos(AppPaths["PluginPath"] + filename);
                                        // The prompt shows the installed file's VERSION header
                                        // next to the new one.
                                        MessageBoxResult YesNo = System.Windows.MessageBox.Show("The plugin already exists. Do you want to replace?" + Environment.NewLine + "Current Version: " + GetExistingInfos[0].ToString() + Environment.NewLine + "New Version: " + version, "DorleZo Plugin", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                                        if (YesNo == MessageBoxResult.Yes)
                                        {
                                            CopyFilesRecursively(ExtractPath, AppPaths["PluginPath"]);
                                        }
                                    }
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("This Plugin has some errors: " + PlugInCheckResult, "DorleZo Plugin", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                }

                            }
                        }
                        else
                        {
                            MessageBox.Show("This Plugin has no valid DORLEZO version header: " + Path.GetFileName(item), "DorleZo Plugin", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                // Deletes the temp extraction folder and everything in it.
                Directory.Delete(ExtractPath, true);

                ReloadAutomation();
            }
        }

        /// <summary>
        /// Mirrors sourcePath's tree into targetPath by replacing sourcePath inside each path; e.g.
        /// temp\abc\lib\x.py becomes plugins\lib\x.py. Directories are created first so every file
        /// copy has its folder, and existing files are overwritten. Replace swaps every occurrence
        /// of sourcePath in the string, not just the leading one.
        /// </summary>
        static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
            }
        }

        /// <summary>
        /// Returns an empty string when the plugin passes. Otherwise it returns a bulleted list of
        /// problems ending with a cancel notice. A file that does not exist produces no messages
        /// and therefore passes.
        /// </summary>
        public String CheckPlugIn(String PlugInFile)
        {
            String StatusString = "";
            if (File.Exists(PlugInFile))
            {
                String Content = File.ReadAllText(PlugInFile);
                // These are plain substring tests on the file text. "InitGui()" also matches a
                // call or a comment, while "InitGui():" matches the def line, so a function that
                // is called but never defined fails only the second test.
                if (!Content.Contains("InitGui()"))
                {
                    StatusString += Environment.NewLine + "•InitGui() is missing.";
                }
                if (!Content.Contains("InitGui():"))
                {
                    StatusString += Environment.NewLine + "•def InitGui(): is missing.";
                }
                if (!Content.Contains("Cue()"))
                {
                    StatusString += Environment.NewLine + "•Cue() is missing.";
                }
                if (!Content.Contains("Cue():"))
                {
                    StatusString += Environment.NewLine + "•def Cue():  is missing.";
                }
                if (!Content.Contains("OnAir()"))
                {
                    StatusString += Environment.NewLine + "•OnAir() is missing.";
                }
                if (!Content.Contains("OnAir():"))
                {
                    StatusString += Environment.NewLine + "•def OnAir():  is missing.";
                }
                if (!Content.Contains("InitLoad()"))
                {
                    StatusString += Environment.NewLine + "•InitLoad() is missing.";
                }
                if (!Content.Contains("InitLoad():"))
                {
                    StatusString += Environment.NewLine + "•def InitLoad(): is missing.";
                }
                // The command comparisons must appear exactly as written, with double quotes and
                // single spaces around ==. A single-quoted comparison fails the check.
                if (!Content.Contains("sys.argv[1] == \"cue\""))
                {
                    StatusString += Environment.NewLine + "•[sys.argv[1] == \"cue\"] Cue-Command is unreachable..";
                }
                if (!Content.Contains("sys.argv[1] == \"onair\""))
                {
                    StatusString += Environment.NewLine + "•[sys.argv[1] == \"onair\"] OnAir-Command is unreachable..";
                }
                if (!Content.Contains("sys.argv[1] == \"load\""))
                {
                    StatusString += Environment.NewLine + "•[sys.argv[1] == \"load\"] Load-Command is unreachable..";
                }
                if (!Content.Contains("sys.argv[1] == \"gui\""))
                {
                    StatusString += Environment.NewLine + "•[sys.argv[1] == \"gui\"] Gui-Command is unreachable..";
                }
                // PythonClass.CheckPlugin receives the file and InitInst. Any non-empty result is
                // appended under a Python-Errors heading after the text checks.
                String PythonProblem = MainPlaylist.PythonClass.CheckPlugin(PlugInFile, MainPlaylist.InitInst);
                if (PythonProblem != "")
                {
                    StatusString += Environment.NewLine + Environment.NewLine + "Python-Errors:" + Environment.NewLine + PythonProblem;
                }
            }

            if (StatusString == "")
            {
                return StatusString;
            }
            else
            {
                // Example: a missing Cue definition gives a newline, the bullet lines, two
                // newlines and then "Import was canceled".
                return Environment.NewLine + StatusString + Environment.NewLine + Environment.NewLine + "Import was canceled";
            }
        }

        /// <summary>
        /// Reads header comment lines such as "# VERSION: 1.0" and always returns four strings in
        /// fixed order: version, creator, license, required app version. Each is empty when the
        /// header is absent or the file does not exist. If a header appears more than once, the
        /// last one wins.
        /// </summary>
        public ArrayList GetPlugInInfos(String PlugInFile)
        {
            System.Collections.ArrayList Infos = new System.Collections.ArrayList();
            String Version = "";
            String Creator = "";
            String License = "";
            String DorleZoV = "";

            if (File.Exists(PlugInFile))
            {
                String[] AllLines = System.IO.File.ReadAllLines(PlugInFile);
                foreach (String Line in AllLines)
                {
                    // The tag may appear anywhere in the line. Only the text between the first and
                    // second colon is kept, with leading spaces removed. A value containing a
                    // colon is cut at that colon, and trailing spaces remain: "# VERSION: 1.2 "
                    // gives "1.2 ". The import trims only the DORLEZO entry.
                    if (Line.Contains("# VERSION") && Line.Contains(":"))
                    {
                        Version = Line.Split(':')[1].TrimStart(' ');
                    }
                    if (Line.Contains("# CREATOR") && Line.Contains(":"))
                    {
                        Creator = Line.Split(':')[1].TrimStart(' ');
                    }
                    if (Line.Contains("# LICENSE") && Line.Contains(":"))
                    {
                        License = Line.Split(':')[1].TrimStart(' ');
                    }
                    if (Line.Contains("# DORLEZO") && Line.Contains(":"))
                    {
                        DorleZoV = Line.Split(':')[1].TrimStart(' ');
                    }
                }
            }
            Infos.Add(Version);
            Infos.Add(Creator);
            Infos.Add(License);
            Infos.Add(DorleZoV);
            return Infos;
        }
    }
}
