/*
 * A window for trimming one playlist item: it plays the item's source file, shows the position as
 * hh:mm:ss:frames, and lets the user mark in and out points with keys or clickable grids. Saving
 * writes the marks back to the item and asks the playlist to recalculate. The slider counts
 * milliseconds. While playing, a timer moves the slider to follow the media; while paused, moving
 * the slider seeks the media. PlayItem must be set before the window loads, because loading and
 * every time label read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DorleZo
{
    /// <summary>
    /// Interaction logic for ClipPlayer.xaml
    /// </summary>
    public partial class ClipPlayer : Window
    {
        public playlist_item PlayItem;
        /// <summary>
        /// Working in and out marks; they reach PlayItem only through the save paths.
        /// </summary>
        public TimeSpan main_tcin = new TimeSpan(0);
        public TimeSpan main_tcout = new TimeSpan(0);
        public bool withframe = true;
        /// <summary>
        /// Left and right pixel margins of the recter1 highlight, which spans the marked range
        /// across the window width.
        /// </summary>
        double marginleft = 0;
        double marginright = 0;
        /// <summary>
        /// Slider values in milliseconds at the last In and Out marks, kept in tcout.Tag so
        /// clicking that label can jump back to them.
        /// </summary>
        double valueleft = 0;
        double valueright = 0;
        /// <summary>
        /// Left and Right move the slider by this step, and Shift moves it by five times as much:
        /// 40 or 200 ms.
        /// </summary>
        public int frameratemsbase = 40; //ms = 25F/s
        public int framerate = 25;
        public DispatcherTimer MainTimer = new DispatcherTimer();
        /// <summary>
        /// Stays false until MediaOpened has set the slider range, so slider changes before that do
        /// not seek.
        /// </summary>
        bool isMediaOpened = false;
        public ClipPlayer()
        {
            InitializeComponent();
            errorbox.Visibility = Visibility.Collapsed;
            // The timer is stopped on close so no ticks run against the closed window.
            this.Closed += delegate { MainTimer.Stop(); };
        }
        
        private void MainTimer_Tick(object sender, EventArgs e)
        {

           // Setting the slider here raises ValueChanged, but that handler seeks only when not
           // playing, so playback is not interrupted.
           tcin.Content = mainmedia.Position.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(mainmedia.Position) + " / " + mainmedia.NaturalDuration.TimeSpan.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(mainmedia.NaturalDuration.TimeSpan);
           timeslider.Value = mainmedia.Position.TotalMilliseconds;
            
        }

        /// <summary>
        /// Pauses, turns the slider's milliseconds (truncated to int) into a TimeSpan, shows it in
        /// the label and moves the media there. For example, 61540.7 becomes 00:01:01 plus the
        /// frames of 540 ms.
        /// </summary>
        private void SeekToSlider()
        {
            mainmedia.Pause();
            int value = (int)timeslider.Value;
            TimeSpan tt = new TimeSpan(0, 0, 0, 0, value);
            tcin.Content = tt.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(tt) + " / " + mainmedia.NaturalDuration.TimeSpan.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(mainmedia.NaturalDuration.TimeSpan);
            

            mainmedia.Position = tt;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            main_tcin = PlayItem.TC_IN;
            main_tcout = PlayItem.TC_OUT;
            tcout.Visibility = Visibility.Collapsed;
            // Manual behavior lets the Play and Pause calls control the media, and scrubbing shows
            // the frame at each seek while paused.
            mainmedia.LoadedBehavior = MediaState.Manual;
            mainmedia.ScrubbingEnabled = true;
            mainmedia.Source = new Uri(PlayItem.SourceFile);
            // Play starts the file loading; MediaOpened then pauses it at the start.
            mainmedia.Play();

            //Set timer = 1/fps
            int tt = Convert.ToInt32(1000 / PlayItem.PlayListMainCom.InitInst.GlobalFramesinterlaced);
            MainTimer.Tick += new EventHandler(MainTimer_Tick);
            MainTimer.Interval = new TimeSpan(0, 0, 0, 0, tt);
            tcout.Tag = new double[] { marginleft, marginright };
            // Activation is queued on the dispatcher so it runs after loading finishes.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                this.Activate();

            }));


            this.Title = "Video Manager | " + System.Windows.Application.ResourceAssembly.GetName().Name;
        }

        private void mainmedia_MediaOpened(object sender, RoutedEventArgs e)
        {
            mainmedia.Pause();
            timeslider.Minimum = 0;
            // The slider spans the clip in milliseconds; for example, a 90 s clip gives 0 to
            // 90000.
            timeslider.Maximum = mainmedia.NaturalDuration.TimeSpan.TotalMilliseconds;

            TimeSpan dur = mainmedia.NaturalDuration.TimeSpan;

            TimeSpan ts1 = new TimeSpan(0);
            tcin.Content = ts1.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(ts1);
            tcout.Content = dur.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(dur);
            mainmedia.Visibility = Visibility.Visible;

            // Until Out is marked, the out jump target is the clip end.
            valueright = timeslider.Maximum;
            tcout.Tag = new double[] { marginleft, timeslider.Maximum };
            isMediaOpened = true;
        }

        private void slugger_PreviewMouseMove(object sender, MouseEventArgs e)
        {
           

      
            
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            double cf = frameratemsbase;
            if (e.Key == Key.Right)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    timeslider.Value = timeslider.Value + (cf * 5);

                }
                else
                {
                    timeslider.Value = timeslider.Value + (cf);

                }
                 SeekToSlider();
            }
            if (e.Key == Key.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    timeslider.Value = timeslider.Value - (cf * 5);

                }
                else
                {
                    timeslider.Value = timeslider.Value - (cf);

                }

                SeekToSlider();
            }
            if (e.Key == Key.Space)
            {
                PlayPause();
            }
            if (e.Key == Key.I)
            {
                SetIn();
            }
            if (e.Key == Key.O)
            {
                SetOut();
            }
            
        }



        /// <summary>
        /// Maps the slider position to pixels as window width divided by the slider maximum. For
        /// example, a width of 1000, a maximum of 100000 and a value of 60000 give 0.01 px per ms
        /// and a right margin of 400. If the current position is before the in mark, the out mark
        /// falls back to the clip end. The label then shows in, out and their difference.
        /// </summary>
        private void SetOut()
        {
            tcout.Visibility = Visibility.Visible;
            double fullwidth = this.ActualWidth;
            double frameplusval = fullwidth / timeslider.Maximum;
            marginright = fullwidth - ((frameplusval) * timeslider.Value);
            main_tcout = mainmedia.Position;
            if (main_tcout < main_tcin)
            {
                main_tcout = mainmedia.NaturalDuration.TimeSpan;

            }

            TimeSpan duration = main_tcout - main_tcin;
            tcout.Content = "IN: " + main_tcin.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(main_tcin) + " | OUT: " + main_tcout.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(main_tcout) + " | DURATION: " + duration.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(duration);
            valueright = timeslider.Value;
            tcout.Tag = new double[] { valueleft, valueright };


            recter1.Margin = new Thickness(marginleft, 0, marginright, 0);
        }

        /// <summary>
        /// Sets the left margin the same way as SetOut and takes the in mark from the media
        /// position. Until Out is set, the label measures the duration to the clip end.
        /// </summary>
        private void SetIn() 
        {
            tcout.Visibility = Visibility.Visible;
            errorbox.Visibility = Visibility.Collapsed;
            double fullwidth = this.ActualWidth;
            double frameplusval = fullwidth / timeslider.Maximum;
            marginleft = ((frameplusval) * timeslider.Value);
            main_tcin = mainmedia.Position;

             TimeSpan duration = mainmedia.NaturalDuration.TimeSpan - main_tcin;
             tcout.Content = "IN: " + main_tcin.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(main_tcin) + " | OUT: " + mainmedia.NaturalDuration.TimeSpan.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(mainmedia.NaturalDuration.TimeSpan) + " | DURATION: " + duration.ToString("hh\\:mm\\:ss") + ":" + PlayItem.GetFrames(duration);
            valueleft = timeslider.Value;
            tcout.Tag = new double[] { valueleft, valueright };

            recter1.Margin = new Thickness(marginleft,0 , marginright, 0);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Save: copies the marks onto the item, has the playlist recalculate, then closes.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            PlayItem.TC_IN = main_tcin;
            PlayItem.TC_OUT = main_tcout;
            PlayItem.PlayListMainCom.BeginCalculate();
            this.Close();
        }

        /// <summary>
        /// Only a paused, opened clip seeks here; during playback the timer drives the slider
        /// instead.
        /// </summary>
        private void timeslider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isMediaOpened)
            {
                if (!isplaying)
                {
                    SeekToSlider();
                }
            }
        }

        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// A click on the left half of the label jumps to the stored in value and a click on the
        /// right half to the out value; a click exactly at the centre does nothing.
        /// </summary>
        private void tcout_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double[] tag = (double[])tcout.Tag;

            var position = Mouse.GetPosition(tcout);
            if (position.X < tcout.ActualWidth/2)
            {
                timeslider.Value = tag[0];

            }
            if (position.X > tcout.ActualWidth/2)
            {
                timeslider.Value = tag[1];
            }
          
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks are written back only when the item is available; the window closes either
            // way.
            if (PlayItem.isAvailable)
            {
                PlayItem.TC_IN = main_tcin;
                PlayItem.TC_OUT = main_tcout;
                PlayItem.PlayListMainCom.BeginCalculate();
            }
            this.Close();
        }

        private void Grid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            SetIn();
        }

        private void Grid_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            SetOut();
        }

        private void mainmedia_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            mainmedia.Visibility = Visibility.Collapsed;
            errorbox.Visibility = Visibility.Visible;
            errorbox1.Text = "This media appears to be invalid or no matching codec was found.";
         
        }

        private void Grid_MouseDown_3(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        bool isplaying = false;
        private void mainmedia_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PlayPause();
        }
        /// <summary>
        /// The timer runs only while playing, so the label and slider freeze while paused.
        /// </summary>
        private void PlayPause()
        {
            if (isplaying == false)
            {
                isplaying = true;
                mainmedia.Play();
                this.MainTimer.Start();
            }
            else
            {
                isplaying = false;
                mainmedia.Pause();
                this.MainTimer.Stop();
            }
        
        }
    }
}
