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
    public class InitInstance
    {
        public bool isOffline = false;
        public Dictionary<string, string> AppPaths = new Dictionary<string, string>();
        public CGLayer CGLayers = new CGLayer();
        public ArrayList LogoLayers = new ArrayList();
        pythonplug PlugPyth = new pythonplug();
        public Logging LoggingClass = new Logging();
        public int GlobalCue = 3;
        public int GlobalFramesinterlaced = 25;
        public int GlobalTotalFrames = 50;
        public bool IsCasparOffline = false;
        public string InstanceName = "";
        public string MailAlert = "0";
        public string UseMySql = "0";
        public string AutoSave = "0";
        public string ListMode = "0";
        public string DisableLogo = "0";
        public string DisableCG = "0";
        public string ShowControl = "0";
        public string EmergencyPlaylist = "";
        public string PlayChannel = "1";
        public string ChapterSupport = "0";
        public int GlobalServerPort = 0;
        public ArrayList LogoArray;
        public ArrayList Cats;
        public ArrayList CGArray;
        public MainWindow ParentWindow1;
        VideoServer VideoServerClass;

        public void Init(PlayList ParentMainList, VideoServer VideoServerInputter, Dictionary<string, string> AppPathsParent, bool isOfflineer)
        {
            isOffline = isOfflineer;
            LoggingClass.isOffline = isOfflineer;
            AppPaths = AppPathsParent;
            LoggingClass.LogPath = AppPathsParent["LogPath"];
            ParentWindow1 = ParentMainList.ParentWindow;
            VideoServerInputter.isOffline = isOfflineer;
            VideoServerClass = VideoServerInputter;
            LoadAutomations(true);
            InitCasparCG();
        }

        public void LoadMainFile()
        {
            XmlDocument document = new XmlDocument();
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



            if (document.SelectSingleNode("DorleZoInstance").Attributes["ChapterSupport"] != null)
            {
                ChapterSupport = document.SelectSingleNode("DorleZoInstance").Attributes["ChapterSupport"].Value.ToString();
            }


            if (ChapterSupport == "1")
            {
                ParentWindow1.chaptersup.IsChecked = true;
            } else
            {
                ParentWindow1.chaptersup.IsChecked = false;
            }

            VideoServerClass.PLAYCHANNEL = PlayChannel;
            try
            {
                if (isOffline)
                {
                    string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    ParentWindow1.Title = System.Windows.Application.ResourceAssembly.GetName().Name + " ListManager V" + version;
                } else
                {
                    string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    ParentWindow1.Title = System.Windows.Application.ResourceAssembly.GetName().Name + " V" + version + " | " + InstanceName;
                }
            } catch
            {

            }




            LoggingClass.MailServerOptions = null;
            if (MailAlert == "1")
            {
                try
                {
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
                    LoggingClass.MailServerOptions = null;
                }
            }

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

                    LoggingClass.ConnectionString = "server=" + LoggingClass.MySQLOptions["mysql_server"] + ";" +
                            "database=" + LoggingClass.MySQLOptions["mysql_database"] + ";" +
                            "port=" + LoggingClass.MySQLOptions["mysql_port"] + ";" +
                            "username=" + LoggingClass.MySQLOptions["mysql_username"] + ";" +
                            "password=" + LoggingClass.MySQLOptions["mysql_password"] + ";" +
                            "SslMode=" + LoggingClass.MySQLOptions["mysql_sslmode"] + ";";

                    LoggingClass.CheckIfTableExist(isOffline);
                } catch
                {
                    LoggingClass.ConnectionString = "";
                    LoggingClass.MySQLOptions = null;
                }
            }



        } 

        public void LoadCats()
        {
            Cats = new ArrayList();
            String Imp1 = AppPaths["StartUpPath"] + "cats.xml";
            MenuItem Imp2;
            Image Imp3;


            if (System.IO.File.Exists(Imp1))
            {
                try
                {
                    XmlDocument myxmlsettings = new XmlDocument();
                    myxmlsettings.Load(Imp1);
                    XmlNode CatNods = myxmlsettings.SelectSingleNode("Categories");
                    foreach (XmlNode CatNod in CatNods)
                    {
                        ArrayList loger = new ArrayList();
                        loger.Add(CatNod.Attributes["name"].Value);
                        loger.Add(CatNod.Attributes["color"].Value);
                        loger.Add(CatNod.Attributes["automatch"].Value);
                        Cats.Add(loger);
                    }
                }
                catch { }
            }


            ParentWindow1.MainPlaylist.catmenu.Items.Clear();
            Imp2 = new MenuItem();
            Imp3 = new Image();
            Imp3.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-price-tag-48.png") as ImageSource;
            Imp2.Icon = Imp3;
            Imp2.Click += new RoutedEventHandler(Click_CatLabel);
            Imp2.Tag = new string[2] {"","" };
            Imp2.Header = "Clear Cats";
            ParentWindow1.MainPlaylist.catmenu.Items.Add(Imp2);

            foreach (ArrayList cat in Cats)
            {
                Imp2 = new MenuItem();
                Imp3 = new Image();
                Imp3.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-price-tag-48.png") as ImageSource;
                Imp2.Icon = Imp3;
                Imp2.Click += new RoutedEventHandler(Click_CatLabel);
                Imp2.Tag = new string[2] { cat[0].ToString(),cat[1].ToString() };
                Imp2.Header = cat[0].ToString();
                ParentWindow1.MainPlaylist.catmenu.Items.Add(Imp2);
            }



        }

        private void Click_CatLabel(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;
            foreach (playlist_item item in ParentWindow1.MainPlaylist.PrimaryPlaylist.Children)
            {
                if (item.IsSelected && item.isAvailable)
                {
                    string[] tag = (string[])obj.Tag;
                    item.SetCatLabel(tag[0], tag[1]);
                }
            }


        }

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


        public void LoadCGItems()
        {
            ParentWindow1.MainPlaylist.cgmenu.Items.Clear();
            foreach (Dictionary<string, string> cgi in CGArray)
            {
                MenuItem Imp2 = new MenuItem();
                Image Imp3 = new Image();
                Imp3.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-venn-diagram-48.png") as ImageSource;
                Imp2.Icon = Imp3;
                Imp2.Click += new RoutedEventHandler(Click_CGItem);
                Imp2.Tag = cgi["CGIndex"];
                Imp2.Header = cgi["CGName"];
                ParentWindow1.MainPlaylist.cgmenu.Items.Add(Imp2);
            }

            ParentWindow1.MainPlaylist.logomenu.Items.Clear();
            foreach (Dictionary<string, string> cgi in LogoArray)
            {
                MenuItem Imp2 = new MenuItem();
                Image Imp3 = new Image();
                Imp3.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-sheets-48.png") as ImageSource;
                Imp2.Icon = Imp3;
                Imp2.Click += new RoutedEventHandler(Click_LogoItem);
                Imp2.Tag = cgi["LogoIndex"];
                Imp2.Header = cgi["LogoName"];
                ParentWindow1.MainPlaylist.logomenu.Items.Add(Imp2);

            }
        }

        private void Click_LogoItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;

            foreach (playlist_item item in ParentWindow1.MainPlaylist.PrimaryPlaylist.Children)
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
                    foreach (bullet_logocg bigin in item.cglogopanel.Children)
                    {
                        if (bigin.CurrentBulletMode == "logo" && bigin.LogoID.ToString() == obj.Tag.ToString())
                        {
                            passer = false;
                        }
                    }

                    if (passer)
                    {
                        foreach (Dictionary<string, string> cgi in LogoArray)
                        {
                            if (cgi["LogoIndex"] == obj.Tag.ToString())
                            {

                                bullet_logocg tes = new bullet_logocg();
                                tes.InitBullet("logo", cgi["LogoName"], Convert.ToInt32(cgi["LogoIndex"]), Convert.ToInt32(cgi["LogoDelay"]), null, item);
                                item.cglogopanel.Children.Add(tes);

                                if (item.IsSelected && item.CurrentState == "ONAIR")
                                {
                                    CGLayers.PlayLogoByID(this, item, ParentWindow1.MainPlaylist.VideoServerClass, "play", false);
                                }
                            }
                        }
                    }


                }
                SortBullets(item);
            }


        }

        private void SortBullets(playlist_item item)
        {
            ArrayList CgList = new ArrayList();
            ArrayList LogoList = new ArrayList();


            foreach (bullet_logocg bigin in item.cglogopanel.Children)
            {
                if (bigin.CurrentBulletMode == "logo")
                {
                    CgList.Add(bigin);
                }
            }

            foreach (bullet_logocg bigin in item.cglogopanel.Children)
            {
                if (bigin.CurrentBulletMode == "cg")
                {
                    LogoList.Add(bigin);
                }
            }
            item.cglogopanel.Children.Clear();
            foreach (bullet_logocg bigin in CgList)
            {
                item.cglogopanel.Children.Add(bigin);
            }
            foreach (bullet_logocg bigin in LogoList)
            {
                item.cglogopanel.Children.Add(bigin);
            }
            CgList.Clear();
            LogoList.Clear();
        }

        private void Click_CGItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;

            foreach(playlist_item item in ParentWindow1.MainPlaylist.PrimaryPlaylist.Children)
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
                    foreach (bullet_logocg bigin in item.cglogopanel.Children)
                    {
                        if (bigin.CurrentBulletMode == "cg" && bigin.CGID.ToString() == obj.Tag.ToString())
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
                                
                                bullet_logocg tes = new bullet_logocg();
                                ArrayList valu = new ArrayList();
                                valu.Add(cgi["CGIndex"]);
                                valu.Add(cgi["CGLayer"]);
                                valu.Add(cgi["CGUpTime"]);
                                valu.Add(cgi["CGDowntime"]);
                                valu.Add(cgi["CGDuration"]);
                                valu.Add(cgi["PostURL"]);
                                valu.Add(cgi["CGUri"]);
                                valu.Add(cgi["CGMix"]);
                                tes.InitBullet("cg", cgi["CGName"], Convert.ToInt32(cgi["CGIndex"]), 0, valu, item);
                                item.cglogopanel.Children.Add(tes);
                            }
                        }
                    }


                }
            }


        }

        public void LoadAllPlugins()
        {
            ParentWindow1.MainPlaylist.pluginmenu.Items.Clear();
            ParentWindow1.eidplugin.Items.Clear();
            String appfolder = AppPaths["StartUpPath"] + "plugins\\";

            
            bool pythonfound = false;

            Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.FileName = AppPaths["StartUpPath"] + "python\\python.exe";
            p.StartInfo.Arguments = "--version";
            p.Start();
            
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(30000);
            p.Close();
            if (output != "")
            {
                pythonfound = true;
            }

            if (pythonfound)
            {
                string[] files = Directory.GetFiles(appfolder, "*.py");
                foreach (string PY in files)
                {
                    MenuItem Imp2 = new MenuItem();
                    Image Imp3 = new Image();
                    Imp3.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-plugin-48.png") as ImageSource;
                    Imp2.Icon = Imp3;
                    Imp2.Click += new RoutedEventHandler(Click_PluginItem);
                    Imp2.Tag = PY;
                    Imp2.ToolTip = PY;
                    Imp2.Header = Path.GetFileNameWithoutExtension(PY);
                    ParentWindow1.MainPlaylist.pluginmenu.Items.Add(Imp2);

                    MenuItem Imp2a = new MenuItem();
                    Image Imp3a = new Image();
                    Imp3a.Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/DorleZo;component/icon/icons8-design-48.png") as ImageSource;
                    Imp2a.Icon = Imp3a;
                    Imp2a.Click += new RoutedEventHandler(Click_EditPluginItem);
                    Imp2a.Tag = PY;
                    Imp2a.Header = Path.GetFileNameWithoutExtension(PY);
                    ParentWindow1.eidplugin.Items.Add(Imp2a);
                }
            }

        }

        private void Click_EditPluginItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;
            string MyFile = obj.Tag.ToString();
            Task.Run(() =>
            {
                ProcessStartInfo Vu = new ProcessStartInfo();
                Vu.FileName = AppPaths["StartUpPath"] + "notepad++\\notepad++.exe";
                Vu.Arguments = "\"" + MyFile + "\" -nosession";
                Process myProcess = Process.Start(Vu);
                myProcess.EnableRaisingEvents = true;
                myProcess.Exited += new EventHandler(myProcess_Exited);
            }
                );
        }

        void myProcess_Exited(object sender, EventArgs e)
        {
            ((Process)sender).Close();
            try
            {
                ParentWindow1.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ParentWindow1.MainPlaylist.SendMess("Plugin changed!", "The plugin was changed. Do you want to reload the plugin to make it available in DorleZo?", "", "pluginchanged");
                }));
            } catch { }
        }

        private void Click_PluginItem(object sender, RoutedEventArgs e)
        {
            MenuItem obj = (MenuItem)sender;
            playlist_item fitem = ParentWindow1.MainPlaylist.GetSingleSelected();
            int selindex = 0;
            string ButtonStartTime = DateTime.Now.ToString();
            if (fitem != null)
            {
                ButtonStartTime = fitem.StartTime.ToString();
                selindex = ParentWindow1.MainPlaylist.GetIndexByItem(fitem);
            }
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
            if (fitem != null && fitem.isAvailable)
            {

                if (System.IO.Path.GetExtension(obj.Tag.ToString()) == ".py")
                {
                    selindex = ParentWindow1.MainPlaylist.InsertPYFile(selindex, obj.Tag.ToString(), uids, true, true);
                }
                else
                {
                    ite = ite.PlaylistItem_Create(obj.Tag.ToString(), ParentWindow1.MainPlaylist, meta);
                    ParentWindow1.MainPlaylist.PrimaryPlaylist.Children.Insert(selindex, ite);
                }


            }
            else
            {
                if (System.IO.Path.GetExtension(obj.Tag.ToString()) == ".py")
                {
                    selindex = ParentWindow1.MainPlaylist.InsertPYFile(-1, obj.Tag.ToString(), uids, true, true);
                } else
                {
                    ite = ite.PlaylistItem_Create(obj.Tag.ToString(), ParentWindow1.MainPlaylist, meta);
                    ParentWindow1.MainPlaylist.PrimaryPlaylist.Children.Add(ite);
                    string[] uiditm = new string[2] { ite.UniqueID, ite.SourceFile };
                    uids.Add(uiditm);
                }
            }

            ParentWindow1.MainPlaylist.IngestMaxFiles += uids.Count;

            ParentWindow1.MainPlaylist.IngestingProcess(0, true);
            ParentWindow1.MainPlaylist.DoIngestList(uids);
        }


        public void LoadLogos()
        {
            LogoArray = new ArrayList();
            if (DisableLogo == "0")
            {
                int Imp = 0;
                XElement Imp2 = XElement.Load(AppPaths["StartUpPath"] + "cg\\logo.xml");
                IEnumerable<XElement> imp3 = Imp2.Elements("Logo");
                foreach (XElement ImpA in imp3)
                {
                    Dictionary<string, string> loger = new Dictionary<string, string>();
                    loger.Add("LogoIndex", Imp.ToString());
                    loger.Add("LogoName", ImpA.Element("LogoName").Value.ToString());
                    loger.Add("LogoUri", ImpA.Element("LogoUri").Value.ToString());
                    loger.Add("LogoDelay", ImpA.Element("LogoDelay").Value.ToString());
                    loger.Add("LogoMix", ImpA.Element("LogoMix").Value.ToString());
                    loger.Add("AutoOn", ImpA.Element("AutoOn").Value.ToString());
                    loger.Add("AutoOff", ImpA.Element("AutoOff").Value.ToString());
                    loger.Add("PlayLayer", ImpA.Element("PlayLayer").Value.ToString());
                    LogoArray.Add(loger);
                    Imp += 1;
                }
            }
           
        }



        public void LoadCGS()
        {
            CGArray = new ArrayList();
            if (DisableCG == "0")
            {
                int Imp = 0;
                XElement Imp2 = XElement.Load(AppPaths["StartUpPath"] + "cg\\cg.xml");
                IEnumerable<XElement> imp3 = Imp2.Elements("CG");
                foreach (XElement ImpA in imp3)
                {
                    Dictionary<string, string> loger = new Dictionary<string, string>();
                    loger.Add("CGIndex", Imp.ToString());
                    loger.Add("CGName", ImpA.Element("CGName").Value.ToString());
                    loger.Add("CGUri", ImpA.Element("CGUri").Value.ToString());
                    loger.Add("CGUpTime", ImpA.Element("CGUpTime").Value.ToString());
                    loger.Add("CGDowntime", ImpA.Element("CGDowntime").Value.ToString());
                    loger.Add("CGDuration", ImpA.Element("CGDuration").Value.ToString());
                    loger.Add("CGMix", ImpA.Element("CGMix").Value.ToString());
                    loger.Add("PostURL", ImpA.Element("PostURL").Value.ToString());
                    loger.Add("CGLayer", ImpA.Element("CGLayer").Value.ToString());
                    loger.Add("AutoOn", ImpA.Element("AutoOn").Value.ToString());
                    loger.Add("AutoOff", ImpA.Element("AutoOff").Value.ToString());
                    CGArray.Add(loger);
                    Imp += 1;
                }
            }
          

        }


        public void InitCasparCG()
        {

            XmlDocument document = new XmlDocument();
            document.Load(AppPaths["VideoServerPath"] + "casparcg.config");
            XmlNode videomode = document.SelectSingleNode("configuration").SelectSingleNode("channels").SelectSingleNode("channel").SelectSingleNode("video-mode");
            string Imp2 = videomode.InnerText;
            string Imp3 = "";
            bool interlaced = Imp2.Contains("i");
            Double Imp4 = Convert.ToInt32(Imp2.Substring(Imp2.Length - 4)) / 100.0;
            Imp4 = Math.Round(Imp4);
            GlobalTotalFrames = Convert.ToInt32(Imp4);


            if (interlaced)
            {
                Imp4 = Imp4 / 2;
            }

            GlobalFramesinterlaced = Convert.ToInt32(Imp4);

            if (interlaced)
            {
                Imp3 = "i";
            }

            InstanceName = InstanceName + " | " + Imp2 + Imp3;
            videomode = document.SelectSingleNode("configuration").SelectSingleNode("controllers").SelectSingleNode("tcp").SelectSingleNode("port");
            int Imp5 = Convert.ToInt32(videomode.InnerText);
            GlobalServerPort = Imp5;
            string Imp6 = AppPaths["VideoServerPath"] + "casparcg.exe";
            string Imp7 = "127.0.0.1";
            VideoServerClass.StartUpServer(Imp6, Imp7, Imp5, LoggingClass, ParentWindow1.MainPlaylist);
        }

        public playlist_item LoadByString(string ply_uid, string ply_in, string ply_out, string ply_start, string ply_end, string state, string ply_module, string ply_oduration, string ply_title, string ply_path, PlayList PlayListForm1, string ply_logo, string ply_cg, string ply_pluginoption, string ply_cats)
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
            return ite.PlaylistItem_Create(ply_path, PlayListForm1,meta);
        }

    }
}
