/*
 * One row of the plug-in dialog: a label with the option name and a text box with its value. An
 * image lets the user pick a folder, which is written into the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;

namespace DorleZo
{
    /// <summary>
    /// Interaction logic for pluginitem.xaml
    /// </summary>
    public partial class pluginitem : System.Windows.Controls.UserControl
    {
        public pluginitem()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {

         
        }


        private void Ellipse_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
         

        }

        /// <summary>
        /// Only an existing folder is accepted, and a trailing backslash is added, so the stored
        /// value always ends in a separator.
        /// </summary>
        private void Image_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            DialogResult result = folderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
               
                if (Directory.Exists(folderDialog.SelectedPath))
                {
                    this.option_value.Text = folderDialog.SelectedPath+"\\";
                }
            }
        }
    }
}
