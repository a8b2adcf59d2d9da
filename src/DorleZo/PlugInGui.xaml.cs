using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using DorleZo.classes;

namespace DorleZo
{
    /// <summary>
    /// Interaction logic for PlugInGui.xaml
    /// </summary>
    public partial class PlugInGui : Window
    {
        public int currentIndex = 0;
        public bool isOffline;
        public DorleZo.classes.pythonplug PythonPlugIn;
        public DorleZo.classes.InitInstance Initer;
        public PlayList PlayLister;
        public string SourceFile;
        public System.Collections.ArrayList PlayItems;
        public playlist_item CurrentItem;

        private string[] MyItems;
        public string MyPlug;
        public string loadmer = "";

        public PlugInGui()
        {
            this.InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            string DorleZoVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.Title = "PlugIn Manager (" + Path.GetFileNameWithoutExtension(SourceFile) + ") | " + Application.ResourceAssembly.GetName().Name;
            MyItems = MyPlug.Split(',');
            int i = 0;
            foreach (string item in MyItems) {
                if (item != "")
                {
                    pluginitem pi = new pluginitem();
                    pi.option_name.Content = item;
                    if (loadmer != "")
                    {
                        pi.option_value.Text = loadmer.Split(';')[i].Replace("\\\\","\\");
                    }
                    else {
                        pi.option_value.Text = "";
                    }
                    pi.option_value.KeyDown += new System.Windows.Input.KeyEventHandler(option_value_KeyDown);
                    pi.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    pi.VerticalAlignment = VerticalAlignment.Top;
                    this.pluginguipnale.Children.Add(pi);
                }


               
                i++;
            }


            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Activate();

            }));

        }
        private void option_value_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.CheckAndApply();
            }
        }
        private void presscancel_Click(object sender, RoutedEventArgs e)
        {
            CloseCancel();
        }
        private void CloseCancel()
        {

            bool EmptyLeft = false;
            foreach (pluginitem item in pluginguipnale.Children) {
                if (item.option_value.Text == "")
                {


                    EmptyLeft = true;
                }
            }
            if (EmptyLeft)
            {
                PlayLister.PrimaryPlaylist.Children.RemoveAt(PlayLister.GetIndexByItem(CurrentItem));
            }
            this.Close();
        }

        private void pressok_Click(object sender, RoutedEventArgs e)
        {

            CheckAndApply();


        }


        public void CheckAndApply()
        {

            ArrayList allpluginsettings = new ArrayList();
            string CToSend = "";
            bool EmptyLeft = false;
            foreach (pluginitem item in pluginguipnale.Children) {
                if (item.option_value.Text == "")
                {


                    EmptyLeft = true;
                }
                string OptionValue = item.option_value.Text.Replace( "\\","\\\\");
                CToSend = CToSend + OptionValue + ";";
            }

            if (!EmptyLeft)
            {
                CurrentItem.PlugInsCommands = CToSend;
                CurrentItem.MustIngest = true;

                if (!isOffline)
                {
                    string playerr = PlayLister.PythonClass.LoadPlugin(CurrentItem.SourceFile, "load", PlayLister.InitInst, CurrentItem.PlugInsCommands);
                    if (playerr != "0")
                    {



                        PlayLister.LoadByGui(CurrentItem, true);

                        PlayLister.PrimaryPlaylist.Children.RemoveAt(PlayLister.GetIndexByItem(CurrentItem));

                    }
                    else {
                        CurrentItem.MustIngest = false;
                        PlayLister.BeginCalculate();
                    }
                }
                else {
                    PlayLister.BeginCalculate();
                }

                this.Close();
            }
            else
            { System.Windows.MessageBox.Show("All fields are required!", "PlugIn Error", MessageBoxButton.OK, MessageBoxImage.Asterisk); }


        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {


        }
    }
}
