/*
 * Manages the logo and CG bullets attached to playlist items and drives them on the video server.
 * LogoLevel and CGLayerCheck attach bullets from the InitInstance logo and CG tables
 * automatically, by matching keyword lists against the item's file name. LoadLogoCGByID attaches
 * bullets by index. PlayCG fires CG bullets when UpTime or DownTime matches their configured
 * marks. PlayLogoByID starts logos in play mode and, in cue mode, clears logos the next item does
 * not carry. CurrentLogos is the state shared between the two PlayLogoByID modes, so logos already
 * running are neither restarted nor cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.IO;

namespace DorleZo.classes
{
    public class CGLayer
    {

        public void PlayCG(playlist_item Item, VideoServer vidserverclass, TimeSpan UpTime, TimeSpan DownTime, PlayList PlayListForm)
        {
            // Finds the first Comment.plyevent entry at or after the ONAIR item. isonair stays
            // true once set, so entries before the on-air one are ignored. The short name found is
            // passed with every CG command.
            bool isonair = false;
            string NextComment = "";
            foreach (playlist_item item in PlayListForm.PlayListHost.Children) {
                if (item.CurrentState == "ONAIR")
                {
                    isonair = true;
                }
                    if (item.SourceFile == "Comment.plyevent" & isonair)
                    {
                        if (NextComment == "")
                        {

                            NextComment = item.GetFileNameOnly;
                        }
                       
                    }
            }


            foreach (bullet_logocg li in Item.cglogopanel.Children)
            {
                if (li.CurrentBulletMode == "cg")
                {

                    // A zero mark turns that side off. Times are compared as hh:mm:ss text, so
                    // matching is to the whole second and the day part is ignored. Example:
                    // CGUpTime 00:00:05 with CGDuration 00:00:10 sends CGSource when UpTime reads
                    // 00:00:05 and an empty source at 00:00:15.
                    if (li.CGUpTime.TotalMilliseconds > 0)
                    {
                        if (li.CGUpTime.ToString("hh\\:mm\\:ss") == UpTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG(li.CGSource, li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile, NextComment,Item); }
                        if (li.CGUpTime.Add(li.CGDuration).ToString("hh\\:mm\\:ss") == UpTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG("", li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile, NextComment,Item); }

                      
                    }
                    // The downtime side works the other way round. Example: CGDowntime 00:00:30
                    // with duration 00:00:10 sends CGSource when DownTime reads 00:00:30 and an
                    // empty source at 00:00:20.
                    if (li.CGDowntime.TotalMilliseconds > 0)
                    {

                        if (li.CGDowntime.ToString("hh\\:mm\\:ss") == DownTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG(li.CGSource, li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile,NextComment, Item); }
                        if (li.CGDowntime.Subtract(li.CGDuration).ToString("hh\\:mm\\:ss") == DownTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG("", li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile,NextComment, Item); }

                       
                    }
                   
                }
            
            }
        
        
        
        }
        /// <summary>
        /// Adds a bullet for every table entry whose index equals id. mode selects the logo or the
        /// CG table, and any other mode adds nothing.
        /// </summary>
        public void LoadLogoCGByID(string id,string mode, playlist_item Item, InitInstance Init) {


            if (mode == "logo")
            {
                foreach (Dictionary<string, string> item in Init.LogoArray)
                {
                    if (item["LogoIndex"] == id)
                    {
                        bullet_logocg NewBullet = new bullet_logocg();

                        NewBullet.InitBullet("logo", item["LogoName"], Convert.ToInt32(item["LogoIndex"]),Convert.ToInt32(item["LogoDelay"]), null, Item);

                        

                        Item.cglogopanel.Children.Add(NewBullet);

                    }

                }
            
            }
            if (mode == "cg") {
                foreach (Dictionary<string, string> item in Init.CGArray)
                {
                    if (item["CGIndex"] == id)
                    {
                        bullet_logocg NewBullet = new bullet_logocg();

                        // InitBullet receives the CG settings as a positional list. This order is
                        // the same as in CGLayerCheck and must stay so.
                        ArrayList CGValues = new ArrayList();
                        CGValues.Add(item["CGIndex"]);
                        CGValues.Add(item["CGLayer"]);
                        CGValues.Add(item["CGUpTime"]);
                        CGValues.Add(item["CGDowntime"]);
                        CGValues.Add(item["CGDuration"]);
                        CGValues.Add(item["PostURL"]);
                        CGValues.Add(item["CGUri"]);
                        CGValues.Add(item["CGMix"]);

                        NewBullet.InitBullet("cg", item["CGName"], Convert.ToInt32(item["CGIndex"]), 0, CGValues, Item);
                        Item.cglogopanel.Children.Add(NewBullet);

                    }

                }
            }
        }
        public void CGLogoClear(playlist_item Item) {

             Item.cglogopanel.Children.Clear();


        }
        /// <summary>
        /// Attaches every logo whose AutoOn/AutoOff keywords select the item's file name; .plyevent
        /// items never get automatic logos.
        /// </summary>
        public void LogoLevel(InitInstance Init, playlist_item Item) {
            if (Path.GetExtension(Item.SourceFile) != ".plyevent")
            {

                foreach (Dictionary<string, string> item in Init.LogoArray)
                {

                    if (ShouldLogoOn(Item.SourceFile, item["AutoOn"], item["AutoOff"]))
                    {
                        bullet_logocg NewBullet = new bullet_logocg();
                        NewBullet.InitBullet("logo",item["LogoName"], Convert.ToInt32(item["LogoIndex"]), Convert.ToInt32(item["LogoDelay"]), null ,Item);
                        Item.cglogopanel.Children.Add(NewBullet);

                    }
                }
                                      


            }

            }
            /// <summary>
            /// Makes the same selection as LogoLevel, but from the CG table. The CG settings go in
            /// the positional list described in LoadLogoCGByID.
            /// </summary>
            public void CGLayerCheck(InitInstance Init, playlist_item Item) {


            if (Path.GetExtension(Item.SourceFile) != ".plyevent")
            {

                foreach (Dictionary<string, string> item in Init.CGArray)
                {

                    if (ShouldLogoOn(Item.SourceFile, item["AutoOn"], item["AutoOff"]))
                    {
                        bullet_logocg NewBullet = new bullet_logocg();

                        ArrayList CGValues = new ArrayList();
                        CGValues.Add(item["CGIndex"]);
                        CGValues.Add(item["CGLayer"]);
                        CGValues.Add(item["CGUpTime"]);
                        CGValues.Add(item["CGDowntime"]);
                        CGValues.Add(item["CGDuration"]);
                        CGValues.Add(item["PostURL"]);
                        CGValues.Add(item["CGUri"]);
                        CGValues.Add(item["CGMix"]);

                        NewBullet.InitBullet("cg",item["CGName"], Convert.ToInt32(item["CGIndex"]), 0, CGValues, Item);
                        Item.cglogopanel.Children.Add(NewBullet);


                    }
                }



            }

        }
            
       

            /// <summary>
            /// A match in AutoOn, or an AutoOn of *, switches the logo on, and a match in AutoOff
            /// then overrides it. Example: AutoOn news, AutoOff promo and the file NEWS_promo.mp4
            /// give true, then false, so no logo.
            /// </summary>
            private bool ShouldLogoOn(string SourceFile, string AutoOn, string AutoOff) {
            //onauto
            bool IsOn = false;
            if (FoundInString(SourceFile, AutoOn) || AutoOn == "*")
            {

                IsOn = true;
            }
            //offauto

            if (FoundInString(SourceFile, AutoOff) && AutoOff != "")
            {

                IsOn = false;
            }
            
            return IsOn;
         }

        /// <summary>
        /// Returns the last LogoArray entry whose LogoIndex equals LogoID, or null when none does.
        /// </summary>
        public Dictionary<string,string> CheckIfLogoInArray(InitInstance Init, int LogoID) {

            Dictionary<string, string> tmpArray = null;
            foreach (Dictionary<string, string> item in Init.LogoArray)
            {
                if (item["LogoIndex"] == LogoID.ToString())
                {
                    tmpArray = item;
                }
            
            }

            return tmpArray;
        
        }

        /// <summary>
        /// Logos this instance has started, each a string[] of LogoIndex, PlayLayer, LogoMix and
        /// LogoUri; IsLogoInArray looks only at the first element.
        /// </summary>
        public ArrayList CurrentLogos = new ArrayList();

        public bool IsLogoInArray(string LogoIndex) {

            bool found = false;
            foreach (string[] item in CurrentLogos)
            {

                if (item[0] == LogoIndex.ToString())
                {
                    found = true;
                }


            }
            return found;
        }


        /// <summary>
        /// Looks for the same upcoming comment as PlayCG, but in the main window's playlist.
        /// </summary>
        public void PlayLogoByID(InitInstance Init, playlist_item Item, VideoServer vidserv, string PlayMode,bool isreload=false)
        {
            bool isonair = false;
            string NextComment="";
            foreach (playlist_item item in  Init.ParentWindow.MainPlaylist.PlayListHost.Children)
            {
                if (item.CurrentState == "ONAIR")
                {
                    isonair = true;
                }
                if (item.SourceFile == "Comment.plyevent" & isonair)
                {
                    if (NextComment=="") { 

                    NextComment =item.GetFileNameOnly;
                    }

                }
            }


            // A reload forgets the tracked logos, so play mode restarts every logo the item
            // carries.
            if (isreload)
            {

                this.CurrentLogos = new ArrayList();

            }

            if (PlayMode == "play")
            {

                foreach (bullet_logocg item in Item.cglogopanel.Children)
                {

                    if (item.CurrentBulletMode == "logo")
                    {

                        Dictionary<string, string> tmpArray = CheckIfLogoInArray(Init, item.LogoID);

                        if (tmpArray != null)
                        {

                            // A logo that is already tracked is skipped, so it is not started
                            // twice across items that follow one another.
                            if (!IsLogoInArray(tmpArray["LogoIndex"]))
                            {

                                string[] curLogo = { tmpArray["LogoIndex"], tmpArray["PlayLayer"], tmpArray["LogoMix"], tmpArray["LogoUri"] };



                                vidserv.PlayLogoCG(tmpArray["LogoUri"], tmpArray["PlayLayer"], tmpArray["LogoMix"], item.LogoDelay, false, Item.SourceFile,NextComment,Item);
                                CurrentLogos.Add(curLogo);
                            }
                        }
                    }
                }
            }
            if (PlayMode == "cue")
            {
                // Rebuilds the tracked list from the logos the cued item also carries, taking
                // fresh values from LogoArray. All other tracked logos are cleared on the server.
                var KeptLogos = new ArrayList();

                foreach (string[] a in CurrentLogos) {
                    bool foundinclips = false;
                    foreach (bullet_logocg item in Item.cglogopanel.Children)
                    {

                        if (item.CurrentBulletMode == "logo")
                        {

                            if (item.LogoID.ToString() == a[0])
                            {

                                Dictionary<string, string> tmpArray = CheckIfLogoInArray(Init, item.LogoID);
                                string[] curLogo = { tmpArray["LogoIndex"], tmpArray["PlayLayer"], tmpArray["LogoMix"], tmpArray["LogoUri"] };
                                KeptLogos.Add(curLogo);
                                foundinclips = true;



                            }


                        }

                    }
                    if (!foundinclips) {
                        // Clears with an empty source on the logo's layer and mix. The delay is
                        // half the global cue when that is above 1. Example: GlobalCue 25 gives
                        // 12.5, which the default to-even rounding of Math.Round turns into 12;
                        // GlobalCue 1 stays 1.
                        double tmpcue = Convert.ToDouble(Init.GlobalCue);
                        if (tmpcue > 1) { tmpcue = Math.Round(tmpcue / 2); }
                        vidserv.PlayLogoCG("",a[1],a[2],Convert.ToInt32(tmpcue),false, Item.SourceFile,NextComment,Item);
                    }
                }



                this.CurrentLogos = KeptLogos;



            }

        }

        /// <summary>
        /// Splits keywords on commas and reports whether any non-empty one occurs in text, ignoring
        /// case. An empty keywords string finds nothing.
        /// </summary>
        private bool FoundInString(string text, string keywords)
        {
            bool found = false;
            string[] words = keywords.Split(',');
            foreach (string word in words)
            {
                if (word != "" && text.ToUpper().Contains(word.ToUpper()))
                {
                    found = true;
                }
            }
            return found;
        }
        
       
    }
}
