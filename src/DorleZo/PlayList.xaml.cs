/*
 * Runs a playout playlist held as playlist_item children of one StackPanel, and drives playback,
 * graphics and progress display from DispatcherTimers. StartPlayList must run once, after
 * ParentWindow is set: it copies paths, initialises InitInst, wires the timer handlers and starts
 * loading the list. Loading runs on a worker thread, then StartUpTimer waits for the video server
 * before StartPlayer starts the remaining timers. Edits to the list (drag and drop, inserted event
 * modules, takes, removals, resizing) end in BeginCalculate, which has MainClass recompute the
 * timing. A fading message panel keyed by MSGBMODE handles confirmations such as file changes,
 * server outages and closing without saving.
 */
using Microsoft.CSharp.RuntimeBinder;
using MySql.Data.MySqlClient;
using DorleZo.classes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using TextDataFormat = System.Windows.TextDataFormat;
using Window = System.Windows.Window;

namespace DorleZo {
    /// <summary>
    /// Interaction logic for playlist.xaml
    /// </summary>
    public partial class PlayList : UserControl {

        /// <summary>
        /// Host window. It must be assigned before StartPlayList, which copies its AppPaths, and it
        /// later receives the taskbar progress and the selected key index.
        /// </summary>
        public MainWindow ParentWindow;

        /// <summary>
        /// Null until StartPlayList points it at PlayListHost, so anything that walks it (ReIngest,
        /// TakeIt, the mouse handlers) needs StartPlayList to have run first. After that, both
        /// names refer to the same panel.
        /// </summary>
        public StackPanel PrimaryPlaylist;

        /// <summary>
        /// Rebuilt on each FindMissing call and filled by ProcessFile with every file path found
        /// under the chosen folder tree.
        /// </summary>
        ArrayList MissingFiles;

        /// <summary>
        /// Replaced wholesale by ParentWindow.AppPaths in StartPlayList, so the empty dictionary
        /// created here is only the value before start-up.
        /// </summary>
        public Dictionary<string, string> AppPaths = new Dictionary<string, string>();

        MainClass DorleZoHandlers = new MainClass();

        public InitInstance InitInst = new InitInstance();

        public VideoServer VideoServerClass = new VideoServer();


        IngestClips IngestClipsClass = new IngestClips();

        CalculatePlaylist CalculatePlaylistClass = new CalculatePlaylist();

        public PlayBrain PlayBrainClass = new PlayBrain();

        SaveLoad SaveLoadClass = new SaveLoad();

        public pythonplug PythonClass = new pythonplug();


        /// <summary>
        /// CheckVideoServer_Tick reads this after passing the control to CheckServer. FailRate
        /// counts consecutive offline results and goes back to 0 on success or once a prompt has
        /// been raised.
        /// </summary>
        public bool ServerIsOnline = true;
        public int FailRate = 0;

        public bool isTake = false;

        /// <summary>
        /// True until the first start-up pass finishes, either in StartUpTimer_Tick or at the end
        /// of an offline load. It is passed to calculation and PlayBrain, and is set back to true
        /// when the video server is re-initialised from the error prompt.
        /// </summary>
        public bool AppStart = true;

        /// <summary>
        /// Remaining and elapsed time of the on-air item, rewritten on every ClipTimer tick by
        /// DoClipTimer. CGTimer_Tick passes them to the graphics layer, and JumpNext uses the
        /// remaining time to shorten the current item.
        /// </summary>
        public TimeSpan PublicDownTime;
        public TimeSpan PublicUpTime;

        /// <summary>
        /// When true, StartPlayList starts no timers and LoadPlaylist runs synchronously. TakeIt,
        /// StopPlayer, JumpNext and JumpBack also do nothing while it is true.
        /// </summary>
        public bool isOffline = false;

        public string PlayListFile = "";

        /// <summary>
        /// CheckCloseafterSafe_Tick keeps polling this and shuts the application down once it reads
        /// false. buttonyes_MouseUp sets it to true in the close-without-saving mode right before
        /// shutting down.
        /// </summary>
        public bool IsNotSaved = false;

        /// <summary>
        /// IsPlaying is set by StartPlayer and cleared by StopPlayer. IsPlayingStartUp decides
        /// whether StartUpTimer_Tick resumes playback or only recalculates.
        /// </summary>
        public bool IsPlaying = false;
        public bool IsPlayingStartUp = false;

        /// <summary>
        /// Tells the message panel what it is asking. SendMess sets it, and the yes, no and custom
        /// buttons branch on videoservererror, pluginchanged, closewithoutsave and filechanges.
        /// </summary>
        public string MSGBMODE = "";

        /// <summary>
        /// Running total of files queued for ingest. AddOrInsertToPlaylist only ever adds to it,
        /// and IngestingProcess shows it as the "of N" figure.
        /// </summary>
        public int IngestMaxFiles = 0;
        /// <summary>
        /// Anchor index for Shift range selection, and the source index checked when a drag ends.
        /// It is set by a plain or Ctrl click, or by a right click on a single selection.
        /// </summary>
        int LastIndex = 0;

        /// <summary>
        /// Index of the available item under an external drag, or -1. PlayListHost_Drop inserts
        /// there, and -1 makes AddOrInsertToPlaylist append at the end.
        /// </summary>
        public int HoverIndex = -1;
        /// <summary>
        /// Set while the left button is held over selected items, and consumed by the left-button
        /// MouseUp that performs the reorder.
        /// </summary>
        bool isdrop = false;

        /// <summary>
        /// Selected items captured at the start of an internal drag, in list order. They are
        /// reversed before reinsertion.
        /// </summary>
        public ArrayList DropDG = new ArrayList();

        /// <summary>
        /// File paths waiting to be added by AddOrInsertToPlaylist. DragEnter fills it, expanding
        /// folders one level, and DoClipTimer fills it with the emergency playlist.
        /// </summary>
        public ArrayList DropFromExplorer = new ArrayList();



        /// <summary>
        /// Last-write baselines of the four configuration files read from the StartUpPath folder.
        /// DoCheckFiles compares against them and raises a prompt on any difference.
        /// </summary>
        DateTime? CGFile = null;
        DateTime? LogoFile = null;
        DateTime? DorleZoFile = null;
        DateTime? DorleZoCatsFile = null;





        /// <summary>
        /// Intervals are set in StartPlayList: MainTimer one frame period, SecondaryTimer 500 ms
        /// for the clock, ClipTimer 100 ms for progress, CheckFiles 10 s, StartUpTimer 200 ms,
        /// CGTimer and FixTimer 1 s, and CheckVideoServer 1 minute. AutoSaveTimer is configured in
        /// LoadPlaylist.
        /// </summary>
        public DispatcherTimer MainTimer = new DispatcherTimer();
        public DispatcherTimer SecondaryTimer = new DispatcherTimer();
        public DispatcherTimer ClipTimer = new DispatcherTimer();
        public DispatcherTimer CheckFiles = new DispatcherTimer();
        public DispatcherTimer AutoSaveTimer = new DispatcherTimer();
        public DispatcherTimer StartUpTimer = new DispatcherTimer();
        public DispatcherTimer CGTimer = new DispatcherTimer();
        public DispatcherTimer FixTimer = new DispatcherTimer();
        /// <summary>
        /// End of the previous FixTimer window. StartPlayer resets it to now, so Fix events whose
        /// start time passed before playback began are not fired afterwards.
        /// </summary>
        DateTime FixLastTick;
        public DispatcherTimer CheckVideoServer = new DispatcherTimer();

        /// <summary>
        /// Debounces resizing. Each SizeChanged restarts it, so BeginCalculate runs only once, one
        /// second after the last resize.
        /// </summary>
        DispatcherTimer _resizeTimer = new DispatcherTimer() {
            Interval = new TimeSpan(0, 0, 0, 1),
            IsEnabled = false
        };


        /// <summary>
        /// Builds only the XAML tree. Timers, paths and loading are set up later by StartPlayList.
        /// </summary>
        public PlayList() {
            InitializeComponent();
        }

        public void DoUnsaved() {
            DorleZoHandlers.PutNotSaved(this);
        }

        private void UpdateCurrentTime() {
            // Uses the current culture: "dddd" is the full weekday name and "d" is the short date
            // pattern.
            datelabel.Content = DateTime.Now.ToString("dddd") + ", " + DateTime.Now.ToString("d");
            timelabel.Content = DateTime.Now.ToString("HH:mm:ss");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Call this only once. Every timer handler is attached with +=, so a second call would
        /// attach each handler again and make it run twice per tick.
        /// </summary>
        public void StartPlayList() {
            AppPaths = ParentWindow.AppPaths;

            PrimaryPlaylist = PlayListHost;
            IngestClipsClass.MainPlayList = this;

            untillab.Content = "";

            // Init receives this control's isOffline flag, but the branch below tests
            // InitInst.isOffline.
            InitInst.Init(this, VideoServerClass, AppPaths, isOffline);

            NewMessageBox.Opacity = 0;
            NewMessageBox.Visibility = Visibility.Collapsed;


            _resizeTimer.Tick += _resizeTimer_Tick;
            Index_Notification.Visibility = Visibility.Collapsed;
            Notification_Error.Visibility = Visibility.Collapsed;
            Notification_Expired.Visibility = Visibility.Collapsed;
            NotificationSaveLoad.Visibility = Visibility.Collapsed;
            Random_Noticifaion.Visibility = Visibility.Collapsed;

            // One frame period in whole milliseconds. A value of 25 gives 1000/25 = 40 ms, and 30
            // gives 33.33, which rounds to 33. A value of 0 gives infinity, and Convert.ToInt32
            // then throws OverflowException.
            double GlobalFr = Convert.ToDouble(InitInst.GlobalTotalFrames);
            int MS = Convert.ToInt32(Math.Round(1000 / GlobalFr));

            if (!InitInst.isOffline) {


                string LogoFilePath = InitInst.AppPaths["StartUpPath"] + "cg\\logo.xml";
                string CGFilePath = InitInst.AppPaths["StartUpPath"] + "cg\\cg.xml";
                string DorleZoFilePath = InitInst.AppPaths["StartUpPath"] + "dorlezo.config";
                string CatsFilePath = InitInst.AppPaths["StartUpPath"] + "cats.xml";

                // A baseline is taken only when none exists yet, so a second start keeps the
                // earlier timestamps and DoCheckFiles still reports edits made in between.
                if (CGFile == null) {
                    CGFile = File.GetLastWriteTime(CGFilePath);
                }
                if (LogoFile == null) {
                    LogoFile = File.GetLastWriteTime(LogoFilePath);
                }
                if (DorleZoFile == null) {
                    DorleZoFile = File.GetLastWriteTime(DorleZoFilePath);
                }
                if (DorleZoCatsFile == null) {
                    DorleZoCatsFile = File.GetLastWriteTime(CatsFilePath);
                }






                MainTimer.Tick += new EventHandler(PlayBrain_Tick);
                MainTimer.Interval = new TimeSpan(0, 0, 0, 0, MS);



                SecondaryTimer.Tick += new EventHandler(SecondaryTimer_Tick);
                SecondaryTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);



                ClipTimer.Tick += new EventHandler(ClipTimer_Tick);
                ClipTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);

                CheckFiles.Tick += new EventHandler(CheckFiles_Tick);
                CheckFiles.Interval = new TimeSpan(0, 0, 10);

                StartUpTimer.Tick += new EventHandler(StartUpTimer_Tick);
                StartUpTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);

                CGTimer.Tick += new EventHandler(CGTimer_Tick);
                CGTimer.Interval = new TimeSpan(0, 0, 0, 1);


                FixTimer.Tick += new EventHandler(FixTimer_Tick);
                FixTimer.Interval = new TimeSpan(0, 0, 0, 1);

                CheckVideoServer.Tick += new EventHandler(CheckVideoServer_Tick);
                CheckVideoServer.Interval = new TimeSpan(0, 0, 1, 0);




                instancelab.Content = InitInst.InstanceName;
                // Only the clock timer starts here. The playback timers start in StartPlayer, and
                // StartUpTimer starts when loading finishes in LoadPlaylist.
                SecondaryTimer.Start();
                UpdateCurrentTime();


                // The list stays disabled until StartUpTimer_Tick reaches the video server. The
                // control buttons appear only when ShowControl is "1".
                PlayListHost.IsEnabled = false;
                buttonpanel.Visibility = Visibility.Collapsed;

                if (InitInst.ShowControl == "1") {
                    buttonpanel.Visibility = Visibility.Visible;
                }


                InitInst.LoggingClass.CreateLogEntry("STARTUP", null, true, false);


                // In this online branch LoadPlaylist returns at once and loads on a worker thread.
                LoadPlaylist();


                // This check only warns. DoClipTimer is what appends the emergency playlist once
                // the on-air item has no successor.
                if (InitInst.EmergencyPlaylist != "") {
                    if (File.Exists(InitInst.EmergencyPlaylist) == false) {
                        MessageBox.Show("The Emergency Playlist does not exist! The playlist will stop at the end.", "Emergency Playlist", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

            } else {
                // Offline there are no timers and no controls, and the instance label shows the
                // playlist file name without its extension. LoadPlaylist then loads synchronously.
                buttonpanel.Visibility = Visibility.Collapsed;
                instancelab.Content = Path.GetFileNameWithoutExtension(PlayListFile);


                LoadPlaylist();
            }

        }

        /// <summary>
        /// Runs once a minute while playing, and a prompt needs two failed checks in a row. The
        /// first failure makes FailRate 1; the second makes it 2, which is above 1, so the count
        /// resets, a log entry is written and the restart prompt is shown. A success resets the
        /// count and closes an open server-error prompt. Exceptions are swallowed so the timer
        /// keeps ticking.
        /// </summary>
        private void CheckVideoServer_Tick(object sender, EventArgs e) {
            try {
                VideoServerClass.CheckServer(this);
                if (ServerIsOnline == false) {
                    FailRate++;
                } else {
                    FailRate = 0;


                    if (MSGBMODE == "videoservererror") {
                        CloseMeNow();
                    }
                }
                if (FailRate > 1) {
                    FailRate = 0;

                    InitInst.LoggingClass.CreateLogEntry("VIDEO SERVER DOWN", null, true, true);


                    SendMess("VideoServer Error", "The video server (CasparCG) is not responding. Do you want to Restart DorleZo?", "", "videoservererror");
                }

            } catch {

            }
        }


        /// <summary>
        /// Thin pass-throughs that hand InitInst to VideoServer to switch off every CG or logo
        /// layer.
        /// </summary>
        public void DisableAllCG() {
            VideoServerClass.DisableAllCG(InitInst);
        }

        public void DisableAllLogos() {
            VideoServerClass.DisableAllLogo(InitInst);
        }

        /// <summary>
        /// Reloads the automations, then clears and re-evaluates the logo and CG layers of every
        /// available item. Items already played or on air keep their current layers. It runs when
        /// the user accepts configuration changes through the custom button.
        /// </summary>
        public void ReIngest() {
            InitInst.LoadAutomations(false);
            foreach (playlist_item PLItem in PrimaryPlaylist.Children) {
                if (PLItem.isAvailable) {
                    InitInst.CGLayers.CGLogoClear(PLItem);
                    InitInst.CGLayers.LogoLevel(InitInst, PLItem);
                    InitInst.CGLayers.CGLayerCheck(InitInst, PLItem);
                }
            }
        }

        /// <summary>
        /// Sends the on-air item's logo to the server again with "play"; nothing happens when no
        /// item is on air.
        /// </summary>
        public void LoadLogoAgain() {
            if (PlayBrainClass.OnAirRow != null) {
                InitInst.CGLayers.PlayLogoByID(InitInst, PlayBrainClass.OnAirRow, VideoServerClass, "play", true);
            }
        }

        /// <summary>
        /// Fires each available Fix event whose start time lies in the half-open window from the
        /// previous tick to now. With ticks at 10:00:00 and 10:00:01, a Fix at 10:00:00.5 fires on
        /// the second tick, and one at exactly 10:00:00 fired on the tick before, so no event fires
        /// twice. The window bounds are taken before the loop because TakeIt restarts this timer
        /// and resets FixLastTick.
        /// </summary>
        private void FixTimer_Tick(object sender, EventArgs e) {
            DateTime FixFrom = FixLastTick;
            FixLastTick = DateTime.Now;
            try {
                foreach (playlist_item FixItem in PrimaryPlaylist.Children) {
                    if (FixItem.isAvailable && FixItem.SourceFile == "Fix.plyevent") {
                        if (FixItem.StartTime > FixFrom && FixItem.StartTime <= FixLastTick) {
                            TakeIt(FixItem);
                        }
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Each second, gives the graphics layer the on-air item and its elapsed and remaining time
        /// so CG elements can be shown or hidden by timing.
        /// </summary>
        private void CGTimer_Tick(object sender, EventArgs e) {
            try {
                if (PlayBrainClass.OnAirRow != null) {
                    InitInst.CGLayers.PlayCG(PlayBrainClass.OnAirRow, VideoServerClass, PublicUpTime, PublicDownTime, this);
                }
            } catch {
            }
        }


        /// <summary>
        /// Common end point of every list edit: it hides the shuffle notice and has MainClass
        /// recompute start and end times through CalculatePlaylist, PlayBrain and InitInst.
        /// </summary>
        public void BeginCalculate() {
            Random_Noticifaion.Visibility = Visibility.Collapsed;

            DorleZoHandlers.CalculatePlayList(AppStart, this, CalculatePlaylistClass, PlayBrainClass, InitInst);
        }

        /// <summary>
        /// Runs one playback pass per frame tick, passing whether a calculation is busy or a loop
        /// was detected. Errors are swallowed so the frame timer keeps running.
        /// </summary>
        public void PlayBrainHandler() {
            try {
                PlayBrainClass.BrainPlayer(
                    DorleZoHandlers.isCalculatePlaylistBusy,
                    AppStart,
                    DorleZoHandlers.IsLoopDetected,
                    VideoServerClass,
                    InitInst,
                    this,
                    PythonClass
                    );
            } catch {
            }
        }


        /// <summary>
        /// Polls every 200 ms until the server answers the ping, then stops itself and clears the
        /// playout. When resuming, it recalculates and runs one BrainPlayer pass while AppStart is
        /// still true, then clears AppStart and starts the timers. Otherwise it only clears
        /// AppStart and recalculates. In both cases the list becomes editable afterwards.
        /// </summary>
        private void StartUpTimer_Tick(object sender, EventArgs e) {
            if (VideoServerClass.PingServer() == true) {
                StartUpTimer.Stop();
                VideoServerClass.ClearPlayout(false);
                if (IsPlayingStartUp == true) {
                    BeginCalculate();
                    PlayBrainClass.BrainPlayer(
                        DorleZoHandlers.isCalculatePlaylistBusy,
                        AppStart,
                        DorleZoHandlers.IsLoopDetected,
                        VideoServerClass,
                        InitInst,
                        this,
                        PythonClass
                    );
                    AppStart = false;
                    StartPlayer();
                } else {
                    AppStart = false;
                    BeginCalculate();
                }


                PlayListHost.IsEnabled = true;
            }

        }

        /// <summary>
        /// Skips a save while a calculation is in progress, so the list is not written in a
        /// half-recalculated state; the next interval tries again.
        /// </summary>
        private void AutoSaveTimer_Tick(object sender, EventArgs e) {
            if (DorleZoHandlers.isCalculatePlaylistBusy == false) {
                SavePlaylist();
            }
        }

        /// <summary>
        /// Takes new baselines for the four files without prompting, so changes made up to now will
        /// not be reported by DoCheckFiles.
        /// </summary>
        public void DoLastSeen() {
            string LogoFilePath = InitInst.AppPaths["StartUpPath"] + "cg\\logo.xml";
            string CGFilePath = InitInst.AppPaths["StartUpPath"] + "cg\\cg.xml";
            string DorleZoFilePath = InitInst.AppPaths["StartUpPath"] + "dorlezo.config";
            string CatsFilePath = InitInst.AppPaths["StartUpPath"] + "cats.xml";

            CGFile = File.GetLastWriteTime(CGFilePath);
            LogoFile = File.GetLastWriteTime(LogoFilePath);
            DorleZoFile = File.GetLastWriteTime(DorleZoFilePath);
            DorleZoCatsFile = File.GetLastWriteTime(CatsFilePath);
        }


        /// <summary>
        /// Compares each file's current write time with its baseline and moves the baseline
        /// forward, so each edit is reported only once. Changed names are collected with a trailing
        /// comma, which Remove strips. For example, edits to cats.xml and logo.xml produce the text
        /// "cats.xml,logo.xml". CheckFilesNow runs first on every pass.
        /// </summary>
        private void DoCheckFiles() {
            try {

                bool ChangesDetected = false;
                string ChangedFiles = "";
                DorleZoHandlers.CheckFilesNow(this, PlayBrainClass);

                string LogoFilePath = InitInst.AppPaths["StartUpPath"] + "cg\\logo.xml";
                string CGFilePath = InitInst.AppPaths["StartUpPath"] + "cg\\cg.xml";
                string DorleZoFilePath = InitInst.AppPaths["StartUpPath"] + "dorlezo.config";
                string CatsFilePath = InitInst.AppPaths["StartUpPath"] + "cats.xml";

                if (DorleZoCatsFile != File.GetLastWriteTime(CatsFilePath)) {
                    ChangesDetected = true;
                    ChangedFiles += "cats.xml,";
                    DorleZoCatsFile = File.GetLastWriteTime(CatsFilePath);
                }
                if (CGFile != File.GetLastWriteTime(CGFilePath)) {
                    ChangesDetected = true;
                    ChangedFiles += "cg.xml,";
                    CGFile = File.GetLastWriteTime(CGFilePath);
                }
                if (LogoFile != File.GetLastWriteTime(LogoFilePath)) {
                    ChangedFiles += "logo.xml,";
                    ChangesDetected = true;
                    LogoFile = File.GetLastWriteTime(LogoFilePath);
                }
                if (DorleZoFile != File.GetLastWriteTime(DorleZoFilePath)) {
                    ChangedFiles += "dorlezo.config,";
                    ChangesDetected = true;
                    DorleZoFile = File.GetLastWriteTime(DorleZoFilePath);
                }


                if (ChangesDetected) {
                    SendMess("Changes Detected!", "The file(s) \"" + ChangedFiles.Remove(ChangedFiles.Length - 1) + "\" have been modified since DorleZo was last started. Should DorleZo accept the changes now?", "Yes & ReIngest", "filechanges");
                }
            } catch {

            }
        }


        private void CheckFiles_Tick(object sender, EventArgs e) {
            try {
                DoCheckFiles();
            } catch {
            }
        }


        /// <summary>
        /// Runs every 100 ms and measures the on-air item against the next item's start time, or
        /// against its own EndTime when it is last. For example, with start 10:00:00, next start
        /// 10:03:00 and now 10:01:15, the span is 3 minutes, 1:15 has elapsed and 1:45 remains. The
        /// progress bar then gets a maximum of 180000 and a value of 75000.
        /// </summary>
        private void DoClipTimer() {
            if (PlayBrainClass.OnAirRow != null) {
                playlist_item NextIndex = null;
                if (PlayBrainClass.OnAirRow != null) {
                    NextIndex = GetNextIndex(PlayBrainClass.OnAirRow);
                }




                currclip.Content = PlayBrainClass.OnAirRow.filename.Text;


                DateTime PlayListItemStartTime = PlayBrainClass.OnAirRow.StartTime;
                DateTime PlayListItemEndTime = PlayBrainClass.OnAirRow.EndTime;

                if (NextIndex != null) {
                    PlayListItemEndTime = NextIndex.StartTime;
                } else {
                    // With no successor, the emergency playlist is appended through the drop path.
                    // The appended item then becomes the successor found on the next tick, so this
                    // load is not repeated while that item exists.
                    if (InitInst.EmergencyPlaylist != "") {
                        if (File.Exists(InitInst.EmergencyPlaylist)) {
                            DropFromExplorer.Clear();
                            DropFromExplorer.Add(InitInst.EmergencyPlaylist);
                            AddOrInsertToPlaylist(-1);
                            InitInst.LoggingClass.CreateLogEntry("EMERGENCY PLAYLIST LOADED", null, true, true);

                        }
                    }


                }

                DateTime now = DateTime.Now;

                var RestLength = PlayListItemEndTime.Subtract(PlayListItemStartTime);
                var DownTime = PlayListItemEndTime.Subtract(now);
                var UpTime = now.Subtract(PlayListItemStartTime);

                PublicDownTime = DownTime;
                PublicUpTime = UpTime;

                downtimelabel.Content = DownTime.ToString(@"hh\:mm\:ss");
                uptimelabel.Content = UpTime.ToString(@"hh\:mm\:ss");


                probar.Minimum = 0;
                probar.Maximum = (int)RestLength.TotalMilliseconds;
                probar.Value = (int)UpTime.TotalMilliseconds;

                // GlobalCue is in seconds. With 10, the bar, timers and next-item labels switch to
                // the cue colour once 10000 ms or less remain, and switch back to the normal
                // colours otherwise.
                if (DownTime.TotalMilliseconds <= InitInst.GlobalCue * 1000) {
                    probar.BorderBrush = new BrushConverter().ConvertFrom("#F1B52F") as SolidColorBrush;
                    probar.Foreground = new BrushConverter().ConvertFrom("#F1B52F") as SolidColorBrush;
                    downtimelabel.Foreground = new BrushConverter().ConvertFrom("#F1B52F") as SolidColorBrush;
                    uptimelabel.Foreground = downtimelabel.Foreground;
                    labeladd.BorderBrush = uptimelabel.Foreground;
                    datelabel_next.Foreground = probar.Foreground;
                    timelabel_next.Foreground = datelabel_next.Foreground;
                } else {
                    probar.BorderBrush = new BrushConverter().ConvertFrom("#379757") as SolidColorBrush;
                    probar.Foreground = new BrushConverter().ConvertFrom("#379757") as SolidColorBrush;
                    downtimelabel.Foreground = new BrushConverter().ConvertFrom("#379757") as SolidColorBrush;
                    uptimelabel.Foreground = downtimelabel.Foreground;
                    labeladd.BorderBrush = uptimelabel.Foreground;
                    datelabel_next.Foreground = new BrushConverter().ConvertFrom("#808080") as SolidColorBrush;
                    timelabel_next.Foreground = datelabel_next.Foreground;
                }




                //TASKBAR
                try {


                    PlayBrainClass.OnAirRow.probar1.Maximum = probar.Maximum;
                    PlayBrainClass.OnAirRow.probar1.Minimum = probar.Minimum;
                    PlayBrainClass.OnAirRow.probar1.Value = probar.Value;
                }
                catch { }
                ParentWindow.SetTaskBarLevels(probar.Value,probar.Maximum);



                if (NextIndex != null) {
                    datelabel_next.Content = NextIndex.filename.Text;
                    timelabel_next.Content = NextIndex.StartTime.ToString("HH:mm:ss");
                } else {
                    datelabel_next.Content = "----";
                    timelabel_next.Content = "--:--:--";
                }

                // A held item with nothing cued shows a full bar, zero remaining time, the hold
                // colours and taskbar state 2.
                if (PlayBrainClass.OnAirRow.CurrentState == "HOLD" && PlayBrainClass.CueRow == null) {

                    probar.Value = probar.Maximum;
                    probar.BorderBrush = PlayBrainClass.OnAirRow.hold.BorderBrush;
                    probar.Foreground = PlayBrainClass.OnAirRow.hold.BorderBrush;
                    downtimelabel.Foreground = PlayBrainClass.OnAirRow.hold.BorderBrush;
                    downtimelabel.Content = new TimeSpan(0).ToString(@"hh\:mm\:ss");
                    uptimelabel.Content = PublicUpTime.ToString(@"hh\:mm\:ss");
                    uptimelabel.Foreground = PlayBrainClass.OnAirRow.hold.BorderBrush;
                    labeladd.BorderBrush = PlayBrainClass.OnAirRow.hold.BorderBrush;
                    ParentWindow.TaskBarPro(2);

                    


                    // Keeps a held item from running out. When less than 5 s remain, TC_OUT grows
                    // by 10 s (for example 00:02:00 becomes 00:02:10), the original duration
                    // follows it, and the recalculation pushes the following items back.
                    if (PublicDownTime.TotalSeconds<5d) {
                        PlayBrainClass.OnAirRow.TC_OUT = PlayBrainClass.OnAirRow.TC_OUT.Add(new TimeSpan(0,0,10));

                        PlayBrainClass.OnAirRow.TOTAL_ORIGINAL_DURATION = PlayBrainClass.OnAirRow.TC_OUT;

                        BeginCalculate();
                    }




                }
            }
        }

        /// <summary>
        /// The three tick handlers swallow every exception so one failing pass never stops its
        /// timer.
        /// </summary>
        private void ClipTimer_Tick(object sender, EventArgs e) {
            try {
                DoClipTimer();
            }
            catch {
            }
        }

        private void SecondaryTimer_Tick(object sender, EventArgs e) {
            try {
                UpdateCurrentTime();
            } catch { }
        }

        private void PlayBrain_Tick(object sender, EventArgs e) {
            try {
                PlayBrainHandler();
            } catch { }

        }

        /// <summary>
        /// The MainTimer.IsEnabled guard makes repeat calls do nothing while playing. FixLastTick
        /// is reset before FixTimer starts so the first Fix window begins now.
        /// </summary>
        public void StartPlayer() {
            if (MainTimer.IsEnabled == false) {

                ParentWindow.TaskBarPro(1);

                IsPlaying = true;

                FixLastTick = DateTime.Now;
                FixTimer.Start();
                CheckVideoServer.Start();
                MainTimer.Start();
                CGTimer.Start();
                ClipTimer.Start();
                CheckFiles.Start();

                DorleZoHandlers.CheckFilesNow(this, PlayBrainClass);

                // An empty list is stopped again at once, with a log entry. A list whose last item
                // ended before now is stopped without one. For example, a last EndTime of 09:59
                // checked at 10:00 stops playback.
                if (PrimaryPlaylist.Children.Count == 0) {
                    StopPlayer(true);
                }

                if (PrimaryPlaylist.Children.Count > 0) {
                    try {
                        playlist_item LastItem = (playlist_item)PrimaryPlaylist.Children[PrimaryPlaylist.Children.Count - 1];
                        if (LastItem.EndTime < DateTime.Now) {
                            StopPlayer(false);
                        }
                    } catch {
                    }
                }


            }
        }

        /// <summary>
        /// Stops the playback timers but leaves the clock, StartUpTimer and AutoSaveTimer running.
        /// It then resets the display, clears every item's state, drops the on-air and cue rows and
        /// recalculates. LogEvent only controls whether "PLAYLIST STOP" is logged.
        /// </summary>
        public void StopPlayer(bool LogEvent) {
            if (isOffline == false) {

                ParentWindow.TaskBarPro(0);
                ClipTimer.Stop();
                CheckVideoServer.Stop();
                MainTimer.Stop();
                FixTimer.Stop();
                CheckFiles.Stop();
                CGTimer.Stop();


                VideoServerClass.StopPlayer();

                probar.BorderBrush = new BrushConverter().ConvertFrom("#F12F2F") as SolidColorBrush;
                probar.Foreground = new BrushConverter().ConvertFrom("#F12F2F") as SolidColorBrush;
                downtimelabel.Foreground = new BrushConverter().ConvertFrom("#F12F2F") as SolidColorBrush;
                downtimelabel.Foreground = new BrushConverter().ConvertFrom("#F12F2F") as SolidColorBrush;
                uptimelabel.Foreground = downtimelabel.Foreground;
                labeladd.BorderBrush = uptimelabel.Foreground;


                downtimelabel.Content = "--:--:--";
                uptimelabel.Content = downtimelabel.Content;
                timelabel_next.Content = downtimelabel.Content;
                datelabel_next.Content = "----";
                currclip.Content = datelabel_next.Content;
                probar.Value = probar.Maximum;



                // Push("") is the same reset that TakeIt applies to each item before marking the
                // earlier ones with "asrun".
                foreach (playlist_item OLDItem in PlayListHost.Children) {
                    OLDItem.Push("");
                }

                PlayBrainClass.OnAirRow = null;
                PlayBrainClass.CueRow = null;
                IsPlaying = false;
                untillab.Content = "";


                BeginCalculate();
                if (LogEvent) {
                    InitInst.LoggingClass.CreateLogEntry("PLAYLIST STOP", null, true, true);
                }

            }
        }

        #region "Drag&Drop"

        /// <summary>
        /// Collects the dropped paths as soon as the drag enters, replacing any earlier set. A
        /// folder contributes only its own files, because Directory.GetFiles here does not recurse.
        /// </summary>
        public void PlayListHost_DragEnter(object sender, System.Windows.DragEventArgs e) {

            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                DropFromExplorer.Clear();
                string[] FileList = (string[])e.Data.GetData("FileDrop", false);
                foreach (string FilePath in FileList) {
                    FileAttributes attr = File.GetAttributes(FilePath);

                    if (attr.HasFlag(FileAttributes.Directory)) {
                        string[] items = Directory.GetFiles(FilePath);

                        foreach (string it in items) {
                            DropFromExplorer.Add(it);
                        }
                    } else {
                        DropFromExplorer.Add(FilePath);
                    }


                }
            }
        }

        /// <summary>
        /// Acts only on drops whose source element is named MainPlaylist, inserting at HoverIndex.
        /// A HoverIndex of -1 means the files are appended.
        /// </summary>
        public void PlayListHost_Drop(object sender, System.Windows.DragEventArgs e) {
            FrameworkElement source = e.Source as FrameworkElement;
            string SourceName = source.Name;
            if (source != null) {
                if (SourceName == "MainPlaylist") {
                    AddOrInsertToPlaylist(HoverIndex);
                }


            }

        }




        #region "PlayList Drag"
        /// <summary>
        /// Only available items become insertion points. Hovering any other item resets HoverIndex
        /// to -1, so a drop there appends instead.
        /// </summary>
        public void PlayItem_DragOver(object sender, System.Windows.DragEventArgs e) {
            playlist_item SendingItem = e.Source as playlist_item;
            if (SendingItem.isAvailable) {
                HoverIndex = GetIndexByItem(SendingItem);
                SendingItem.HoverOn();
            } else {
                HoverIndex = -1;
                SendingItem.HoverOff();
            }
        }
        public void PlayItem_DragLeave(object sender, System.Windows.DragEventArgs e) {
            playlist_item SendingItem = e.Source as playlist_item;
            SendingItem.HoverOff();
            HoverIndex = -1;
        }


        /// <summary>
        /// Returns the sibling after item in its StackPanel. It returns null for a null item, the
        /// last item, or any failure such as a parent that is not a StackPanel.
        /// </summary>
        public playlist_item GetNextIndex(playlist_item item)
        {
            try {
                if (item == null) return null;
                StackPanel p = (StackPanel)item.Parent;
                int pos = p.Children.IndexOf(item) + 1;
                if (pos < p.Children.Count) {
                    playlist_item item1 = (playlist_item)p.Children[pos];
                    return item1;
                } else {
                    return null;
                }
            } catch {
                return null;
            }
        }



        /// <summary>
        /// Returns -1 for null, and IndexOf also gives -1 for an item that is not a child. Any
        /// exception, such as a missing parent, becomes -1 as well.
        /// </summary>
        public int GetIndexByItem(playlist_item item) {
            try {
                if (item != null) {
                    StackPanel p = (StackPanel)item.Parent;

                    return p.Children.IndexOf(item);
                } else {
                    return -1;
                }
            } catch {
                return -1;
            }
        }
        /// <summary>
        /// On the first move with the button held, captures every selected item in list order. A
        /// drag starts only if at least one item is selected.
        /// </summary>
        public void PlayItem_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {

                if (DropDG.Count == 0) {

                    for (int i = 0; i < PrimaryPlaylist.Children.Count; i++) {
                        playlist_item PL = (playlist_item)PrimaryPlaylist.Children[i];
                        if (PL.IsSelected == true) {
                            DropDG.Add(PL);
                        }
                    }


                }

                if (DropDG.Count > 0) {
                    isdrop = true;
                }


            }
        }
        /// <summary>
        /// While dragging, highlights an available item as a target and clears the highlight on any
        /// other item.
        /// </summary>
        public void PlayItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {

            if (e.LeftButton == MouseButtonState.Pressed) {

                if (isdrop) {
                    playlist_item ItmHover = e.Source as playlist_item;
                    if (ItmHover.isAvailable) {
                        ItmHover.HoverOn();
                    } else {
                        ItmHover.HoverOff();
                    }

                }



            }
        }
        /// <summary>
        /// Hides the hover border directly rather than through HoverOff.
        /// </summary>
        public void PlayItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            playlist_item ItmHover = e.Source as playlist_item;
            ItmHover.hoverborder.Visibility = Visibility.Collapsed;
        }




        #endregion

        #region "Mouse Events"



        /// <summary>
        /// Expects Tag to be a string array holding a vertical offset and an item index. The view
        /// scrolls 25 units above that offset so the item is not flush with the top, and then that
        /// item alone is selected. A malformed tag or index is ignored.
        /// </summary>
        public void GridItemMarker_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {

                ClearSelected(PrimaryPlaylist);
                Grid MyGrid = (Grid)sender;
                string[] tags = (string[])MyGrid.Tag;

                PlayListViewer.ScrollToVerticalOffset(Convert.ToDouble(tags[0]) - 25);


                playlist_item ToSelect = (playlist_item)PrimaryPlaylist.Children[Convert.ToInt32(tags[1])];
                ToSelect.Select();
            }
            catch { }
        }

        /// <summary>
        /// A right click on a single selection or none selects the clicked item alone and makes it
        /// the anchor. With two or more selected items the selection is kept for the context menu.
        /// </summary>
        public void PlayItem_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {

            if (e.ChangedButton == MouseButton.Right) {
                playlist_item HoverIt = (playlist_item)sender;

                int Selections = 0;

                foreach (playlist_item plItem in PrimaryPlaylist.Children) {
                    if (plItem.IsSelected) {
                        Selections++;
                    }
                }


                if (Selections < 2) {
                    ClearSelected(PrimaryPlaylist);
                    HoverIt.Select();

                    LastIndex = GetIndexByItem(HoverIt);
                }

            }

            if (e.ChangedButton == MouseButton.Left) {
                playlist_item SendingItem = (playlist_item)sender;
                int SenderIndex = GetIndexByItem(SendingItem);
                // The move runs only when a drag is active, the target differs from the anchor,
                // and the target is available.
                if (isdrop && LastIndex != SenderIndex && SendingItem.isAvailable) {
                    isdrop = false;


                    // Reversal keeps the original order when the items are reinserted at one
                    // index. With [X,Y,A,B], dragging A and B onto Y (index 1) inserts B at 1,
                    // giving [X,B,Y,A], then A at 1, giving [X,A,B,Y].
                    DropDG.Reverse();

                    foreach (playlist_item DragableItem in DropDG) {
                        // Items move only when no Shift or Ctrl key is held; with a modifier held,
                        // only the Fix flag below is applied.
                        if (Keyboard.IsKeyDown(Key.LeftShift) == false && Keyboard.IsKeyDown(Key.RightShift) == false && Keyboard.IsKeyDown(Key.LeftCtrl) == false && Keyboard.IsKeyDown(Key.RightCtrl) == false) {
                            PrimaryPlaylist.Children.Remove(DragableItem);

                            if (!(SenderIndex < PrimaryPlaylist.Children.Count)) {
                                PrimaryPlaylist.Children.Insert((PrimaryPlaylist.Children.Count - 1), DragableItem);

                            } else {
                                // When moving down, the removal above the target shifts it up one
                                // place. For example, [A,B,C,D,E] with A dragged onto D (3)
                                // becomes [B,C,D,E], and the insert at 2 gives [B,C,A,D,E], just
                                // before the target.
                                if (SenderIndex > LastIndex) {
                                    SenderIndex--;
                                }
                                PrimaryPlaylist.Children.Insert(SenderIndex, DragableItem);
                            }


                        }

                        // Dragged Fix events that are no longer available are marked to follow the
                        // list on the next load instead of being reset.
                        if (DragableItem.isAvailable == false && DragableItem.SourceFile == "Fix.plyevent") {
                            DragableItem.FollowOnListLoad = true;
                        }


                    }

                    if (SendingItem.CurrentState == "ONAIR" || SendingItem.CurrentState == "CUE") {
                        isdrop = false;
                    }
                    BeginCalculate();
                }








            }


        }
        /// <summary>
        /// For available module items, a double-click opens an inline editor: a date and time field
        /// for Fix, a rename box for Comment, and a list of all Comment names as targets for GoTo.
        /// A .py item opens its plugin window when the plugin's "gui" call returns something other
        /// than "0". A media item opens a preview window, but only when the click lands on one of
        /// its file-name texts.
        /// </summary>
        public void PlayItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {

            playlist_item PlItem = (playlist_item)sender;
            //-------- EVENTS





            //----- Fix
            if (PlItem.isModule == true && PlItem.isAvailable == true) {
                if (PlItem.SourceFile == "Fix.plyevent") {
                    PlItem.newtime.Text = PlItem.StartTime.ToString("d") + " " + PlItem.StartTime.ToString("HH:mm:ss");
                    PlItem.fixitem.Visibility = Visibility.Visible;
                    PlItem.newtime.Focus();



                }

                if (PlItem.SourceFile == "Comment.plyevent") {
                    PlItem.nametextbox.Text = PlItem.filename.Text;
                    PlItem.nametextbox.Visibility = Visibility.Visible;
                    PlItem.nametextbox.Focus();
                }

                if (PlItem.SourceFile == "GoTo.plyevent") {
                    PlItem.whereloop.Items.Clear();
                    foreach (playlist_item SpinPlyItem in PrimaryPlaylist.Children) {
                        if (SpinPlyItem.isModule == true && SpinPlyItem.SourceFile == "Comment.plyevent") {
                            PlItem.whereloop.Items.Add(SpinPlyItem.GetFileNameOnly);
                        }
                    }

                    PlItem.whereloop.Visibility = Visibility.Visible;
                    PlItem.whereloop.Focus();
                }

                //-----------PyLuaPlugIN
                if (Path.GetExtension(PlItem.SourceFile) == ".py") {
                    string PythonConfig = PythonClass.LoadPlugin(PlItem.SourceFile, "gui", InitInst, "");


                    if (PythonConfig != "0") {
                        ArrayList PlayItems = new ArrayList();
                        PlugInGui PlugInGuiWindow = new PlugInGui();

                        PlugInGuiWindow.isOffline = isOffline;
                        PlugInGuiWindow.SourceFile = PlItem.SourceFile;
                        PlugInGuiWindow.currentIndex = GetIndexByItem(PlItem);
                        PlugInGuiWindow.CurrentItem = PlItem;
                        PlugInGuiWindow.PlugInsCommands = PlItem.PlugInsCommands;
                        PlugInGuiWindow.InitInst = InitInst;
                        PlugInGuiWindow.PlayListForm = this;
                        PlugInGuiWindow.PlayItems = PlayItems;
                        PlugInGuiWindow.PythonConfig = PythonConfig;
                        PlugInGuiWindow.Show();
                    }



                }

            }

            //---- play



            if (PlItem.isAvailable && PlItem.isModule == false) {
                string SelectedItem = (e.OriginalSource as FrameworkElement).Name;

                if (SelectedItem == "filename" || SelectedItem == "filenamezwei") {
                    ClipPlayer PlayIt = new ClipPlayer();
                    PlayIt.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    PlayIt.PlayItem = PlItem;
                    PlayIt.Show();
                }


            }
        }

        /// <summary>
        /// A Shift click selects from the anchor to the clicked item inclusive without moving the
        /// anchor. With anchor 2 and a click on 5, items 2, 3 and 4 are selected and then 5. A Ctrl
        /// click adds to the selection. A plain click on an unselected item replaces the selection,
        /// while a plain click on a selected item keeps it so a multi-item drag can start. Clearing
        /// DropDG makes the next drag capture the selection again.
        /// </summary>
        public void PlayItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {



            if (e.LeftButton == MouseButtonState.Pressed) {


                playlist_item FocusItem = (playlist_item)sender;

                bool CTRL_DOWN = false;
                bool SHIFT_DOWN = false;
                int SenderIndex = 0;

                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    CTRL_DOWN = true;
                    CTRL_DOWN = true;
                }
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                    SenderIndex = GetIndexByItem(FocusItem);
                    SHIFT_DOWN = true;
                }

                if (SHIFT_DOWN) {
                    if (LastIndex < SenderIndex) {
                        for (int i = LastIndex; i < SenderIndex; i++) {
                            playlist_item PlySelect = (playlist_item)PrimaryPlaylist.Children[i];
                            PlySelect.Select();
                        }
                        FocusItem.Select();
                    }
                    if (LastIndex > SenderIndex) {
                        for (int i = SenderIndex; i < LastIndex; i++) {
                            if (i < PrimaryPlaylist.Children.Count) {
                                playlist_item PlySelect = (playlist_item)PrimaryPlaylist.Children[i];
                                PlySelect.Select();
                            }

                        }
                        FocusItem.Select();
                    }
                } else {
                    LastIndex = GetIndexByItem(FocusItem);



                    if (CTRL_DOWN == false && FocusItem.IsSelected == false) {
                        DropDG.Clear();
                        ClearSelected(PrimaryPlaylist);
                        FocusItem.Select();
                    }

                    if (CTRL_DOWN == true && FocusItem.IsSelected == false) {
                        DropDG.Clear();
                        FocusItem.Select();
                    }



                    if (CTRL_DOWN == false && FocusItem.IsSelected == true) {
                        DropDG.Clear();
                    }

                }


                // Unavailable items cannot stay selected, except as-run items, which are
                // reselected so they can be taken again.
                if (FocusItem.isAvailable == false) {
                    FocusItem.UnSelect();
                }

                //----- REPLAY
                if (FocusItem.isAvailable == false && FocusItem.CurrentState == "ASRUN") {
                    FocusItem.Select();
                }

                SetSelectedIndex(FocusItem);
            }
        }
        #endregion

        #endregion


        /// <summary>
        /// Reports the clicked item's position to the window, or -1 when it is not in a panel.
        /// </summary>
        public void SetSelectedIndex(playlist_item item) {
            ParentWindow.selectedkeyindex = GetIndexByItem(item);
        }

        /// <summary>
        /// The parameter hides the field of the same name, so callers choose the panel to clear.
        /// </summary>
        public void ClearSelected(StackPanel PrimaryPlaylist) {
            foreach (playlist_item PLItem in PrimaryPlaylist.Children) {
                PLItem.UnSelect();
                PLItem.HoverOff();
            }
        }


        /// <summary>
        /// Each category row holds two label values and, in slot 2, comma-separated fragments
        /// matched case-insensitively against the source path. For example, "news,sport" matches
        /// D:\Sport\clip.mp4. Every match overwrites the label, so the last matching category wins,
        /// and an item with no match keeps the blank label set first.
        /// </summary>
        public void RefreshCats() {
            foreach (playlist_item PLItem in PrimaryPlaylist.Children) {
                if (PLItem.isAvailable) {
                    PLItem.SetCatLabel("", "");
                    foreach (ArrayList CatList in InitInst.Cats) {
                        string[] EachString = CatList[2].ToString().Split(',');

                        foreach (string StringCat in EachString) {
                            if (StringCat != "" && PLItem.SourceFile.ToLower().Contains(StringCat.ToLower())) {
                                PLItem.SetCatLabel(CatList[0].ToString(), CatList[1].ToString());
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Empties the source list while building the result: each pass moves one randomly chosen
        /// remaining element across, so every order is possible.
        /// </summary>
        private ArrayList ShuffleArrayList(ArrayList source) {
            ArrayList result = new ArrayList();

            Random rnd = new Random();
            while (source.Count > 0) {
                int next = rnd.Next(source.Count);
                result.Add(source[next]);
                source.RemoveAt(next);
            }
            return result;
        }

        /// <summary>
        /// Holding left Shift shuffles the dropped files. Plugin files go through InsertPYFile, and
        /// every other file becomes an item with its category label. The insertion index advances
        /// after each insert so the files keep their order: with an index of 3, files a and b land
        /// at 3 and 4. An index of -1 or one beyond the end appends. Items appear at once, and the
        /// collected ID and path pairs are then handed to ingest.
        /// </summary>
        private void AddOrInsertToPlaylist(int HoverIndexPut) {
            Random_Noticifaion.Visibility = Visibility.Collapsed;
            if (Keyboard.IsKeyDown(Key.LeftShift)) {
                DropFromExplorer = ShuffleArrayList(DropFromExplorer); // re-order randomly
            }

            ArrayList ToIngest = new ArrayList();
            foreach (string FilePath in DropFromExplorer) {

                if (Path.GetExtension(FilePath) == ".py") {
                    HoverIndexPut = InsertPYFile(HoverIndexPut, FilePath, ToIngest, true, true);
                } else {
                    playlist_item PlayListItem = new playlist_item();
                    string GetRightID = PlayListItem.PlaylistItem_Create(FilePath, this, null);

                    foreach (ArrayList CatList in InitInst.Cats) {
                        string[] EachString = CatList[2].ToString().Split(',');

                        foreach (string StringCat in EachString) {
                            if (StringCat != "" && PlayListItem.SourceFile.ToLower().Contains(StringCat.ToLower())) {
                                PlayListItem.SetCatLabel(CatList[0].ToString(), CatList[1].ToString());
                            }
                        }
                    }

                    if (!(HoverIndexPut < 0)) {
                        if (!(HoverIndexPut > PrimaryPlaylist.Children.Count)) {
                            PrimaryPlaylist.Children.Insert(HoverIndexPut, PlayListItem);
                            HoverIndexPut++;
                        } else {
                            PrimaryPlaylist.Children.Add(PlayListItem);
                        }
                    } else {
                        PrimaryPlaylist.Children.Add(PlayListItem);
                    }




                    string[] Results = { GetRightID, FilePath };


                    ToIngest.Add(Results);

                }






            }

            // The counter only grows here, so the "of N" figure covers every drop made so far.
            IngestMaxFiles += ToIngest.Count;
            IngestingProcess(0, true);
            DoIngestList(ToIngest);
        }





        /// <summary>
        /// Loads another playlist file into this list at the given index; any failure is swallowed.
        /// </summary>
        public void LoadPlayList(int HoverIndexPut, string SingleFile) {
            try {
                SaveLoadClass.Begin_LoadPlayList(SingleFile, InitInst, this, true, HoverIndexPut);
            } catch {
            }
        }


        #region "Python"

        /// <summary>
        /// Runs the plugin's "load" step with the commands stored on the item. A result of "0" adds
        /// nothing. When IsFresh is set the new items are ingested at once; otherwise the caller
        /// handles PlayItems.
        /// </summary>
        public int InsertPYFileByGui(int HoverIndexPut, playlist_item CurrIt, ArrayList PlayItems, bool IsFresh) {
            string PythonLoad = PythonClass.LoadPlugin(CurrIt.SourceFile, "load", InitInst, CurrIt.PlugInsCommands);

            if (PythonLoad != "0") {
                HoverIndexPut = LoadPlyItems(PythonLoad, HoverIndexPut, PlayItems);

                if (IsFresh) {
                    IngestingProcess(0, true);
                    DoIngestList(PlayItems);
                }


            }


            return HoverIndexPut;
        }


        /// <summary>
        /// When the plugin reports a GUI configuration, the load step is skipped: the .py itself is
        /// added as a placeholder and its window opens. Otherwise the load step runs, and offline
        /// its result is forced to "0". Returned files are inserted only when loadinputs is set; in
        /// every other case the .py becomes a single item. There is no upper bound check here, so
        /// an index beyond the end makes Insert throw, and the catch returns the index unchanged.
        /// </summary>
        public int InsertPYFile(int HoverIndexPut, string SingleFile, ArrayList PlayItems, bool loadinputs, bool loadgui) {
            try {

                bool HasGui = true;

                string PythonConfig = "0";

                if (loadgui) {
                    PythonConfig = PythonClass.LoadPlugin(SingleFile, "gui", InitInst, "");

                    if (PythonConfig != "0") {
                        HasGui = false;
                    }
                }


                string PythonLoad = "0";
                if (HasGui) {
                    PythonLoad = PythonClass.LoadPlugin(SingleFile, "load", InitInst, "");
                }else {
                    PythonLoad = "0";
                }

                if (isOffline) {
                    PythonLoad = "0";
                }






                if (PythonLoad != "0" & loadinputs) {
                    HoverIndexPut = LoadPlyItems(PythonLoad, HoverIndexPut, PlayItems);
                } else {
                    playlist_item PlayListItem = new playlist_item();
                    string GetRightID = PlayListItem.PlaylistItem_Create(SingleFile, this, null);


                    if (!(HoverIndexPut < 0)) {
                        PrimaryPlaylist.Children.Insert(HoverIndexPut, PlayListItem);
                        HoverIndexPut++;
                    } else {
                        PrimaryPlaylist.Children.Add(PlayListItem);
                    }

                    string[] Results = { GetRightID, SingleFile };
                    PlayItems.Add(Results);




                    if (PythonConfig != "0") {
                        PlugInGui PlugInGuiWindow = new PlugInGui();
                        PlugInGuiWindow.isOffline = isOffline;
                        PlugInGuiWindow.SourceFile = SingleFile;
                        // The window receives the index after the placeholder, because of the
                        // increment above, or -1 when the placeholder was appended.
                        PlugInGuiWindow.currentIndex = HoverIndexPut;
                        PlugInGuiWindow.CurrentItem = PlayListItem;
                        PlugInGuiWindow.InitInst = InitInst;
                        PlugInGuiWindow.PlayListForm = this;
                        PlugInGuiWindow.PlayItems = PlayItems;
                        PlugInGuiWindow.PythonConfig = PythonConfig;
                        PlugInGuiWindow.Show();
                    }




                }

                return HoverIndexPut;
            } catch (Exception CatchExp) { Trace.WriteLine(CatchExp); return HoverIndexPut; }
        }


        /// <summary>
        /// A normal result is a comma-separated list of paths with doubled backslashes. Each
        /// non-empty entry, so a trailing comma adds nothing, becomes an item whose name is
        /// prefixed with "Loading". The insertion index advances after each insert. The returned
        /// index lets callers continue inserting after the new items.
        /// </summary>
        public int LoadPlyItems(string PythonLoad, int HoverIndexPut, ArrayList PlayItems) {
            if (!PythonLoad.Contains("#ERROR:")) {
                string[] Splits = PythonLoad.Split(',');


                foreach (string SplittedFile in Splits) {
                    if (SplittedFile != "") {
                        playlist_item PlayListItem = new playlist_item();

                        string UnescapedFile = SplittedFile.Replace(@"\\","\\");

                        string GetRightID = PlayListItem.PlaylistItem_Create(UnescapedFile, this, null);
                        PlayListItem.nametextbox.Text = "Loading " + PlayListItem.nametextbox.Text + "...";
                        if (!(HoverIndexPut < 0)) {
                            PrimaryPlaylist.Children.Insert(HoverIndexPut, PlayListItem);
                            HoverIndexPut++;
                        } else {
                            PrimaryPlaylist.Children.Add(PlayListItem);
                        }



                        string[] Results = { GetRightID, UnescapedFile };
                        PlayItems.Add(Results);
                    }



                }

            } else {
                // An error item takes the start time of the item currently at the insertion index,
                // or now when appending, so it sits in the timeline where the files would have
                // gone.
                string BackupStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                if (!(HoverIndexPut < 0) && HoverIndexPut < PrimaryPlaylist.Children.Count) {
                    playlist_item BackUp = (playlist_item)PrimaryPlaylist.Children[HoverIndexPut];

                    BackupStart = BackUp.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                }



                // The error text is the segment after the first marker. "#ERROR:file not found"
                // yields "file not found"; only segment 1 is used.
                string[] SplitError = PythonLoad.Split(new string[] { "#ERROR:" }, StringSplitOptions.None);


                // Thirteen positional fields in the same layout ModuleFields builds: zero
                // durations, the start time in slots 3 and 4, "True" in slot 6 and the title, here
                // the error text, in slot 8.
                ArrayList ErrorFields = new ArrayList();
                ErrorFields.Add("");
                ErrorFields.Add("00:00:00.000");
                ErrorFields.Add("00:00:00.000");
                ErrorFields.Add(BackupStart);
                ErrorFields.Add(BackupStart);
                ErrorFields.Add("");
                ErrorFields.Add("True");
                ErrorFields.Add("00:00:00.000");
                ErrorFields.Add(SplitError[1]);
                ErrorFields.Add("");
                ErrorFields.Add("");
                ErrorFields.Add("");
                ErrorFields.Add("");
                playlist_item PlayListItem = new playlist_item();

                PlayListItem = PlayListItem.PlaylistItem_Create("Error.plyevent", this, ErrorFields);
                if (!(HoverIndexPut < 0)) {
                    PrimaryPlaylist.Children.Insert(HoverIndexPut, PlayListItem);
                    HoverIndexPut++;
                } else {
                    PrimaryPlaylist.Children.Add(PlayListItem);
                }
            }
            return HoverIndexPut;
        }


        #endregion


        public void DoIngestList(ArrayList PlayItems) {
            IngestClipsClass.Begin_IngestClips(PlayItems, InitInst);
        }

        /// <summary>
        /// Shows "Ingest 0 of 4 Files..." style progress against IngestMaxFiles; passing show as
        /// false hides the notice.
        /// </summary>
        public void IngestingProcess(int howmany, bool show) {
            if (show) {
                indexlabel.Content = "Ingest " + howmany.ToString() + " of " + IngestMaxFiles.ToString() + " Files...";
                Index_Notification.Visibility = Visibility.Visible;
            } else {
                Index_Notification.Visibility = Visibility.Collapsed;
            }
        }




        /// <summary>
        /// Lets a plugin window reload its item at that item's current position with a fresh item
        /// list.
        /// </summary>
        public void LoadByGui(playlist_item item, bool isfresh) {
            ArrayList PlayItems = new ArrayList();

            InsertPYFileByGui(GetIndexByItem(item), item, PlayItems, isfresh);
        }


        private void Notification_Expired_MouseDown(object sender, MouseButtonEventArgs e) {
        }
        /// <summary>
        /// Removes expired items that are available or already played. Matches are collected first
        /// because removing children while enumerating the collection would throw. It recalculates
        /// even when nothing was removed.
        /// </summary>
        public void RemoveExpired() {

            ArrayList RemoverExpiredPlayItem = new ArrayList();
            foreach (playlist_item PlayItem in PlayListHost.Children) {
                if (PlayItem.isexpire && (PlayItem.isAvailable || PlayItem.CurrentState == "ASRUN")) {
                    RemoverExpiredPlayItem.Add(PlayItem);
                }
            }

            foreach (playlist_item PlayItem in RemoverExpiredPlayItem) {
                PlayListHost.Children.Remove(PlayItem);
            }


            BeginCalculate();
        }



        /// <summary>
        /// Removes played items that are no longer available. It recalculates only if something was
        /// removed and no calculation is running, then always saves. Errors go to the trace output.
        /// </summary>
        public void CleanUpItems() {
            try {
                bool NowRefresh = false;
                ArrayList ASRUN_COL = new ArrayList();

                foreach (playlist_item PI in PrimaryPlaylist.Children) {
                    if (PI.isAvailable == false && PI.CurrentState == "ASRUN") {

                        ASRUN_COL.Add(PI);


                        NowRefresh = true;
                    };
                }

                foreach (playlist_item PI in ASRUN_COL) {
                    PrimaryPlaylist.Children.Remove(PI);
                }

                if (NowRefresh) {
                    if (DorleZoHandlers.isCalculatePlaylistBusy == false) {
                        BeginCalculate();
                    }




                }

                SavePlaylist();
            }
            catch(Exception CatchOut) { Trace.WriteLine( CatchOut);     }
        }








        //---------- START PLAYLIST ------ //

        public void LoadPlaylist() {
            // Online, the file loads on a worker thread, and the finally block returns to the UI
            // thread even if loading failed. There it recalculates a non-empty list, starts
            // autosave every AutoSave minutes when that value is above 0, and starts StartUpTimer.
            // Offline, everything runs inline and AppStart is cleared at once.
            if (!isOffline) {
                if (AppStart) {
                    InitInst.LoggingClass.CreateLogEntry("PLAYLIST LOADED", null, true, false);
                }


                Thread LoadPlayThread = new Thread(() => {
                    try {
                        LoadPlaylistMethod();
                    } finally {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            if (PrimaryPlaylist.Children.Count > 0) {
                                BeginCalculate();
                            }


                            if (Convert.ToInt32(InitInst.AutoSave) > 0) {
                                AutoSaveTimer.Tick += new EventHandler(AutoSaveTimer_Tick);
                                AutoSaveTimer.Interval = new TimeSpan(0, Convert.ToInt32(InitInst.AutoSave), 0);
                                AutoSaveTimer.Start();
                            }
                            StartUpTimer.Start();
                        }));
                    }

                });
                LoadPlayThread.Start();
            } else {
                LoadPlaylistMethod();
                BeginCalculate();
                AppStart = false;
            }
        }


        /// <summary>
        /// Reads PlayListFile at the start index 0; in the online path this runs on the worker
        /// thread.
        /// </summary>
        void LoadPlaylistMethod() {
            SaveLoadClass.Begin_LoadPlayList(PlayListFile, InitInst, this, false, 0);
        }

        /// <summary>
        /// Each call starts its own thread and returns at once. The file name is read from the
        /// field when that thread runs, not when SavePlaylist is called.
        /// </summary>
        public void SavePlaylist() {

            Thread PlaylistSaver = new Thread(() => SavePlaylistMethod(PlayListFile));

            PlaylistSaver.Start();
        }

        private void SavePlaylistMethod(string filename = "") {

            SaveLoadClass.Begin_SavePlayList(filename, InitInst.InstanceName, InitInst, this);
        }





        #region "MenuItems"

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
        }
        private void saveplaylist_Click(object sender, RoutedEventArgs e) {
            SavePlaylist();
        }

        private void clearexpired_Click(object sender, RoutedEventArgs e) {
            RemoveExpired();
        }

        private void clearselected_Click(object sender, RoutedEventArgs e) {
            CleanUpItems();
        }

        /// <summary>
        /// Takes the first selected item, in list order.
        /// </summary>
        private void takeselection_Click(object sender, RoutedEventArgs e) {
            TakeIt(null);
        }
        /// <summary>
        /// Takes the item just above the on-air one; when the on-air item is first, nothing
        /// happens.
        /// </summary>
        public void JumpBack() {
            if (isOffline == false) {
                if (PlayBrainClass.OnAirRow != null && IsPlaying) {
                    int Index = GetIndexByItem(PlayBrainClass.OnAirRow);
                    if (Index > 0) {
                        playlist_item PrevIndex = (playlist_item)PrimaryPlaylist.Children[Index - 1];
                        TakeIt(PrevIndex);
                    }
                }
            }
        }


        /// <summary>
        /// Shortens the on-air item so it ends GlobalCue seconds from now. For example, TC_OUT
        /// 00:05:00 with 2:00 remaining and a cue of 10 s becomes 00:03:10. The item therefore ends
        /// 10 s later, then the list is recalculated and saved.
        /// </summary>
        public void JumpNext() {
            if (isOffline == false) {
                if (PlayBrainClass.OnAirRow != null && IsPlaying) {
                    int Index = GetIndexByItem(PlayBrainClass.OnAirRow);
                    if (Index < PrimaryPlaylist.Children.Count) {
                        PlayBrainClass.OnAirRow.TC_OUT = PlayBrainClass.OnAirRow.TC_OUT - PublicDownTime + new TimeSpan(0, 0, InitInst.GlobalCue);
                        BeginCalculate();
                        SavePlaylist();
                    }
                }
            }
        }


        /// <summary>
        /// Restarts playback from the given item, or from the first selected one. It stops the
        /// player, clears the current logos, moves the item's start to now and sets it as the cue
        /// row with the take flag for PlayBrain. It also resets the other items and marks every
        /// item above the taken one as played. Unavailable Fix events are flagged to follow on load
        /// instead of being reset. The list is saved even when nothing was found to take.
        /// </summary>
        public void TakeIt(playlist_item SetToPlay = null) {
            if (isOffline == false) {
                playlist_item FindOne = null;

                if (SetToPlay != null) {
                    FindOne = SetToPlay;
                } else {
                    ArrayList Selected = GetSelected();
                    if (Selected.Count > 0) {
                        FindOne = (playlist_item)Selected[0];
                    }
                }



                if (FindOne != null) {
                    StopPlayer(false);

                    int GetIndex = GetIndexByItem(FindOne);

                    InitInst.CGLayers.CurrentLogos = new ArrayList();
                    FindOne.SetStartTime(DateTime.Now);
                    PlayBrainClass.OnAirRow = null;
                    PlayBrainClass.CueRow = FindOne;
                    PlayBrainClass.TakeIt = true;
                    foreach (playlist_item PLItem in PrimaryPlaylist.Children) {
                        if (PLItem.SourceFile == "Fix.plyevent" && PLItem.isAvailable == false) {
                            PLItem.FollowOnListLoad = true;
                        } else {
                            PLItem.Push("");
                        }

                        if (GetIndexByItem(PLItem) < GetIndex) {
                            PLItem.Push("asrun");
                        }
                    }

                    BeginCalculate();
                    StartPlayer();
                }
                SavePlaylist();
            }
        }

        /// <summary>
        /// Returns the selected items in list order, so the first entry is the topmost selection.
        /// </summary>
        private ArrayList GetSelected() {
            ArrayList Selected = new ArrayList();
            foreach (playlist_item PLItem in PrimaryPlaylist.Children) {
                if (PLItem.IsSelected) {
                    Selected.Add(PLItem);
                }
            }
            return Selected;
        }

        private void jumbnext_Click(object sender, RoutedEventArgs e) {
            JumpNext();
        }
        public playlist_item GetSingleSelected() {
            ArrayList GetSelectedItems = GetSelected();

            playlist_item GetFirst = null;
            if (GetSelectedItems.Count > 0) {
                GetFirst = (playlist_item)GetSelectedItems[0];
            }
            return GetFirst;
        }

        /// <summary>
        /// Resets the duration of every selected item, then recalculates once if anything was
        /// selected.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e) {
            bool DoCal = false;
            ArrayList Selected = GetSelected();
            if (Selected.Count > 0) {
                foreach (playlist_item PlItem in Selected) {
                    PlItem.ResetDuration();
                    DoCal = true;
                }
            }

            if (DoCal) {
                BeginCalculate();
            }
        }

        /// <summary>
        /// Builds the positional field list for a new event module. It copies the reference item's
        /// start time so the module is placed at that point, and puts the title in slot 8.
        /// </summary>
        private ArrayList ModuleFields(playlist_item SelIm, string Title) {
            ArrayList Fields = new ArrayList();
            Fields.Add("");
            Fields.Add("00:00:00.000");
            Fields.Add("00:00:00.000");
            Fields.Add(SelIm.StartTime.ToString());
            Fields.Add(SelIm.StartTime.ToString());
            Fields.Add("");
            Fields.Add("True");
            Fields.Add("00:00:00.000");
            Fields.Add(Title);
            Fields.Add("");
            Fields.Add("");
            Fields.Add("");
            Fields.Add("");

            return Fields;
        }

        /// <summary>
        /// The menu handlers below share one pattern: when one selection exists and is available,
        /// they insert an event module at its index, which places the module directly above it, and
        /// then recalculate. This one inserts a Fix.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e) {
            playlist_item SelectedIndex = GetSingleSelected();
            if (SelectedIndex != null) {
                if (SelectedIndex.isAvailable) {
                    int SelectedIndexIt = GetIndexByItem(SelectedIndex);
                    playlist_item FixIt = new playlist_item();

                    PrimaryPlaylist.Children.Insert(SelectedIndexIt, FixIt.PlaylistItem_Create("Fix.plyevent", this, ModuleFields(SelectedIndex, "Fix")));

                    BeginCalculate();
                }
            }
        }

        /// <summary>
        /// Inserts a Wait event above the selected available item.
        /// </summary>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e) {
            playlist_item SelectedIndex = GetSingleSelected();
            if (SelectedIndex != null) {
                if (SelectedIndex.isAvailable) {
                    int SelectedIndexIt = GetIndexByItem(SelectedIndex);

                    playlist_item FixIt = new playlist_item();



                    PrimaryPlaylist.Children.Insert(SelectedIndexIt, FixIt.PlaylistItem_Create("Wait.plyevent", this, ModuleFields(SelectedIndex, "Wait")));


                    BeginCalculate();
                }
            }
        }

        /// <summary>
        /// Inserts a Comment event, which can later be chosen as a GoTo target.
        /// </summary>
        private void MenuItem_Click_3(object sender, RoutedEventArgs e) {
            playlist_item SelectedIndex = GetSingleSelected();
            if (SelectedIndex != null) {
                if (SelectedIndex.isAvailable) {
                    int SelectedIndexIt = GetIndexByItem(SelectedIndex);
                    playlist_item FixIt = new playlist_item();
                    PrimaryPlaylist.Children.Insert(SelectedIndexIt, FixIt.PlaylistItem_Create("Comment.plyevent", this, ModuleFields(SelectedIndex, "Comment")));


                    BeginCalculate();
                }
            }
        }

        /// <summary>
        /// Inserts a GoTo event titled "Not Defined!" until a Comment target is picked by
        /// double-clicking it.
        /// </summary>
        private void MenuItem_Click_4(object sender, RoutedEventArgs e) {
            playlist_item SelectedIndex = GetSingleSelected();
            if (SelectedIndex != null) {
                if (SelectedIndex.isAvailable) {
                    int SelectedIndexIt = GetIndexByItem(SelectedIndex);
                    playlist_item FixIt = new playlist_item();


                    PrimaryPlaylist.Children.Insert(SelectedIndexIt, FixIt.PlaylistItem_Create("GoTo.plyevent", this, ModuleFields(SelectedIndex, "Not Defined!")));


                    BeginCalculate();
                }
            }
        }

        /// <summary>
        /// Inserts a Hold event above the selected available item.
        /// </summary>
        private void MenuItem_Click_6(object sender, RoutedEventArgs e) {
            playlist_item SelectedIndex = GetSingleSelected();
            if (SelectedIndex != null) {
                if (SelectedIndex.isAvailable) {
                    int SelectedIndexIt = GetIndexByItem(SelectedIndex);
                    playlist_item FixIt = new playlist_item();


                    PrimaryPlaylist.Children.Insert(SelectedIndexIt, FixIt.PlaylistItem_Create("Hold.plyevent", this, ModuleFields(SelectedIndex, "Hold")));


                    BeginCalculate();
                }
            }
        }

        /// <summary>
        /// Inserts a Stop event above the selected available item.
        /// </summary>
        private void MenuItem_Click_5(object sender, RoutedEventArgs e) {
            playlist_item SelectedIndex = GetSingleSelected();
            if (SelectedIndex != null) {
                if (SelectedIndex.isAvailable) {
                    int SelectedIndexIt = GetIndexByItem(SelectedIndex);
                    playlist_item FixIt = new playlist_item();
                    PrimaryPlaylist.Children.Insert(SelectedIndexIt, FixIt.PlaylistItem_Create("Stop.plyevent", this, ModuleFields(SelectedIndex, "STOP")));

                    BeginCalculate();
                }
            }
        }
        #endregion

        /// <summary>
        /// Clicking the instance label stops playout and logs the stop.
        /// </summary>
        private void instancelab_MouseUp(object sender, MouseButtonEventArgs e) {
            StopPlayer(true);
        }



        #region "NewMessageBOX"


        /// <summary>
        /// Fills and fades in the message panel and records the mode the buttons will act on. An
        /// empty CustomButton hides the third button.
        /// </summary>
        public void SendMess(string title, string content, string CustomButton, string MessageMode) {
            MSGBMODE = MessageMode;
            NewMessageBoxTitle.Text = title;
            NewMessageBoxContent.Text = content;
            NewMessageBox.Visibility = Visibility.Visible;
            if (CustomButton != "") {
                customlabel.Content = CustomButton;
                custombutton.Visibility = Visibility.Visible;
            } else {
                custombutton.Visibility = Visibility.Collapsed;
            }

            FadeElement(true);
        }

        /// <summary>
        /// On a server error, re-initialises the server connection, restores AppStart and restarts
        /// the start-up polling, so playback resumes through StartUpTimer_Tick once the server
        /// answers. For plugin or file changes, reloads the main file and automations. For
        /// closewithoutsave, sets the unsaved flag and shuts down at once.
        /// </summary>
        private void buttonyes_MouseUp(object sender, MouseButtonEventArgs e) {
            if (MSGBMODE == "videoservererror") {

                FadeElement(false);
                InitInst.InitCasparCG();
                AppStart = true;
                StartUpTimer.Start();
            }
            if (MSGBMODE == "pluginchanged") {

                FadeElement(false);
                InitInst.LoadMainFile();
                InitInst.LoadAutomations(true);


            }
            if (MSGBMODE == "closewithoutsave") {


                IsNotSaved = true;
                ShutDownInfo();

            }

            if (MSGBMODE == "filechanges") {
                FadeElement(false);
                InitInst.LoadMainFile();
                InitInst.LoadAutomations(true);
            }
        }

        /// <summary>
        /// Closes the panel only in the four known modes; any other mode leaves it open.
        /// </summary>
        private void buttonno_MouseUp(object sender, MouseButtonEventArgs e) {
            CloseMeNow();
        }

        public void CloseMeNow() {
            if (MSGBMODE == "closewithoutsave" || MSGBMODE == "filechanges" || MSGBMODE == "pluginchanged" || MSGBMODE == "videoservererror") {
                FadeElement(false);
            }
        }

        /// <summary>
        /// Logs the shutdown, then a short-lived thread posts the shutdown to the dispatcher. The
        /// 500 ms sleep runs on the UI thread inside that posted action, just before
        /// Application.Shutdown.
        /// </summary>
        public void ShutDownInfo() {
            InitInst.LoggingClass.CreateLogEntry("SHUTDOWN", null, true, true);
            ThreadStart ts = () => { Dispatcher.BeginInvoke(new Action(() => { Thread.Sleep(500); Application.Current.Shutdown(); })); };
            Thread delaythread = new Thread(ts);
            delaythread.Start();
        }

        /// <summary>
        /// Runs a new 250 ms opacity storyboard on each call. A fade-out collapses the panel only
        /// when the animation completes, so the panel stays visible while it fades.
        /// </summary>
        private void FadeElement(bool fadein) {
            Storyboard NewStory = new Storyboard();

            TimeSpan durationQuick = TimeSpan.FromMilliseconds(250);

            DoubleAnimation FadeIn = new DoubleAnimation() { From = 0, To = 1, Duration = new Duration(durationQuick) };
            DoubleAnimation FadeOut = new DoubleAnimation() { From = 1, To = 0, Duration = new Duration(durationQuick) };


            if (fadein) {
                Storyboard.SetTargetName(FadeIn, NewMessageBox.Name);
                Storyboard.SetTargetProperty(FadeIn, new PropertyPath("Opacity", 1));
                NewStory.Children.Add(FadeIn);
                NewStory.Begin(NewMessageBox);
            }
            if (!fadein) {
                Storyboard.SetTargetName(FadeOut, NewMessageBox.Name);
                Storyboard.SetTargetProperty(FadeOut, new PropertyPath("Opacity", 0));
                NewStory.Children.Add(FadeOut);
                NewStory.Completed += (object s, EventArgs e) => {
                    NewMessageBox.Visibility = Visibility.Collapsed;
                };
                NewStory.Begin(NewMessageBox);
            }
        }

        /// <summary>
        /// Only a click whose source is the panel itself, meaning its backdrop, closes it. Clicks
        /// on the buttons and texts inside carry other names.
        /// </summary>
        private void NewMessageBox_MouseUp(object sender, MouseButtonEventArgs e) {
            string SelectedItem = "";

            FrameworkElement source = e.Source as FrameworkElement;
            if (source != null) {
                SelectedItem = source.Name;
            }

            if (SelectedItem == "NewMessageBox") {
                FadeElement(false);
            }
        }


        /// <summary>
        /// In closewithoutsave mode, removes the buttons, shows a saving notice, starts a 500 ms
        /// poll and then starts the save. In filechanges mode, re-evaluates every item's layers and
        /// closes the panel.
        /// </summary>
        private void custombutton_MouseUp(object sender, MouseButtonEventArgs e) {
            if (MSGBMODE == "closewithoutsave") {
                buttoninhaber.Children.Clear();
                NewMessageBoxTitle.Text = "Playlist is saving";
                NewMessageBoxContent.Text = "Please wait...";
                NewMessageBoxContent.Margin = new Thickness(40, 60, 40, 40);

                DispatcherTimer CheckCloseAfterSave = new DispatcherTimer();
                CheckCloseAfterSave.Tick += new EventHandler(CheckCloseafterSafe_Tick);
                CheckCloseAfterSave.Interval = new TimeSpan(0, 0, 0, 0, 500);
                CheckCloseAfterSave.Start();
                SavePlaylist();
            }

            if (MSGBMODE == "filechanges") {
                ReIngest();
                FadeElement(false);
            }
        }

        /// <summary>
        /// The timer stops itself and shuts down once the unsaved flag reads false; until then it
        /// keeps polling.
        /// </summary>
        private void CheckCloseafterSafe_Tick(object sender, EventArgs e) {
            if (IsNotSaved == false) {
                ((DispatcherTimer)sender).Stop();
                ShutDownInfo();
            }



        }
        #endregion

        /// <summary>
        /// Restarting the timer on every size change means BeginCalculate runs once, one second
        /// after resizing stops.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {

            _resizeTimer.IsEnabled = true;
            _resizeTimer.Stop();
            _resizeTimer.Start();
        }

        private void _resizeTimer_Tick(object sender, EventArgs e) {
            _resizeTimer.IsEnabled = false;
            BeginCalculate();
        }

        /// <summary>
        /// Removes the logo bullets from selected available items. Bullets are gathered first
        /// because removing them while enumerating the panel would throw.
        /// </summary>
        private void resetlogo_Click(object sender, RoutedEventArgs e) {
            ArrayList resetClips = new ArrayList();

            foreach (playlist_item AllClips in PrimaryPlaylist.Children) {
                if (AllClips.IsSelected && AllClips.isAvailable) {
                    foreach (bullet_logocg Bullet in AllClips.cglogopanel.Children) {
                        if (Bullet.CurrentBulletMode == "logo") {
                            resetClips.Add(Bullet);
                        }
                    }



                }

                foreach (bullet_logocg BVar in resetClips) {
                    AllClips.cglogopanel.Children.Remove(BVar);
                }
            }


        }

        /// <summary>
        /// Same as resetlogo_Click, but for bullets whose mode is "cg".
        /// </summary>
        private void resetcg_Click(object sender, RoutedEventArgs e) {
            ArrayList resetClips = new ArrayList();

            foreach (playlist_item AllClips in PrimaryPlaylist.Children) {
                if (AllClips.IsSelected && AllClips.isAvailable) {
                    foreach (bullet_logocg Bullet in AllClips.cglogopanel.Children) {
                        if (Bullet.CurrentBulletMode == "cg") {
                            resetClips.Add(Bullet);
                        }
                    }



                }

                foreach (bullet_logocg BVar in resetClips) {
                    AllClips.cglogopanel.Children.Remove(BVar);
                }
            }
        }

        /// <summary>
        /// Shows the shuffle notice while left Shift is held. This is the same key
        /// AddOrInsertToPlaylist checks, so the notice matches what the drop will do.
        /// </summary>
        private void PlayListHost_DragOver(object sender, System.Windows.DragEventArgs e) {
            if (Keyboard.IsKeyDown(Key.LeftShift)) {
                Random_Noticifaion.Visibility = Visibility.Visible;
            } else {
                Random_Noticifaion.Visibility = Visibility.Collapsed;
            }
        }




        private void findmissing_Click(object sender, RoutedEventArgs e) {
            FindMissing();
        }

        /// <summary>
        /// Lets the user pick a folder, gathers every file below it recursively, and repoints each
        /// missing item to a file with the same name. The comparison uses == on the file name, so
        /// it is case-sensitive. When several files match, the last one found in traversal order
        /// wins. Timing is recalculated only if some path changed.
        /// </summary>
        private void FindMissing() {
            bool Refresh = false;
            MissingFiles = new ArrayList();
            System.Windows.Forms.FolderBrowserDialog FolderLoader = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = FolderLoader.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK) {
                if (Directory.Exists(FolderLoader.SelectedPath)) {
                    ProcessDirectory(FolderLoader.SelectedPath);

                    foreach (playlist_item PLITEM in PrimaryPlaylist.Children) {
                        if (PLITEM.isMissing == true) {
                            foreach (string Miss in MissingFiles) {

                                try {
                                    if (Path.GetFileName(PLITEM.SourceFile) == Path.GetFileName(Miss)) {

                                        PLITEM.SourceFile = Miss;
                                        Refresh = true;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            if (Refresh) {
                BeginCalculate();
            }
        }

        // Process all files in the directory passed in, recurse on any directories                                                                            // that are found, and process the files they contain.
        private void ProcessDirectory(string targetDirectory) {
            // Process the list of files found in the directory.
            string[] fileEntries = Directory.GetFiles(targetDirectory);
            // Files of a folder are added before its subfolders are visited, so MissingFiles ends
            // up in depth-first order.
            foreach (string fileName in fileEntries)
                ProcessFile(fileName);

            // Recurse into subdirectories of this directory.
            string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
            foreach (string subdirectory in subdirectoryEntries)
                ProcessDirectory(subdirectory);
        }

        /// <summary>
        /// Every file is collected, whatever its type; matching happens later in FindMissing.
        /// </summary>
        private void ProcessFile(string path) {
            MissingFiles.Add(path);
        }

        /// <summary>
        /// The play, stop and jump buttons call the same methods as the menu: take the selection,
        /// stop with a log entry, or shorten the on-air item.
        /// </summary>
        private void playbutton_MouseUp(object sender, MouseButtonEventArgs e) {
            TakeIt(null);
        }

        private void stopbutton_MouseUp(object sender, MouseButtonEventArgs e) {
            StopPlayer(true);
        }

        private void jumpbutton_MouseUp(object sender, MouseButtonEventArgs e) {
            JumpNext();
        }



        #region "Anim"
        private void controlbutton_MouseEnter(object sender, MouseEventArgs e) {
            Image source = (Image)sender;
            AngleNow(source);
        }

        private void controlbutton_MouseLeave(object sender, MouseEventArgs e) {
            Image source = (Image)sender;
            AngleNowBack(source);
        }

        /// <summary>
        /// Tilts the button by -10 degrees around its centre while hovered. AngleNowBack sets the
        /// angle back to 0 around the same centre.
        /// </summary>
        private void AngleNow(Image button) {
            RotateTransform rotate = new RotateTransform(-10);
            rotate.CenterX = button.ActualWidth / 2;
            rotate.CenterY = button.ActualHeight / 2;
            button.RenderTransform = rotate;
        }

        private void AngleNowBack(Image button) {
            RotateTransform rotate = new RotateTransform(0);
            rotate.CenterX = button.ActualWidth / 2;
            rotate.CenterY = button.ActualHeight / 2;
            button.RenderTransform = rotate;
        }
        #endregion

        /// <summary>
        /// Removes missing items that are available or already played, using two passes so the
        /// collection is not changed while it is enumerated, then recalculates.
        /// </summary>
        private void clearmissing_Click(object sender, RoutedEventArgs e) {

            ArrayList RemoveMissingPlayItem = new ArrayList();
            foreach (playlist_item PlayItem in PlayListHost.Children) {
                if ((PlayItem.isAvailable || PlayItem.CurrentState == "ASRUN") && PlayItem.isMissing == true) {
                    RemoveMissingPlayItem.Add(PlayItem);
                }
            }

            foreach (playlist_item PlayItem in RemoveMissingPlayItem) {
                PlayListHost.Children.Remove(PlayItem);
            }


            BeginCalculate();
        }

        /// <summary>
        /// Clicking the clock runs the server check on demand, outside the one-minute cycle; the
        /// failure counting stays in CheckVideoServer_Tick.
        /// </summary>
        private void timelabel_MouseDown(object sender, MouseButtonEventArgs e) {
            VideoServerClass.CheckServer(this);
        }
    }
}
