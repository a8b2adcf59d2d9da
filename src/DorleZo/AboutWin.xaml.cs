/*
 * Shows the about window: on load it puts the application name and version into the heading and
 * title, then brings the window to the front. Clicking a text block opens whatever target string
 * is stored in its Tag.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DorleZo
{
    public partial class AboutWin : Window
    {
        public AboutWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string plyterver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            maincon.Content = "About " + Application.ResourceAssembly.GetName().Name + " " + plyterver;
            Title = "About " + Application.ResourceAssembly.GetName().Name;
            // Activate is queued on the dispatcher instead of called here, so it runs after the
            // current loading work has finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Activate();
            }));
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var Queryed = (TextBlock)sender;
            string urltoart = Queryed.Tag.ToString();
            // Process.Start runs on a pool thread so the UI thread does not wait for the launch. A
            // null Tag would throw on the line above.
            Task.Run(() =>
                {
                    Process.Start(urltoart);
                }
            );
        }
    }
}
