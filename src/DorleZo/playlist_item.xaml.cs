/*
 * A WPF user control that stands for one playlist entry. It holds the entry's source path, in and
 * out timecodes, duration, start and end times, playout state and category, and copies each value
 * into its named XAML elements. PlaylistItem_Create is the entry point: it sets PlayListMainCom,
 * routes mouse and drag events to the owning PlayList, and then either builds a fresh item or
 * restores one from a positional ArrayList. SetStartTime, GetFrames, SetDuration and the inline
 * editors all read PlayListMainCom, so they need that call to have run first. The editors write
 * the edited field back and then call PlayListMainCom.BeginCalculate.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DorleZo
{
    /// <summary>
    /// Interaction logic for playlist_item.xaml
    /// </summary>
    public partial class playlist_item : UserControl
    {
        /// <summary>
        /// Set only by FileExist: true while filenotexist is shown.
        /// </summary>
        public bool isMissing = false;
        /// <summary>
        /// Semicolon-separated command list that ShowPluginCommands displays. When restoring, it is
        /// read from template slot 11 only if the item is a module.
        /// </summary>
        public string PlugInsCommands = "";
        public bool ModuleGui = false;
        public bool FollowOnListLoad = false;
        /// <summary>
        /// Set by ActivateModule when the file name without extension is "Error".
        /// </summary>
        public bool IsModuleError = false;
        public string HasMediaChapter = "";

        //CASPARCG VARIABLES
        public bool isModule = false;
        /// <summary>
        /// Owning playlist, assigned first thing in PlaylistItem_Create. SetStartTime reads its
        /// isOffline, and GetFrames and the timecode editors read its frame rate.
        /// </summary>
        public PlayList PlayListMainCom = null;
        public string SourceFile = "";
        public bool IsSelected = false;
        /// <summary>
        /// Display name: the module title if one is given, otherwise the file name without
        /// extension, or whatever the name editors last wrote.
        /// </summary>
        public string GetFileNameOnly = "";
        /// <summary>
        /// Always TC_OUT minus TC_IN as of the last SetDuration call; ResetDuration sets it
        /// directly.
        /// </summary>
        public TimeSpan TOTAL_DURATION;
        /// <summary>
        /// Full length before trimming. Zero means unknown, and the next SetDuration call fills it
        /// from the current TC_OUT minus TC_IN.
        /// </summary>
        public TimeSpan TOTAL_ORIGINAL_DURATION = new TimeSpan(0);
        public TimeSpan TC_OUT;
        public TimeSpan TC_IN;

        /// <summary>
        /// Only DoExpire sets this, and only to true.
        /// </summary>
        public Boolean isexpire = false;

        /// <summary>
        /// Push leaves this true only in the FOLLOW state; ASRUN, ONAIR, CUE and HOLD all set it
        /// false.
        /// </summary>
        public Boolean isAvailable = true;
        /// <summary>
        /// 32 hex digits (Guid format "N") for new items, or the id from template slot 0 when that
        /// slot is not empty.
        /// </summary>
        public string UniqueID = "";
        public DateTime StartTime;
        public DateTime EndTime;
        public bool MustIngest;

        /// <summary>
        /// One of FOLLOW, ASRUN, ONAIR, CUE or HOLD, as written by Push; the timecode editors check
        /// it before opening.
        /// </summary>
        public string CurrentState = "FOLLOW";

        /// <summary>
        /// "name;color" as passed to SetCatLabel, or "" when the label is hidden.
        /// </summary>
        public string Cats = "";

        //-------------------------------------------------------------
        public playlist_item()
        {
            this.InitializeComponent();
        }

        public playlist_item CloneMe()
        {
            // MemberwiseClone makes a shallow copy: the clone shares every reference field with
            // this instance, including PlayListMainCom and the named XAML elements.
            playlist_item me = (playlist_item)this.MemberwiseClone();
            return me;
        }

        /// <summary>
        /// The label is hidden only when both arguments are empty. A name with no usable color
        /// still shows, falling back to the default blue. Cats keeps the WebColor as passed even
        /// when that fallback is used; for example ("News", "#ff0000") stores "News;#ff0000".
        /// </summary>
        public void SetCatLabel(string CatName, string WebColor)
        {
            if (CatName == "" && WebColor == "")
            {
                this.catlabell_content.Content = CatName;
                this.catlabel_color.BorderBrush = null;
                this.catlabel.Visibility = Visibility.Collapsed;
                this.Cats = "";
            }
            else
            {
                this.catlabell_content.Content = CatName;
                try
                {
                    // BrushConverter throws on a string it cannot parse, and the catch below then
                    // uses #2c73d2.
                    this.catlabel_color.BorderBrush = (SolidColorBrush) new BrushConverter().ConvertFrom(WebColor);
                }
                catch
                {
                    this.catlabel_color.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#2c73d2");
                }
               
                // Fill and border share one brush, so the text color is chosen against that single
                // color.
                this.catlabel_color.Background = this.catlabel_color.BorderBrush;
                
                SolidColorBrush FC = GetReadableForeColor((SolidColorBrush)this.catlabel_color.BorderBrush);
                this.catlabell_content.Foreground = FC;
                this.catlabel.Visibility = Visibility.Visible;
                this.Cats = CatName + ";" + WebColor;
            }
        }

        /// <summary>
        /// Takes the integer mean of R, G and B and returns black above 128 and white otherwise, so
        /// a mean of exactly 128 gets white. For #2c73d2: (44 + 210 + 115) / 3 = 123, so the text
        /// is white.
        /// </summary>
        private static SolidColorBrush GetReadableForeColor(SolidColorBrush c)
        {
            var avg = (c.Color.R + c.Color.B + c.Color.G) / 3;
            if (avg > 128)
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
            }

            return (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff");
        }

        /// <summary>
        /// Returns UniqueID (a string) for a new item, or this control when LoadTemplate is given,
        /// so callers must expect both. Template slots: 0 id, 1 TC_IN, 2 TC_OUT, 3 start, 4 end, 5
        /// state, 6 module flag, 7 original duration, 8 title, 9 logo ids, 10 CG ids, 11 plugin
        /// commands, 12 category.
        /// </summary>
        public dynamic PlaylistItem_Create(string ImportedFile, PlayList PlayListLevel, ArrayList LoadTemplate = null)
        {
            PlayListMainCom = PlayListLevel;


            // Every overlay and inline editor starts hidden; later steps reveal only what applies.
            this.whereloop.Visibility = Visibility.Collapsed;
            this.nametextbox.Visibility = Visibility.Collapsed;
            this.onair.Visibility = Visibility.Collapsed;
            this.hold.Visibility = Visibility.Collapsed;
            this.cue.Visibility = Visibility.Collapsed;
            this.alertexpire.Visibility = Visibility.Collapsed;
            this.filenotexist.Visibility = Visibility.Collapsed;
            this.untilbox.Visibility = Visibility.Collapsed;
            this.startbox.Visibility = Visibility.Collapsed;
            this.filenotexist.Visibility = Visibility.Collapsed;
            this.eventlabel.Visibility = Visibility.Collapsed;
            this.fixitem.Visibility = Visibility.Collapsed;
            this.daychange.Visibility = Visibility.Collapsed;
            this.probar1.Visibility = Visibility.Collapsed;
            this.catlabel.Visibility = Visibility.Collapsed;

            // Each call adds another set of handlers, so calling this twice on one instance makes
            // every event fire twice into the PlayList.
            this.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(PlayListLevel.PlayItem_MouseDoubleClick);
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(PlayListLevel.PlayItem_MouseDown);
            this.MouseUp += new System.Windows.Input.MouseButtonEventHandler(PlayListLevel.PlayItem_MouseUp);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(PlayListLevel.PlayItem_MouseLeave);
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(PlayListLevel.PlayItem_MouseEnter);
            this.MouseMove += new System.Windows.Input.MouseEventHandler(PlayListLevel.PlayItem_MouseMove);
            this.DragOver += new global::System.Windows.DragEventHandler(PlayListLevel.PlayItem_DragOver);
            this.DragLeave += new global::System.Windows.DragEventHandler(PlayListLevel.PlayItem_DragLeave);
         
            // if create new, not from load template
            if (LoadTemplate == null)
            {
                // An empty title makes SetSourceFile derive the name from the path. If that fails,
                // SourceFile becomes "Error.plyevent", which is the case tested just below.
                SetSourceFile(ImportedFile, "");
                MustIngest = true;
                UniqueID = System.Guid.NewGuid().ToString("N");
                TC_IN = new TimeSpan(0);
                TC_OUT = new TimeSpan(0);
                if (SourceFile != "Error.plyevent")
                {
                    // A .py import skips SetDuration, so its timecode labels are not drawn here.
                    if (Path.GetExtension(ImportedFile) != ".py")
                    {
                        SetDuration();
                    }
                }
                else
                {
                    TC_IN = new TimeSpan(0);
                    TC_OUT = new TimeSpan(0);
                    SetDuration();
                }

                // Start and end both get the same time, ten seconds from now.
                SetStartTime(DateTime.Now.AddSeconds(10));
                SetEndTime(DateTime.Now.AddSeconds(10));
                // New items are drawn at 0.6 opacity with alertwait visible, after SetDuration has
                // already collapsed it. The restore path uses full opacity and hides alertwait.
                this.Opacity = 0.6;
                statelabel.Text = "FOLLOW";
                alertwait.Visibility = Visibility.Visible;
                HoverOff();
                this.ToolTip = SourceFile;
                return UniqueID;
            }
            else
            {
                // Restoring from a saved row; each slot is read by position.
                classes.CGLayer cgloader = PlayListLevel.InitInst.CGLayers;

                //CAT
                if (LoadTemplate[12] != null)
                {
                    // Expects "name;color" and uses the first two parts after splitting on ';'.
                    if (LoadTemplate[12].ToString() != "")
                    {
                        SetCatLabel(LoadTemplate[12].ToString().Split(';')[0], LoadTemplate[12].ToString().Split(';')[1]);
                    }
                }
                else
                {
                    SetCatLabel("", "");
                }
                //END CAT

                SetSourceFile(ImportedFile, (string)LoadTemplate[8]);
                // If TryParse fails, its out argument is left at zero, which marks the original
                // length as unknown so SetDuration fills it in. For example, "" in slot 7 becomes
                // TC_OUT minus TC_IN.
                TOTAL_ORIGINAL_DURATION = new TimeSpan(0);

                if (TimeSpan.TryParse((string)LoadTemplate[7], out TOTAL_ORIGINAL_DURATION))
                {
                    TOTAL_ORIGINAL_DURATION = TimeSpan.Parse((string)LoadTemplate[7]);
                }

                // Convert.ToBoolean accepts "True" or "False" in any letter case; other text
                // throws.
                isModule = Convert.ToBoolean((string)LoadTemplate[6]);

                if (isModule)
                {
                    PlugInsCommands = (string)LoadTemplate[11];
                }
                else
                {
                    PlugInsCommands = "";
                }
                // When there are no commands, filenamezwei keeps whatever text it already had.
                ShowPluginCommands();

                MustIngest = false;

                // Restored items keep their stored id, so the id survives across loads.
                UniqueID = (string)LoadTemplate[0];

                if (UniqueID == "")
                {
                    UniqueID = System.Guid.NewGuid().ToString("N");
                }

              

                TC_IN = new TimeSpan(0);
                TC_OUT = new TimeSpan(0);

                // TC_IN and TC_OUT stay at zero when their slots fail to parse.
                if (TimeSpan.TryParse((string)LoadTemplate[1], out TC_IN))
                {
                    TC_IN = TimeSpan.Parse((string)LoadTemplate[1]);
                }
                if (TimeSpan.TryParse((string)LoadTemplate[2], out TC_OUT))
                {
                    TC_OUT = TimeSpan.Parse((string)LoadTemplate[2]);
                }

                // The original duration was set first, so SetDuration can compare against it and
                // show the labels bold and italic if the saved in and out points trim the clip.
                SetDuration();
                // DateTime.Parse throws on bad text, and nothing in this method catches it.
                SetStartTime(DateTime.Parse((string)LoadTemplate[3]));
                SetEndTime(DateTime.Parse((string)LoadTemplate[4]));
                this.Opacity = 1;

                // Push maps an empty or unknown state string to FOLLOW.
                Push((string)LoadTemplate[5]);
                alertwait.Visibility = Visibility.Collapsed;
                HoverOff();

                //CGLOGO PART
                cglogopanel.Children.Clear();

                //Logo
                foreach (string itm in LoadTemplate[9].ToString().Split(','))
                {
                    if (itm != "")
                    {
                        cgloader.LoadLogoCGByID(itm, "logo", this, PlayListLevel.InitInst);
                    }
                }

                //CG
                foreach (string itm in LoadTemplate[10].ToString().Split(','))
                {
                    if (itm != "")
                    {
                        cgloader.LoadLogoCGByID(itm, "cg", this, PlayListLevel.InitInst);

                    }
                }

                this.ToolTip = SourceFile;

                return this;
            }
        }

        /// <summary>
        /// Builds a single line such as " 1: a 3: b" from "a;;b". The counter also advances on
        /// empty segments, so the numbers keep their positions in the list. Doubled backslashes are
        /// shown as single ones.
        /// </summary>
        public void ShowPluginCommands()
        {
            if (PlugInsCommands != "")
            {
                filenamezwei.Text = "";
                int i = 1;
                foreach (string com in PlugInsCommands.Split(';'))
                {
                    string newcom = com;
                    if (newcom != "")
                    {
                        newcom = newcom.Replace("\\\\", "\\");
                        filenamezwei.Text = filenamezwei.Text + " " + i.ToString() + ": " + newcom;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Compares the file name without extension, case-sensitively, against the fixed event
        /// names, and separately checks for a ".py" extension. The checks run in order, so a file
        /// "Error.py" sets IsModuleError and then has its label overwritten with PLUGIN. eventlabel
        /// is shown even when nothing matched, and its content is then left unchanged.
        /// </summary>
        public void ActivateModule(string myfilename)
        {
            if (Path.GetFileNameWithoutExtension(myfilename) == "Hold")
            {
                isModule = true;
                eventlabel_content.Content = "EVENT";
            }

            if (Path.GetFileNameWithoutExtension(myfilename) == "Wait")
            {
                isModule = true;
                eventlabel_content.Content = "EVENT";
            }

            if (Path.GetFileNameWithoutExtension(myfilename) == "Error")
            {
                isModule = true;
                IsModuleError = true;
                eventlabel_content.Content = "P-ERR";
            }

            if (Path.GetFileNameWithoutExtension(myfilename) == "Fix")
            {
                isModule = true;
                eventlabel_content.Content = "EVENT";
            }

            if (Path.GetFileNameWithoutExtension(myfilename) == "GoTo")
            {
                isModule = true;
                eventlabel_content.Content = "GOTO";
            }

            if (Path.GetFileNameWithoutExtension(myfilename) == "Comment")
            {
                isModule = true;
                eventlabel_content.Content = "INFO";
            }


            if (Path.GetExtension(myfilename) == ".py")
            {
                isModule = true;
                eventlabel_content.Content = "PLUGIN";
            }

            eventlabel.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Marks the item expired and shows its alert; nothing here hides it again.
        /// </summary>
        public void DoExpire()
        {
            isexpire = true;
            alertexpire.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only stores the value; unlike SetStartTime, no text on the control is updated.
        /// </summary>
        public void SetEndTime(DateTime elm)
        {
            EndTime = elm;
        }

        /// <summary>
        /// Keeps isMissing and the filenotexist overlay in step.
        /// </summary>
        public void FileExist(bool exist)
        {
            if (exist)
            {
                isMissing = false;
                filenotexist.Visibility = Visibility.Collapsed;
            }
            else
            {
                isMissing = true;
                filenotexist.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// First resets everything to FOLLOW at full opacity, then applies at most one state. The
        /// match is exact and lowercase ("asrun", "onair", "cue", "hold"). Only ONAIR shows
        /// probar1, with its Minimum set to 0. Calling this on a new item replaces its 0.6 opacity
        /// with 1.
        /// </summary>
        public void Push(string state = "")
        {
            asrun.Visibility = Visibility.Collapsed;
            onair.Visibility = Visibility.Collapsed;
            cue.Visibility = Visibility.Collapsed;
            hold.Visibility = Visibility.Collapsed;
            probar1.Visibility = Visibility.Collapsed;

            // Sets CurrentState and the visible label together.
            statelabel.Text = CurrentState = "FOLLOW";
            statelabel.Background = null;
            isAvailable = true;
            this.Opacity = 1;

            if (state == "asrun")
            {
                asrun.Visibility = Visibility.Visible;
                isAvailable = false;
                CurrentState = "ASRUN";
                statelabel.Text = "AS RUN";
                this.Opacity = 0.5;
                statelabel.Background = asrun.BorderBrush;
                probar1.Visibility = Visibility.Collapsed;
            }
            if (state == "onair")
            {
                onair.Visibility = Visibility.Visible;
                isAvailable = false;
                CurrentState = "ONAIR";
                statelabel.Text = "ON AIR";
                statelabel.Background = onair.BorderBrush;
                probar1.Minimum = 0;
                probar1.Visibility = Visibility.Visible;
            }
            if (state == "cue")
            {
                cue.Visibility = Visibility.Visible;
                isAvailable = false;
                CurrentState = "CUE";
                statelabel.Text = "CUE";
                statelabel.Background = cue.BorderBrush;
                probar1.Visibility = Visibility.Collapsed;
            }
            if (state == "hold")
            {
                hold.Visibility = Visibility.Visible;
                isAvailable = false;
                CurrentState = "HOLD";
                statelabel.Text = "HOLD";
                statelabel.Background = hold.BorderBrush;
                probar1.Visibility = Visibility.Collapsed;
            }

        }

        public void HoverOff()
        {
            hoverborder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Restores the untrimmed range from TOTAL_ORIGINAL_DURATION. No labels change here;
        /// SetDuration redraws them.
        /// </summary>
        public void ResetDuration()
        {
            TOTAL_DURATION = TOTAL_ORIGINAL_DURATION;
            TC_IN = new TimeSpan(0);
            TC_OUT = TOTAL_ORIGINAL_DURATION;
        }

        public void HoverOn()
        {
            hoverborder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only the Milliseconds part (0 to 999) is turned into frames: it is divided by the
        /// milliseconds per frame, rounded, and padded to two digits. At 50 the step is 20 ms, so
        /// 500 ms gives "25" and 40 ms gives "02".
        /// </summary>
        public string GetFrames(TimeSpan _InTheDay)
        {
            //CASPARCG MILL SEC TO FRAME 
            double mill = (double)_InTheDay.Milliseconds;
            double frameby = 1000 / PlayListMainCom.InitInst.GlobalFramesinterlaced;
            mill = Math.Round(mill / frameby);
            if (mill < 10)
            {
                return "0" + mill.ToString();
            }
            else
            {
                return mill.ToString();
            }
        }

        /// <summary>
        /// A non-empty module title wins over the path. If Path throws on the path, the item is
        /// renamed "Plugin: Error" and SourceFile becomes "Error.plyevent", which
        /// PlaylistItem_Create checks for.
        /// </summary>
        public void SetSourceFile(string elm, string moduletitle)
        {
            SourceFile = elm;
            if (moduletitle != "")
            {
                this.GetFileNameOnly = moduletitle;
                filename.Text = moduletitle;
            }
            else
            {
                try
                {
                    this.GetFileNameOnly = Path.GetFileNameWithoutExtension(SourceFile);
                    filename.Text = this.GetFileNameOnly;

                }
                catch
                {
                    this.GetFileNameOnly = "Plugin: Error";
                    this.SourceFile = "Error.plyevent";
                    filename.Text = this.GetFileNameOnly;
                }
            }
        }

        /// <summary>
        /// In offline mode only the clock time is shown; otherwise the culture's abbreviated day
        /// name is added, as in "Mon, 08:00:00".
        /// </summary>
        public void SetStartTime(DateTime elm)
        {
            StartTime = elm;
            if (PlayListMainCom.isOffline)
            {
                starttime.Text = elm.ToString("HH:mm:ss");
            }
            else
            {
                starttime.Text = elm.ToString("ddd, HH:mm:ss");
            }
        }

        /// <summary>
        /// Draws the in, out and duration labels as hh:mm:ss:ff. The hh part is the hours component
        /// only, so whole days are not shown. The first call with an unknown original length takes
        /// the current duration as the baseline. For example, with in 00:00:10, out 00:01:00 and
        /// original 00:01:00, the duration is 50 s and the labels turn bold and italic.
        /// </summary>
        public void SetDuration()
        {

            tcin_label.Content = TC_IN.ToString(@"hh\:mm\:ss") + ":" + GetFrames(TC_IN);
            tcout_label.Content = TC_OUT.ToString(@"hh\:mm\:ss") + ":" + GetFrames(TC_OUT);
            alertwait.Visibility = Visibility.Collapsed;
            TimeSpan NewDur = (TC_OUT - TC_IN);
            TOTAL_DURATION = NewDur;

            if (TOTAL_ORIGINAL_DURATION.TotalMilliseconds == 0)
            {
                TOTAL_ORIGINAL_DURATION = TOTAL_DURATION;
            }
            if (TOTAL_ORIGINAL_DURATION != TOTAL_DURATION)
            {
                tcin_label.FontWeight = FontWeights.Bold;
                tcout_label.FontWeight = tcin_label.FontWeight;
                tcin_label.FontStyle = FontStyles.Italic;
                tcout_label.FontStyle = tcin_label.FontStyle;
            }
            else
            {
                tcin_label.FontWeight = FontWeights.Normal;
                tcout_label.FontWeight = tcin_label.FontWeight;
                tcin_label.FontStyle = FontStyles.Normal;
                tcout_label.FontStyle = tcin_label.FontStyle;
            }


            durationtime.Text = NewDur.ToString(@"hh\:mm\:ss") + ":" + GetFrames(NewDur);
        }

        /// <summary>
        /// Select and UnSelect keep the selector overlay in step with IsSelected.
        /// </summary>
        public void Select()
        {
            this.selector.Visibility = Visibility.Visible;
            this.IsSelected = true;
        }

        public void UnSelect()
        {
            this.selector.Visibility = Visibility.Collapsed;
            this.IsSelected = false;
        }

        private void tcout_label_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Return closes the editor in all cases. Only text exactly 11 characters long, in the form
        /// hh:mm:ss:ff, is applied. The frames are converted to milliseconds and added to the
        /// parsed clock time; at 25, "00:01:30:12" gives 00:01:30.480. Any exception is swallowed,
        /// and the labels are left to BeginCalculate.
        /// </summary>
        private void untilbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                untilbox.Visibility = Visibility.Collapsed;
                try
                {
                    if (untilbox.Text.Length == 11)
                    {
                        double h = Convert.ToDouble(untilbox.Text.Split(':')[0].ToString());
                        double m = Convert.ToDouble(untilbox.Text.Split(':')[1].ToString());
                        double s = Convert.ToDouble(untilbox.Text.Split(':')[2].ToString());
                        double f = Convert.ToDouble(untilbox.Text.Split(':')[3].ToString());
                        //CASPARCG FRAME TO MILL SEC
                        int nn = Convert.ToInt32(Math.Round(f * (1000 / PlayListMainCom.InitInst.GlobalFramesinterlaced)));
                        // If the built time text does not parse, TC_OUT stays at zero, so only the
                        // frame milliseconds end up in it.
                        TC_OUT = new TimeSpan(0);

                        if (TimeSpan.TryParse(h.ToString() + ":" + m.ToString() + ":" + s.ToString(), out TC_OUT))
                        {
                            TC_OUT = TimeSpan.Parse(h.ToString() + ":" + m.ToString() + ":" + s.ToString());
                        }


                        TC_OUT = TC_OUT.Add(new TimeSpan(0, 0, 0, 0, nn));

                        PlayListMainCom.BeginCalculate();


                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Same parsing as untilbox_KeyDown, but the result goes into TC_IN.
        /// </summary>
        private void startbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                startbox.Visibility = Visibility.Collapsed;
                try
                {
                    if (startbox.Text.Length == 11)
                    {
                        double h = Convert.ToDouble(startbox.Text.Split(':')[0].ToString());
                        double m = Convert.ToDouble(startbox.Text.Split(':')[1].ToString());
                        double s = Convert.ToDouble(startbox.Text.Split(':')[2].ToString());
                        double f = Convert.ToDouble(startbox.Text.Split(':')[3].ToString());
                        //CASPARCG FRAME TO MILL SEC
                        int nn = Convert.ToInt32(Math.Round(f * (1000 / PlayListMainCom.InitInst.GlobalFramesinterlaced)));
                   
                        TC_IN = new TimeSpan(0);

                        if (TimeSpan.TryParse(h.ToString() + ":" + m.ToString() + ":" + s.ToString(), out TC_IN))
                        {
                            TC_IN = TimeSpan.Parse(h.ToString() + ":" + m.ToString() + ":" + s.ToString());
                        }
                        TC_IN = TC_IN.Add(new TimeSpan(0, 0, 0, 0, nn));
                        PlayListMainCom.BeginCalculate();

                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Hides every inline editor without applying any value it holds.
        /// </summary>
        public void ClearFields()
        {
            untilbox.Visibility = Visibility.Collapsed;
            startbox.Visibility = Visibility.Collapsed;
            fixitem.Visibility = Visibility.Collapsed;
            nametextbox.Visibility = Visibility.Collapsed;
            whereloop.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The out point can be edited unless the item has already run or is a Hold, GoTo or Fix
        /// event. The editor is filled with the label's current text so the user edits in place.
        /// </summary>
        private void tcout_label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CurrentState != "ASRUN" && SourceFile != "Hold.plyevent" && SourceFile != "GoTo.plyevent" && SourceFile != "Fix.plyevent")
            {
                untilbox.Text = tcout_label.Content.ToString();
                untilbox.Visibility = Visibility.Visible;
                untilbox.Focus();
            }
        }

        /// <summary>
        /// The in point can be edited only while the item is in FOLLOW and is not a module.
        /// </summary>
        private void tcin_label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CurrentState == "FOLLOW" && !isModule)
            {
                startbox.Text = tcin_label.Content.ToString();
                startbox.Visibility = Visibility.Visible;
                startbox.Focus();
            }

        }

        /// <summary>
        /// Writes StartTime directly instead of going through SetStartTime, so starttime text is
        /// not changed here. Text that DateTime.TryParse rejects is ignored.
        /// </summary>
        private void newtime_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                fixitem.Visibility = Visibility.Collapsed;
                try
                {
                    if (DateTime.TryParse(newtime.Text, out DateTime newtimes) == true)
                    {
                        StartTime = DateTime.Parse(newtime.Text);
                        PlayListMainCom.BeginCalculate();
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// Renames only the displayed name and GetFileNameOnly; SourceFile is unchanged.
        /// </summary>
        private void nametextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                nametextbox.Visibility = Visibility.Collapsed;
                try
                {
                    filename.Text = nametextbox.Text;
                    GetFileNameOnly = nametextbox.Text;
                    PlayListMainCom.BeginCalculate();
                }
                catch { }
            }
        }

        /// <summary>
        /// The selected item's ToString becomes the display name; a cleared selection (null)
        /// changes nothing.
        /// </summary>
        private void whereloop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (whereloop.SelectedItem != null)
            {
                filename.Text = whereloop.SelectedItem.ToString();
                GetFileNameOnly = filename.Text;
                PlayListMainCom.BeginCalculate();
            }

        }

        private void filenamezwei_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }


        private void filename_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
