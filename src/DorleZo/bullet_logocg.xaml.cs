/*
 * A small badge that stands for one logo or CG entry attached to a playlist item. InitBullet must
 * run first: it keeps the parent item and fills the public fields for either mode. The mouse
 * handlers then remove the badge from the parent's cglogopanel. When the parent is on air,
 * removing a logo badge also has the parent's CG layers cue a logo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DorleZo
{
    public partial class bullet_logocg : UserControl
    {
        public string CurrentBulletMode;
        public int LogoID;
        public int LogoDelay;
        public int CGID;
        public int CGLayer;
        public TimeSpan CGUpTime = new TimeSpan(0);
        public TimeSpan CGDowntime = new TimeSpan(0);
        public TimeSpan CGDuration = new TimeSpan(0);
        public bool PostURL = false;
        public string CGSource;
        public int CGMix;
        playlist_item MyParent;
        public bullet_logocg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// In "cg" mode, CGValues needs at least eight entries in this order: id, layer, up time,
        /// down time, duration, post-URL flag, source, mix. LogoDelayer is ignored in that mode. In
        /// "logo" mode, CGValues is ignored. The parent is stored before the mode checks, so the
        /// badge can still be deleted if the mode matches neither.
        /// </summary>
        public void InitBullet(string BulletMode,string BulletName,int CurrentLogo,int LogoDelayer,ArrayList CGValues,playlist_item ParentPanel)
        {
            MyParent = ParentPanel;
            if (BulletMode == "cg")
            {
                CurrentBulletMode = BulletMode;
                LogoText.Text = BulletName;
                CGID = Convert.ToInt32(CGValues[0]);
                LogoID = CurrentLogo;
                CGLayer = Convert.ToInt32(CGValues[1]);
                CGUpTime = new TimeSpan(0);
                // If the text does not parse, TryParse sets the out value to zero. So "00:00:05"
                // gives 5 seconds and "abc" gives zero.
                if (TimeSpan.TryParse(CGValues[2].ToString(), out CGUpTime))
                {
                    CGUpTime = TimeSpan.Parse(CGValues[2].ToString());
                }
                CGDowntime = new TimeSpan(0);
                if (TimeSpan.TryParse(CGValues[3].ToString(), out CGDowntime))
                {
                    CGDowntime = TimeSpan.Parse(CGValues[3].ToString());
                }
                CGDuration = new TimeSpan(0);
                if (TimeSpan.TryParse(CGValues[4].ToString(), out CGDuration))
                {
                    CGDuration = TimeSpan.Parse(CGValues[4].ToString());
                }
                // Convert.ToBoolean accepts "True" or "False" text and throws on anything else,
                // such as "1".
                PostURL = Convert.ToBoolean(CGValues[5]);
                CGSource = CGValues[6].ToString();
                CGMix = Convert.ToInt32(CGValues[7]);

                LogoHolder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#f9f871");
                LogoHolder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#f9f871");
            }
            // This is a separate check, not an else. Any other mode string leaves the fields and
            // colours as they are.
            if (BulletMode == "logo")
            {
                CurrentBulletMode = BulletMode;
                LogoText.Text = BulletName;
                LogoID = CurrentLogo;
                LogoDelay = LogoDelayer;
                LogoHolder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#00e8e5"); ;
                LogoHolder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00e8e5"); 
            }
        }

        private void deleteme_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The parent item is marked through its Tag before the badge takes itself out of the
            // parent's panel.
            MyParent.Tag = true;
            MyParent.cglogopanel.Children.Remove(this);
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
            // Only a right-click acts. Removal depends on the parent's state and on this badge's
            // mode.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (MyParent.isAvailable == true)
                {
                    MyParent.cglogopanel.Children.Remove(this);
                }
                if (MyParent.CurrentState == "ONAIR")
                {
                    if (CurrentBulletMode == "logo")
                    {
                        MyParent.cglogopanel.Children.Remove(this);
                        // After removal, the logo is cued ("cue", false) through the parent's CG
                        // layers, using the parent item and its video server.
                        MyParent.PlayListMainCom.InitInst.CGLayers.PlayLogoByID(MyParent.PlayListMainCom.InitInst, MyParent, MyParent.PlayListMainCom.VideoServerClass, "cue", false);
                    }
                    if (CurrentBulletMode == "cg")
                    {
                        MyParent.cglogopanel.Children.Remove(this);
                    }

                }
            }
            
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            
        }
    }
}
