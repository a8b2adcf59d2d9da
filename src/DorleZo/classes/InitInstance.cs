/*
 * Reads the instance's XML configuration files from the start-up path and turns them into shared
 * settings and WPF menus for the main playlist window. Init stores the paths, window and video
 * server, then LoadAutomations runs LoadMainFile, LoadLogos, LoadCGS, LoadCGItems and LoadCats in
 * that order, with plugin discovery optional, before InitCasparCG reads the video server's config
 * and starts it. The order matters: LoadMainFile sets the DisableLogo and DisableCG flags that
 * LoadLogos and LoadCGS read, and LoadCGItems builds menus from the arrays those two fill. Menu
 * click handlers later apply logo, cg, category and plugin entries to the selected playlist items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;

namespace DorleZo.classes
{
    /// <summary>
    /// Holds per-instance settings and the lists loaded from the configuration files; the lists are
    /// rebuilt, not merged, each time their loader runs.
    /// </summary>
    public class InitInstance
    {
        /// <summary>
        /// Set by Init and copied into LoggingClass and the video server; in LoadMainFile it picks
        /// the ListManager window title instead of the instance title.
        /// </summary>
        public bool isOffline = false;
        public Dictionary<string, string> AppPaths = new Dictionary<string, string>();
        public CGLayer CGLayers = new CGLayer();
        public ArrayList LogoLayers = new ArrayList();
        pythonplug PlugPyth = new pythonplug();
        public Logging LoggingClass = new Logging();
        public int GlobalCue = 3;
        /// <summary>
        /// Defaults for a 50-frame mode; InitCasparCG overwrites both from the configured video
        /// mode, halving GlobalFramesinterlaced for interlaced modes.
        /// </summary>
        public int GlobalFramesinterlaced = 25;
        public int GlobalTotalFrames = 50;
        public bool IsCasparOffline = false;
        public string InstanceName = "";
        /// <summary>
        /// These flags stay strings from dorlezo.config and are compared with "1" or "0":
        /// MailAlert, UseMySql and ChapterSupport turn on only for "1", while DisableLogo and
        /// DisableCG let loading run only for "0", so any other value counts as disabled.
        /// </summary>
        public string MailAlert = "0";
        public string UseMySql = "0";
        public string AutoSave = "0";
        public string ListMode = "0";
        public string DisableLogo = "0";
        public string DisableCG = "0";
        public string ShowControl = "0";
        public string EmergencyPlaylist = "";
        /// <summary>
        /// Copied into VideoServerClass.PLAYCHANNEL by LoadMainFile.
        /// </summary>
        public string PlayChannel = "1";
        public string ChapterSupport = "0";
        /// <summary>
        /// Stays 0 until InitCasparCG reads the tcp controller port.
        /// </summary>
        public int GlobalServerPort = 0;
        /// <summary>
        /// LogoArray and CGArray are null until LoadLogos and LoadCGS run; each element is a
        /// Dictionary&lt;string, string&gt;. Each Cats element is an ArrayList of name, color and
        /// automatch strings.
        /// </summary>
        public ArrayList LogoArray;
        public ArrayList Cats;
        public ArrayList CGArray;
        public MainWindow ParentWindow;
        VideoServer VideoServerClass;

        /// <summary>
        /// Must run before any other method here, since they all read AppPaths, ParentWindow or
        /// VideoServerClass. LoadAutomations swallows its own exceptions, but InitCasparCG does
        /// not, so a missing or malformed casparcg.config throws out of Init.
        /// </summary>
        public void Init(PlayList ParentMainList, VideoServer VideoServerInputter, Dictionary<string, string> AppPathsParent, bool isOfflineer)
        {
            isOffline = isOfflineer;
            LoggingClass.isOffline = isOfflineer;
            AppPaths = AppPathsParent;
            // The dictionary indexer throws KeyNotFoundException if the caller's paths lack
            // "LogPath"; the same holds for "StartUpPath" and "VideoServerPath" used later.
            LoggingClass.LogPath = AppPathsParent["LogPath"];
            ParentWindow = ParentMainList.ParentWindow;
            VideoServerInputter.isOffline = isOfflineer;
            VideoServerClass = VideoServerInputter;
            // Runs before InitCasparCG, so the window title set in LoadMainFile uses InstanceName
            // before the video mode is appended to it.
            LoadAutomations(true);
            InitCasparCG();
        }

        /// <summary>
        /// Reads the DorleZoInstance root of dorlezo.config. Every element and attribute read here
        /// except ChapterSupport is required: a missing one throws NullReferenceException, which
        /// stops LoadAutomations before logos, cgs and categories load.
        /// </summary>
        public void LoadMainFile()
        {
            XmlDocument document = new XmlDocument();
            // The file name is appended directly, so StartUpPath must already end with a path
            // separator.
            document.Load(AppPaths["StartUpPath"] + "dorlezo.config");
            InstanceName = document.SelectSingleNode("DorleZoInstance")["InstanceName"].InnerText.ToString();
            EmergencyPlaylist = document.SelectSingleNode("DorleZoInstance")["EmergencyPlaylist"].InnerText.ToString();
            MailAlert = document.SelectSingleNode("DorleZoInstance").Attributes["MailAlert"].Value.ToString();
            UseMySql = document.SelectSingleNode("DorleZoInstance").Attributes["UseMySql"].Value.ToString();
            AutoSave = document.SelectSingleNode("DorleZoInstance").Attributes["AutoSave"].Value.ToString();
            ListMode = document.SelectSingleNode("DorleZoInstance").Attributes["ListMode"].Value.ToString();
            DisableLogo = document.SelectSingleNode("DorleZoInstance").Attributes["DisableLogo"].Value.ToString();
            DisableCG = document.SelectSingleNode("DorleZoInstance").Attributes["DisableCG"].Value.ToString();
            ShowControl = document.SelectSingleNode("DorleZoInstance").Attributes["ShowControl"].Value.ToString();
            PlayChannel = document.SelectSingleNode("DorleZoInstance").Attributes["PlayChannel"].Value.ToString();



            // ChapterSupport is optional; when the attribute is absent the field keeps its current
            // value rather than being reset.
            if (document.SelectSingleNode("DorleZoInstance").Attributes["ChapterSupport"] != null)
            {
                ChapterSupport = document.SelectSingleNode("DorleZoInstance").Attributes["ChapterSupport"].Value.ToString();
            }


            // Keeps the window's chapter checkbox in step with the loaded setting on every reload.
            if (ChapterSupport == "1")
            {
                ParentWindow.chaptersup.IsChecked = true;
            } else
            {
                ParentWindow.chaptersup.IsChecked = false;
            }

            VideoServerClass.PLAYCHANNEL = PlayChannel;
            // Failures while building the title are ignored, leaving the previous title in place.
            try
            {
                if (isOffline)
                {
                    string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    ParentWindow.Title = System.Windows.Application.ResourceAssembly.GetName().Name + " ListManager V" + version;
                } else
                {
                    string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // Online titles read as assembly name, " V", the version, " | " and the
                    // instance name.
                    ParentWindow.Title = System.Windows.Application.ResourceAssembly.GetName().Name + " V" + version + " | " + InstanceName;
                }
            } catch
            {

            }




            // Cleared first so that a reload with MailAlert off, or a failed read, leaves mail
            // alerts disabled instead of keeping options from an earlier load.
            LoggingClass.MailServerOptions = null;
            if (MailAlert == "1")
            {
                try
                {
                    // smtp_password is stored base64-encoded; invalid base64 makes
                    // FromBase64String throw FormatException, which the catch below turns into no
                    // mail options. The bytes are then read as UTF-8.
                    byte[] data = System.Convert.FromBase64String(document.SelectSingleNode("DorleZoInstance")["smtp_password"].InnerText.ToString());
                    LoggingClass.MailServerOptions = new Dictionary<string, string>();
                    LoggingClass.MailServerOptions.Add("instance", InstanceName);
                    LoggingClass.MailServerOptions.Add("mailto", document.SelectSingleNode("DorleZoInstance")["mailto"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("frommail", document.SelectSingleNode("DorleZoInstance")["frommail"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("smtp_server", document.SelectSingleNode("DorleZoInstance")["smtp_server"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("smtp_username", document.SelectSingleNode("DorleZoInstance")["smtp_username"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("smtp_password", Encoding.UTF8.GetString(data));
                    LoggingClass.MailServerOptions.Add("smtp_port", document.SelectSingleNode("DorleZoInstance")["smtp_port"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("smtp_ssl", document.SelectSingleNode("DorleZoInstance")["smtp_ssl"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("msg_videoerver", document.SelectSingleNode("DorleZoInstance")["msg_videoerver"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("msg_stop", document.SelectSingleNode("DorleZoInstance")["msg_stop"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("msg_shutdown", document.SelectSingleNode("DorleZoInstance")["msg_shutdown"].InnerText.ToString());
                    LoggingClass.MailServerOptions.Add("msg_emergencyloaded", document.SelectSingleNode("DorleZoInstance")["msg_emergencyloaded"].InnerText.ToString());
                }
                catch
                {
                    // Discards a partly filled dictionary so logging never sees an incomplete set
                    // of mail keys.
                    LoggingClass.MailServerOptions = null;
                }
            }

            // Same reset pattern as the mail options: database logging is off unless every step
            // below succeeds.
            LoggingClass.ConnectionString = "";
            LoggingClass.MySQLOptions = null;
            if (UseMySql == "1")
            {

                try
                {

                    byte[] data = System.Convert.FromBase64String(document.SelectSingleNode("DorleZoInstance")["mysql_password"].InnerText.ToString());

                    LoggingClass.MySQLOptions = new Dictionary<string, string>();
                    LoggingClass.MySQLOptions.Add("mysql_server", document.SelectSingleNode("DorleZoInstance")["mysql_server"].InnerText.ToString());
                    LoggingClass.MySQLOptions.Add("mysql_database", document.SelectSingleNode("DorleZoInstance")["mysql_database"].InnerText.ToString());
                    LoggingClass.MySQLOptions.Add("mysql_tablename", document.SelectSingleNode("DorleZoInstance")["mysql_tablename"].InnerText.ToString());
                    LoggingClass.MySQLOptions.Add("mysql_port", document.SelectSingleNode("DorleZoInstance")["mysql_port"].InnerText.ToString());
                    LoggingClass.MySQLOptions.Add("mysql_username", document.SelectSingleNode("DorleZoInstance")["mysql_username"].InnerText.ToString());
                    LoggingClass.MySQLOptions.Add("mysql_password", Encoding.UTF8.GetString(data));
                    LoggingClass.MySQLOptions.Add("mysql_sslmode", document.SelectSingleNode("DorleZoInstance")["mysql_sslmode"].InnerText.ToString());

                    // Builds a semicolon-separated key=value string, e.g.
                    // server=S;database=D;port=P;username=U;password=W;SslMode=M; with the values
                    // inserted as read.
                    LoggingClass.ConnectionString = "server=" + LoggingClass.MySQLOptions["mysql_server"] + ";" +
                            "database=" + LoggingClass.MySQLOptions["mysql_database"] + ";" +
                            "port=" + LoggingClass.MySQLOptions["mysql_port"] + ";" +
                            "username=" + LoggingClass.MySQLOptions["mysql_username"] + ";" +
                            "password=" + LoggingClass.MySQLOptions["mysql_password"] + ";" +
                            "SslMode=" + LoggingClass.MySQLOptions["mysql_sslmode"] + ";";

                    // Receives the offline flag; any exception it throws is caught below and also
                    // clears the connection string and options.
                    LoggingClass.CheckIfTableExist(isOffline);
                } catch
                {
                    LoggingClass.ConnectionString = "";
                    LoggingClass.MySQLOptions = null;
                }
            }



        } 

        /// <summary>
        /// Rebuilds Cats from the optional cats.xml and then rebuilds the category context menu. A
        /// missing file gives an empty list; a parse error or missing attribute stops reading but
        /// keeps the entries read before it. The menu is built in every case.
        /// </summary>
        public void LoadCats()
        {
            Cats = new ArrayList();
            String CatsFile = AppPaths["StartUpPath"] + "cats.xml";
            MenuItem MenuEntry;
            Image MenuIcon;


            if (System.IO.File.Exists(CatsFile))
            {
                try
                {
                    XmlDocument myxmlsettings = new XmlDocument();
                    myxmlsettings.Load(CatsFile);
                    XmlNode CatNods = myxmlsettings.SelectSingleNode("Categories");
                    // Every child of Categories must carry name, color and automatch attributes;
                    // the first one that does not ends reading through the catch.
                    foreach (XmlNode CatNod in CatNods)
                    {
                        ArrayList Entry = new ArrayList();
                        // Positions matter: index 0 is name, 1 is color, 2 is automatch, and the
                        // menu tags below use 0 and 1.
                        Entry.Add(CatNod.Attributes["name"].Value);
                        Entry.Add(CatNod.Attributes["color"].Value);
                        Entry.Add(CatNod.Attributes["automatch"].Value);
                        Cats.Add(Entry);
                    }
                }
                catch { }
            }


            // Cleared first so repeated calls do not duplicate entries.
            ParentWindow.MainPlaylist.catmenu.Items.Clear();
            MenuEntry = new MenuItem();
            MenuIcon = new Image();
            MenuIcon.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-price-tag-48.png") as ImageSource;
            MenuEntry.Icon = MenuIcon;
            MenuEntry.Click += new RoutedEventHandler(Click_CatLabel);
            // The empty name and color tag makes this entry clear the category label on the
            // selected items.
            MenuEntry.Tag = new string[2] {"","" };
            MenuEntry.Header = "Clear Cats";
            ParentWindow.MainPlaylist.catmenu.Items.Add(MenuEntry);

            foreach (ArrayList cat in Cats)
            {
                MenuEntry = new MenuItem();
                MenuIcon = new Image();
                MenuIcon.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-price-tag-48.png") as ImageSource;
                MenuEntry.Icon = MenuIcon;
                MenuEntry.Click += new RoutedEventHandler(Click_CatLabel);
                MenuEntry.Tag = new string[2] { cat[0].ToString(),cat[1].ToString() };
                MenuEntry.Header = cat[0].ToString();
                ParentWindow.MainPlaylist.catmenu.Items.Add(MenuEntry);
            }



        }

        /// <summary>
        /// Applies the clicked category's name and color from the menu tag to every selected
        /// playlist item that is available; unlike the logo and cg handlers, on-air items are not
        /// changed.
        /// </summary>
        private void Click_CatLabel(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;
            foreach (playlist_item item in ParentWindow.MainPlaylist.PrimaryPlaylist.Children)
            {
                if (item.IsSelected && item.isAvailable)
                {
                    string[] tag = (string[])obj.Tag;
                    item.SetCatLabel(tag[0], tag[1]);
                }
            }


        }

        /// <summary>
        /// Runs the loaders in dependency order inside one try, so the first exception skips all
        /// remaining steps with no report. With PluginToo false, the plugin menus keep their
        /// current entries.
        /// </summary>
        public void LoadAutomations(bool PluginToo)
        {
            try
            {
                LoadMainFile();

                LoadLogos();
                LoadCGS();
                LoadCGItems();
                LoadCats();
                if (PluginToo)
                {
                    LoadAllPlugins();
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Rebuilds the cg and logo context menus from CGArray and LogoArray, tagging each entry
        /// with its index string so the click handlers can find the matching dictionary. Both
        /// arrays must be non-null; after LoadLogos and LoadCGS they are at least empty lists, even
        /// when disabled.
        /// </summary>
        public void LoadCGItems()
        {
            ParentWindow.MainPlaylist.cgmenu.Items.Clear();
            foreach (Dictionary<string, string> cgi in CGArray)
            {
                MenuItem MenuEntry = new MenuItem();
                Image MenuIcon = new Image();
                MenuIcon.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-venn-diagram-48.png") as ImageSource;
                MenuEntry.Icon = MenuIcon;
                MenuEntry.Click += new RoutedEventHandler(Click_CGItem);
                MenuEntry.Tag = cgi["CGIndex"];
                MenuEntry.Header = cgi["CGName"];
                ParentWindow.MainPlaylist.cgmenu.Items.Add(MenuEntry);
            }

            ParentWindow.MainPlaylist.logomenu.Items.Clear();
            foreach (Dictionary<string, string> cgi in LogoArray)
            {
                MenuItem MenuEntry = new MenuItem();
                Image MenuIcon = new Image();
                MenuIcon.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-sheets-48.png") as ImageSource;
                MenuEntry.Icon = MenuIcon;
                MenuEntry.Click += new RoutedEventHandler(Click_LogoItem);
                MenuEntry.Tag = cgi["LogoIndex"];
                MenuEntry.Header = cgi["LogoName"];
                ParentWindow.MainPlaylist.logomenu.Items.Add(MenuEntry);

            }
        }

        /// <summary>
        /// Adds the clicked logo as a bullet to each selected item that is either available or on
        /// air, skipping items that already hold that logo. On-air items also get the logo played
        /// at once. SortBullets then runs for every item in the playlist, not only the changed
        /// ones.
        /// </summary>
        private void Click_LogoItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;

            foreach (playlist_item item in ParentWindow.MainPlaylist.PrimaryPlaylist.Children)
            {
                bool willwork = false;
                if (item.IsSelected && item.isAvailable)
                {
                    willwork = true;
                }
                if (item.IsSelected && item.CurrentState == "ONAIR")
                {
                    willwork = true;
                }
                if (willwork)
                {

                    // passer stays true only when no existing logo bullet has this index, so one
                    // logo is never added twice to the same item.
                    bool passer = true;
                    foreach (bullet_logocg Bullet in item.cglogopanel.Children)
                    {
                        if (Bullet.CurrentBulletMode == "logo" && Bullet.LogoID.ToString() == obj.Tag.ToString())
                        {
                            passer = false;
                        }
                    }

                    if (passer)
                    {
                        // Matches by LogoIndex, which LoadLogos sets to the entry's position in
                        // logo.xml; the menu tags are rebuilt from the same array, so both agree
                        // after each reload.
                        foreach (Dictionary<string, string> cgi in LogoArray)
                        {
                            if (cgi["LogoIndex"] == obj.Tag.ToString())
                            {

                                bullet_logocg NewBullet = new bullet_logocg();
                                // Convert.ToInt32 throws FormatException if LogoIndex or LogoDelay
                                // is not an integer string.
                                NewBullet.InitBullet("logo", cgi["LogoName"], Convert.ToInt32(cgi["LogoIndex"]), Convert.ToInt32(cgi["LogoDelay"]), null, item);
                                item.cglogopanel.Children.Add(NewBullet);

                                // The item is already known to be selected, so this fires only for
                                // the on-air case, not for items that are merely available.
                                if (item.IsSelected && item.CurrentState == "ONAIR")
                                {
                                    CGLayers.PlayLogoByID(this, item, ParentWindow.MainPlaylist.VideoServerClass, "play", false);
                                }
                            }
                        }
                    }


                }
                SortBullets(item);
            }


        }

        /// <summary>
        /// Reorders an item's bullets so all logo bullets come first and all cg bullets follow,
        /// each group keeping its relative order. Example: [cg A, logo B, cg C, logo D] becomes
        /// [logo B, logo D, cg A, cg C]. Bullets whose mode is neither "logo" nor "cg" are not
        /// re-added.
        /// </summary>
        private void SortBullets(playlist_item item)
        {
            ArrayList LogoList = new ArrayList();
            ArrayList CgList = new ArrayList();


            foreach (bullet_logocg Bullet in item.cglogopanel.Children)
            {
                if (Bullet.CurrentBulletMode == "logo")
                {
                    LogoList.Add(Bullet);
                }
            }

            foreach (bullet_logocg Bullet in item.cglogopanel.Children)
            {
                if (Bullet.CurrentBulletMode == "cg")
                {
                    CgList.Add(Bullet);
                }
            }
            // The panel must be emptied before re-adding, because WPF throws when an element that
            // already has a parent panel is added again.
            item.cglogopanel.Children.Clear();
            foreach (bullet_logocg Bullet in LogoList)
            {
                item.cglogopanel.Children.Add(Bullet);
            }
            foreach (bullet_logocg Bullet in CgList)
            {
                item.cglogopanel.Children.Add(Bullet);
            }
            LogoList.Clear();
            CgList.Clear();
        }

        /// <summary>
        /// Same targeting and duplicate check as Click_LogoItem, keyed on CGID, but the new cg
        /// bullet is neither played at once nor sorted.
        /// </summary>
        private void Click_CGItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;

            foreach(playlist_item item in ParentWindow.MainPlaylist.PrimaryPlaylist.Children)
            {
                bool willwork = false;
                if (item.IsSelected && item.isAvailable)
                {
                    willwork = true;
                }
                if (item.IsSelected && item.CurrentState == "ONAIR")
                {
                    willwork = true;
                }
                if (willwork)
                {

                    bool passer = true;
                    foreach (bullet_logocg Bullet in item.cglogopanel.Children)
                    {
                        if (Bullet.CurrentBulletMode == "cg" && Bullet.CGID.ToString() == obj.Tag.ToString())
                        {
                            passer = false;
                        }
                    }

                    if (passer)
                    {
                        foreach (Dictionary<string, string> cgi in CGArray)
                        {
                            if (cgi["CGIndex"] == obj.Tag.ToString())
                            {
                                
                                bullet_logocg NewBullet = new bullet_logocg();
                                // InitBullet reads these by position: index, layer, up time, down
                                // time, duration, post URL, URI, mix; changing the order changes
                                // what the bullet uses.
                                ArrayList CGValues = new ArrayList();
                                CGValues.Add(cgi["CGIndex"]);
                                CGValues.Add(cgi["CGLayer"]);
                                CGValues.Add(cgi["CGUpTime"]);
                                CGValues.Add(cgi["CGDowntime"]);
                                CGValues.Add(cgi["CGDuration"]);
                                CGValues.Add(cgi["PostURL"]);
                                CGValues.Add(cgi["CGUri"]);
                                CGValues.Add(cgi["CGMix"]);
                                // cg bullets get a delay of 0; the timings travel in CGValues
                                // instead.
                                NewBullet.InitBullet("cg", cgi["CGName"], Convert.ToInt32(cgi["CGIndex"]), 0, CGValues, item);
                                item.cglogopanel.Children.Add(NewBullet);
                            }
                        }
                    }


                }
            }


        }

        /// <summary>
        /// Clears both plugin menus, checks for the bundled python.exe by running it with
        /// --version, and, if it printed anything, adds a run entry and an edit entry for each .py
        /// file in the plugins folder. If python.exe cannot be started, Process.Start throws and
        /// the menus stay empty.
        /// </summary>
        public void LoadAllPlugins()
        {
            ParentWindow.MainPlaylist.pluginmenu.Items.Clear();
            ParentWindow.eidplugin.Items.Clear();
            String appfolder = AppPaths["StartUpPath"] + "plugins\\";

            
            bool pythonfound = false;

            Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.FileName = AppPaths["StartUpPath"] + "python\\python.exe";
            p.StartInfo.Arguments = "--version";
            p.Start();
            
            // Standard output is read to the end before waiting, since waiting first could block
            // when the child fills the pipe buffer.
            string output = p.StandardOutput.ReadToEnd();
            // Waits at most 30 seconds; only non-empty standard output counts as finding python.
            p.WaitForExit(30000);
            p.Close();
            if (output != "")
            {
                pythonfound = true;
            }

            if (pythonfound)
            {
                // Searches only the top level of the plugins folder; a missing folder throws
                // DirectoryNotFoundException.
                string[] files = Directory.GetFiles(appfolder, "*.py");
                foreach (string PY in files)
                {
                    MenuItem MenuEntry = new MenuItem();
                    Image MenuIcon = new Image();
                    MenuIcon.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-plugin-48.png") as ImageSource;
                    MenuEntry.Icon = MenuIcon;
                    MenuEntry.Click += new RoutedEventHandler(Click_PluginItem);
                    // The full path is the tag, so Click_PluginItem can check the extension and
                    // pass the file on.
                    MenuEntry.Tag = PY;
                    MenuEntry.ToolTip = PY;
                    MenuEntry.Header = Path.GetFileNameWithoutExtension(PY);
                    ParentWindow.MainPlaylist.pluginmenu.Items.Add(MenuEntry);

                    MenuItem EditMenuEntry = new MenuItem();
                    Image EditMenuIcon = new Image();
                    EditMenuIcon.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-design-48.png") as ImageSource;
                    EditMenuEntry.Icon = EditMenuIcon;
                    EditMenuEntry.Click += new RoutedEventHandler(Click_EditPluginItem);
                    EditMenuEntry.Tag = PY;
                    EditMenuEntry.Header = Path.GetFileNameWithoutExtension(PY);
                    ParentWindow.eidplugin.Items.Add(EditMenuEntry);
                }
            }

        }

        /// <summary>
        /// Opens the plugin file in the bundled editor under the start-up path and, when the editor
        /// exits, asks through the playlist whether to reload plugins.
        /// </summary>
        private void Click_EditPluginItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;
            // The tag is read on the UI thread before Task.Run, because WPF controls may only be
            // accessed from the thread that created them.
            string MyFile = obj.Tag.ToString();
            Task.Run(() =>
            {
                ProcessStartInfo EditorStart = new ProcessStartInfo();
                EditorStart.FileName = AppPaths["StartUpPath"] + "notepad++\\notepad++.exe";
                // The path is quoted so file names with spaces arrive as one argument.
                EditorStart.Arguments = "\"" + MyFile + "\" -nosession";
                Process myProcess = Process.Start(EditorStart);
                // Exited is raised only when EnableRaisingEvents is true.
                myProcess.EnableRaisingEvents = true;
                myProcess.Exited += new EventHandler(myProcess_Exited);
            }
                );
        }

        /// <summary>
        /// Exited is raised on a worker thread, so the prompt is marshalled to the window's
        /// dispatcher; the process handle is closed first, and any dispatch failure is ignored.
        /// </summary>
        void myProcess_Exited(object sender, EventArgs e)
        {
            ((Process)sender).Close();
            try
            {
                ParentWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ParentWindow.MainPlaylist.SendMess("Plugin changed!", "The plugin was changed. Do you want to reload the plugin to make it available in DorleZo?", "", "pluginchanged");
                }));
            } catch { }
        }

        /// <summary>
        /// Inserts the clicked plugin into the main playlist and starts ingesting the new entries.
        /// With one available selected item, the plugin goes at that item's index and takes its
        /// start time; otherwise it is appended and the start time is the current time.
        /// </summary>
        private void Click_PluginItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;
            playlist_item fitem = ParentWindow.MainPlaylist.GetSingleSelected();
            int selindex = 0;
            string ButtonStartTime = DateTime.Now.ToString();
            if (fitem != null)
            {
                ButtonStartTime = fitem.StartTime.ToString();
                selindex = ParentWindow.MainPlaylist.GetIndexByItem(fitem);
            }
            // Thirteen positional metadata values in the same layout as LoadByString: uid, in,
            // out, start, end, an empty slot, module ("True" here), duration, title (the menu
            // header), logo, cg, plugin option and categories.
            ArrayList meta = new ArrayList();
            meta.Add("");
            meta.Add("00:00:00.000");
            meta.Add("00:00:00.000");
            meta.Add(ButtonStartTime);
            meta.Add(ButtonStartTime);
            meta.Add("");
            meta.Add("True");
            meta.Add("00:00:00.000");
            meta.Add(obj.Header);
            meta.Add("");
            meta.Add("");
            meta.Add("");
            meta.Add("");
            ArrayList uids = new ArrayList();
            playlist_item ite = new playlist_item();
            // A selected item that is not available falls through to the append branch, as does
            // having no single selection.
            if (fitem != null && fitem.isAvailable)
            {

                if (System.IO.Path.GetExtension(obj.Tag.ToString()) == ".py")
                {
                    // .py files go through InsertPYFile, which receives the uid list and returns
                    // an index; other files are created here as a single item.
                    selindex = ParentWindow.MainPlaylist.InsertPYFile(selindex, obj.Tag.ToString(), uids, true, true);
                }
                else
                {
                    ite = ite.PlaylistItem_Create(obj.Tag.ToString(), ParentWindow.MainPlaylist, meta);
                    ParentWindow.MainPlaylist.PrimaryPlaylist.Children.Insert(selindex, ite);
                }


            }
            else
            {
                if (System.IO.Path.GetExtension(obj.Tag.ToString()) == ".py")
                {
                    selindex = ParentWindow.MainPlaylist.InsertPYFile(-1, obj.Tag.ToString(), uids, true, true);
                } else
                {
                    ite = ite.PlaylistItem_Create(obj.Tag.ToString(), ParentWindow.MainPlaylist, meta);
                    ParentWindow.MainPlaylist.PrimaryPlaylist.Children.Add(ite);
                    // The new item's unique id and source file are queued for ingest as a
                    // two-element array.
                    string[] uiditm = new string[2] { ite.UniqueID, ite.SourceFile };
                    uids.Add(uiditm);
                }
            }

            // The ingest total grows by the number of queued uids before the ingest starts at step
            // 0.
            ParentWindow.MainPlaylist.IngestMaxFiles += uids.Count;

            ParentWindow.MainPlaylist.IngestingProcess(0, true);
            ParentWindow.MainPlaylist.DoIngestList(uids);
        }


        /// <summary>
        /// Rebuilds LogoArray from cg\logo.xml when DisableLogo is "0"; otherwise it stays empty.
        /// Each Logo element becomes a string dictionary whose LogoIndex is its position, the first
        /// being "0". A missing file or missing child element throws and leaves the array partly
        /// filled.
        /// </summary>
        public void LoadLogos()
        {
            LogoArray = new ArrayList();
            if (DisableLogo == "0")
            {
                int Index = 0;
                XElement Root = XElement.Load(AppPaths["StartUpPath"] + "cg\\logo.xml");
                IEnumerable<XElement> Nodes = Root.Elements("Logo");
                foreach (XElement Node in Nodes)
                {
                    Dictionary<string, string> Entry = new Dictionary<string, string>();
                    Entry.Add("LogoIndex", Index.ToString());
                    Entry.Add("LogoName", Node.Element("LogoName").Value.ToString());
                    Entry.Add("LogoUri", Node.Element("LogoUri").Value.ToString());
                    Entry.Add("LogoDelay", Node.Element("LogoDelay").Value.ToString());
                    Entry.Add("LogoMix", Node.Element("LogoMix").Value.ToString());
                    Entry.Add("AutoOn", Node.Element("AutoOn").Value.ToString());
                    Entry.Add("AutoOff", Node.Element("AutoOff").Value.ToString());
                    Entry.Add("PlayLayer", Node.Element("PlayLayer").Value.ToString());
                    LogoArray.Add(Entry);
                    Index += 1;
                }
            }
           
        }



        /// <summary>
        /// Rebuilds CGArray from cg\cg.xml when DisableCG is "0", in the same way as LoadLogos;
        /// CGIndex is the element's position, and every listed child element is required.
        /// </summary>
        public void LoadCGS()
        {
            CGArray = new ArrayList();
            if (DisableCG == "0")
            {
                int Index = 0;
                XElement Root = XElement.Load(AppPaths["StartUpPath"] + "cg\\cg.xml");
                IEnumerable<XElement> Nodes = Root.Elements("CG");
                foreach (XElement Node in Nodes)
                {
                    Dictionary<string, string> Entry = new Dictionary<string, string>();
                    Entry.Add("CGIndex", Index.ToString());
                    Entry.Add("CGName", Node.Element("CGName").Value.ToString());
                    Entry.Add("CGUri", Node.Element("CGUri").Value.ToString());
                    Entry.Add("CGUpTime", Node.Element("CGUpTime").Value.ToString());
                    Entry.Add("CGDowntime", Node.Element("CGDowntime").Value.ToString());
                    Entry.Add("CGDuration", Node.Element("CGDuration").Value.ToString());
                    Entry.Add("CGMix", Node.Element("CGMix").Value.ToString());
                    Entry.Add("PostURL", Node.Element("PostURL").Value.ToString());
                    Entry.Add("CGLayer", Node.Element("CGLayer").Value.ToString());
                    Entry.Add("AutoOn", Node.Element("AutoOn").Value.ToString());
                    Entry.Add("AutoOff", Node.Element("AutoOff").Value.ToString());
                    CGArray.Add(Entry);
                    Index += 1;
                }
            }
          

        }


        /// <summary>
        /// Reads the first channel's video mode and the tcp controller port from casparcg.config,
        /// sets the frame counts and port, and starts the video server on loopback. The mode must
        /// end in four digits giving the rate times 100, or Substring or Convert throws.
        /// </summary>
        public void InitCasparCG()
        {

            XmlDocument document = new XmlDocument();
            document.Load(AppPaths["VideoServerPath"] + "casparcg.config");
            XmlNode modenode = document.SelectSingleNode("configuration").SelectSingleNode("channels").SelectSingleNode("channel").SelectSingleNode("video-mode");
            string VideoMode = modenode.InnerText;
            string Interlace = "";
            // Any lowercase "i" anywhere in the mode string counts as interlaced.
            bool interlaced = VideoMode.Contains("i");
            // Example "1080i5000": the last four digits give 5000 / 100.0 = 50.0, so
            // GlobalTotalFrames is 50; the "i" halves it, so GlobalFramesinterlaced is 25.
            // "720p5994" gives 59.94, rounded to 60, and both fields become 60.
            Double FrameRate = Convert.ToInt32(VideoMode.Substring(VideoMode.Length - 4)) / 100.0;
            FrameRate = Math.Round(FrameRate);
            GlobalTotalFrames = Convert.ToInt32(FrameRate);


            if (interlaced)
            {
                FrameRate = FrameRate / 2;
            }

            GlobalFramesinterlaced = Convert.ToInt32(FrameRate);

            if (interlaced)
            {
                Interlace = "i";
            }

            // Appends the mode and an extra "i" for interlaced, e.g. " | 1080i5000i"; the window
            // title was already set by LoadMainFile, so it does not show this suffix.
            InstanceName = InstanceName + " | " + VideoMode + Interlace;
            XmlNode portnode = document.SelectSingleNode("configuration").SelectSingleNode("controllers").SelectSingleNode("tcp").SelectSingleNode("port");
            int Port = Convert.ToInt32(portnode.InnerText);
            GlobalServerPort = Port;
            string ServerPath = AppPaths["VideoServerPath"] + "casparcg.exe";
            // The server is always started and addressed on the local machine.
            string ServerIP = "127.0.0.1";
            VideoServerClass.StartUpServer(ServerPath, ServerIP, Port, LoggingClass, ParentWindow.MainPlaylist);
        }

        /// <summary>
        /// Rebuilds a playlist item from saved string fields, packing them into the same
        /// thirteen-slot metadata layout that Click_PluginItem uses; slot 5 is always empty.
        /// </summary>
        public playlist_item LoadByString(string ply_uid, string ply_in, string ply_out, string ply_start, string ply_end, string state, string ply_module, string ply_oduration, string ply_title, string ply_path, PlayList PlayListForm, string ply_logo, string ply_cg, string ply_pluginoption, string ply_cats)
        {
            ArrayList meta = new ArrayList();
            meta.Add(ply_uid);
            meta.Add(ply_in);
            meta.Add(ply_out);
            meta.Add(ply_start);
            meta.Add(ply_end);
            meta.Add("");
            meta.Add(ply_module);
            meta.Add(ply_oduration);
            meta.Add(ply_title);
            meta.Add(ply_logo);
            meta.Add(ply_cg);
            meta.Add(ply_pluginoption);
            meta.Add(ply_cats);
            playlist_item ite = new playlist_item();
            return ite.PlaylistItem_Create(ply_path, PlayListForm,meta);
        }

    }
}
