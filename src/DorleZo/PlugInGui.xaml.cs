/*
 * Shows a dialog with one editable row for each plug-in option of a playlist item, and writes the
 * entered values back to that item. Window_Loaded builds a pluginitem row for each non-empty name
 * in PythonConfig and pre-fills it from the matching segment of PlugInsCommands. Pressing Enter in
 * a field, or the OK button, runs CheckAndApply. It packs the values into a semicolon list and,
 * unless offline, asks the playlist's Python class to load the plug-in. SourceFile and
 * PythonConfig must be set before the window loads, and CurrentItem and PlayListForm before OK or
 * Cancel is used.
 */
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
        /// <summary>
        /// When true, CheckAndApply stores the values and recalculates the playlist without loading
        /// the plug-in.
        /// </summary>
        public bool isOffline;
        public DorleZo.classes.pythonplug PythonPlugIn;
        public DorleZo.classes.InitInstance InitInst;
        public PlayList PlayListForm;
        public string SourceFile;
        public System.Collections.ArrayList PlayItems;
        public playlist_item CurrentItem;

        private string[] MyItems;
        /// <summary>
        /// Comma-separated option names; each non-empty name becomes one row.
        /// </summary>
        public string PythonConfig;
        /// <summary>
        /// Semicolon-separated saved values with backslashes doubled, matched to the PythonConfig
        /// names by position; empty means there are no saved values.
        /// </summary>
        public string PlugInsCommands = "";

        public PlugInGui()
        {
            this.InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            this.Title = "PlugIn Manager (" + Path.GetFileNameWithoutExtension(SourceFile) + ") | " + Application.ResourceAssembly.GetName().Name;
            MyItems = PythonConfig.Split(',');
            // i advances for every name, empty ones included, so segment i of PlugInsCommands
            // stays paired with name i of PythonConfig.
            int i = 0;
            foreach (string item in MyItems) {
                if (item != "")
                {
                    pluginitem pi = new pluginitem();
                    pi.option_name.Content = item;
                    if (PlugInsCommands != "")
                    {
                        // Undoes the backslash doubling done in CheckAndApply, so a stored value
                        // with two backslashes per separator is shown with one again.
                        pi.option_value.Text = PlugInsCommands.Split(';')[i].Replace("\\\\","\\");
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


            // Queued on the dispatcher so the activation runs after the Loaded handler returns,
            // bringing the window to the front.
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

            // With no rows this stays false and the item is kept.
            bool EmptyLeft = false;
            foreach (pluginitem item in pluginguipnale.Children) {
                if (item.option_value.Text == "")
                {


                    EmptyLeft = true;
                }
            }
            if (EmptyLeft)
            {
                PlayListForm.PrimaryPlaylist.Children.RemoveAt(PlayListForm.GetIndexByItem(CurrentItem));
            }
            this.Close();
        }

        private void pressok_Click(object sender, RoutedEventArgs e)
        {

            CheckAndApply();


        }


        public void CheckAndApply()
        {

            string CToSend = "";
            bool EmptyLeft = false;
            // Every child of the panel is cast to pluginitem, so only such rows may be added to
            // it. Example: the values C:\in and 5 give the string C:\\in;5; with a trailing
            // separator.
            foreach (pluginitem item in pluginguipnale.Children) {
                if (item.option_value.Text == "")
                {


                    EmptyLeft = true;
                }
                string OptionValue = item.option_value.Text.Replace( "\\","\\\\");
                CToSend = CToSend + OptionValue + ";";
            }

            // Any empty field blocks the whole apply and leaves the window open with a message.
            if (!EmptyLeft)
            {
                CurrentItem.PlugInsCommands = CToSend;
                CurrentItem.MustIngest = true;

                if (!isOffline)
                {
                    string PythonLoad = PlayListForm.PythonClass.LoadPlugin(CurrentItem.SourceFile, "load", PlayListForm.InitInst, CurrentItem.PlugInsCommands);
                    // When LoadPlugin returns anything but 0, the item is reloaded through
                    // LoadByGui and the original entry is removed. On 0 the item is marked as not
                    // to be ingested and the playlist is recalculated.
                    if (PythonLoad != "0")
                    {



                        PlayListForm.LoadByGui(CurrentItem, true);

                        PlayListForm.PrimaryPlaylist.Children.RemoveAt(PlayListForm.GetIndexByItem(CurrentItem));

                    }
                    else {
                        CurrentItem.MustIngest = false;
                        PlayListForm.BeginCalculate();
                    }
                }
                else {
                    PlayListForm.BeginCalculate();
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
