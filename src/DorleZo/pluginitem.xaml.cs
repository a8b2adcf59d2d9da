using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using System.Web.UI;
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

        private void Image_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            FolderBrowserDialog openFileDialog1 = new FolderBrowserDialog();
            DialogResult result = openFileDialog1.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
               
                if (Directory.Exists(openFileDialog1.SelectedPath))
                {
                    this.option_value.Text = openFileDialog1.SelectedPath+"\\";
                }
            }
        }
    }
}
