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

        public void PlayCG(playlist_item Item, VideoServer vidserverclass, TimeSpan UpTime, TimeSpan DownTime, PlayList PlayLister)
        {
            bool isonair = false;
            string ff = "";
            foreach (playlist_item item in PlayLister.PlayListHost.Children) {
                if (item.CurrentState == "ONAIR")
                {
                    isonair = true;
                }
                    if (item.SourceFile == "Comment.plyevent" & isonair)
                    {
                        if (ff == "")
                        {

                            ff = item.GetFileNameOnly;
                        }
                       
                    }
            }


            foreach (bullet_logocg li in Item.cglogopanel.Children)
            {
                if (li.CurrentBulletMode == "cg")
                {

                    if (li.CGUpTime.TotalMilliseconds > 0)
                    {
                        if (li.CGUpTime.ToString("hh\\:mm\\:ss") == UpTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG(li.CGSource, li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile, ff,Item); }
                        if (li.CGUpTime.Add(li.CGDuration).ToString("hh\\:mm\\:ss") == UpTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG("", li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile, ff,Item); }

                      
                    }
                    if (li.CGDowntime.TotalMilliseconds > 0)
                    {

                        if (li.CGDowntime.ToString("hh\\:mm\\:ss") == DownTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG(li.CGSource, li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile,ff, Item); }
                        if (li.CGDowntime.Subtract(li.CGDuration).ToString("hh\\:mm\\:ss") == DownTime.ToString("hh\\:mm\\:ss")) { vidserverclass.PlayLogoCG("", li.CGLayer.ToString(), li.CGMix.ToString(), 0, li.PostURL, Item.SourceFile,ff, Item); }

                       
                    }
                   
                }
            
            }
        
        
        
        }
        public void LoadLogoCGByID(string id,string mode, playlist_item Item, InitInstance Init) {


            if (mode == "logo")
            {
                ArrayList tmpAr = Init.LogoArray;
                foreach (Dictionary<string, string> item in tmpAr)
                {
                    if (item["LogoIndex"] == id)
                    {
                        bullet_logocg tmppit = new bullet_logocg();

                        tmppit.InitBullet("logo", item["LogoName"], Convert.ToInt32(item["LogoIndex"]),Convert.ToInt32(item["LogoDelay"]), null, Item);

                        

                        Item.cglogopanel.Children.Add(tmppit);

                    }

                }
            
            }
            if (mode == "cg") {
                ArrayList tmpAr = Init.CGArray;
                foreach (Dictionary<string, string> item in tmpAr)
                {
                    if (item["CGIndex"] == id)
                    {
                        bullet_logocg tmppit = new bullet_logocg();

                        ArrayList adata = new ArrayList();
                        adata.Add(item["CGIndex"]);
                        adata.Add(item["CGLayer"]);
                        adata.Add(item["CGUpTime"]);
                        adata.Add(item["CGDowntime"]);
                        adata.Add(item["CGDuration"]);
                        adata.Add(item["PostURL"]);
                        adata.Add(item["CGUri"]);
                        adata.Add(item["CGMix"]);

                        tmppit.InitBullet("cg", item["CGName"], Convert.ToInt32(item["CGIndex"]), 0, adata, Item);
                        Item.cglogopanel.Children.Add(tmppit);

                    }

                }
            }
        }
        public void CGLogoClear(playlist_item Item) {

             Item.cglogopanel.Children.Clear();


        }
        public void LogoLevel(InitInstance Init, playlist_item Item) {
            if (Path.GetExtension(Item.SourceFile) != ".plyevent")
            {

                ArrayList logosArray = Init.LogoArray;
                Dictionary<string, string> tmpArray = null;
                foreach (Dictionary<string, string> item in logosArray)
                {

                    bool shouldit = ShouldLogoOn(Item.SourceFile, item["AutoOn"], item["AutoOff"]);
                    if (shouldit)
                    {
                        tmpArray = item;
                        bullet_logocg tmppit = new bullet_logocg();
                        tmppit.InitBullet("logo",tmpArray["LogoName"], Convert.ToInt32(tmpArray["LogoIndex"]), Convert.ToInt32(tmpArray["LogoDelay"]), null ,Item);
                        Item.cglogopanel.Children.Add(tmppit);

                    }
                }
                                      


            }

            }
            public void CGLayerCheck(InitInstance Init, playlist_item Item) {


            if (Path.GetExtension(Item.SourceFile) != ".plyevent")
            {

                ArrayList cgArray = Init.CGArray;
                Dictionary<string, string> tmpArray = null;
                foreach (Dictionary<string, string> item in cgArray)
                {

                    bool shouldit = ShouldLogoOn(Item.SourceFile, item["AutoOn"], item["AutoOff"]);
                    if (shouldit)
                    {
                        tmpArray = item;
                        bullet_logocg tmppit = new bullet_logocg();

                        ArrayList adata = new ArrayList();
                        adata.Add(tmpArray["CGIndex"]);
                        adata.Add(tmpArray["CGLayer"]);
                        adata.Add(tmpArray["CGUpTime"]);
                        adata.Add(tmpArray["CGDowntime"]);
                        adata.Add(tmpArray["CGDuration"]);
                        adata.Add(tmpArray["PostURL"]);
                        adata.Add(tmpArray["CGUri"]);
                        adata.Add(tmpArray["CGMix"]);

                        tmppit.InitBullet("cg",tmpArray["CGName"], Convert.ToInt32(tmpArray["CGIndex"]), 0, adata, Item);
                        Item.cglogopanel.Children.Add(tmppit);


                    }
                }



            }

        }
            
       

            private bool ShouldLogoOn(string SourceFile, string AutoOn, string AutoOff) {
            //onauto
            bool ff = false;
            if (FoundInString(SourceFile, AutoOn) || AutoOn == "*")
            {

                ff = true;
            }
            //offauto

            if (FoundInString(SourceFile, AutoOff) && AutoOff != "")
            {

                ff = false;
            }
            
            return ff;
         }

        public Dictionary<string,string> CheckIfLogoInArray(InitInstance Init, int LogoID) {

            Dictionary<string, string> tmpArray = null;
            ArrayList LogoArray = Init.LogoArray;
            foreach (Dictionary<string, string> item in LogoArray)
            {
                if (item["LogoIndex"] == LogoID.ToString())
                {
                    tmpArray = item;
                }
            
            }

            return tmpArray;
        
        }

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


        public void PlayLogoByID(InitInstance Init, playlist_item Item, VideoServer vidserv, string PlayMode,bool isreload=false)
        {
            bool isonair = false;
            string ff="";
            foreach (playlist_item item in  Init.ParentWindow.MainPlaylist.PlayListHost.Children)
            {
                if (item.CurrentState == "ONAIR")
                {
                    isonair = true;
                }
                if (item.SourceFile == "Comment.plyevent" & isonair)
                {
                    if (ff=="") { 

                    ff =item.GetFileNameOnly;
                    }

                }
            }


            if (isreload)
            {

                ArrayList atmp = new ArrayList();
                this.CurrentLogos = (ArrayList)atmp.Clone();

            }

            if (PlayMode == "play")
            {

                foreach (bullet_logocg item in Item.cglogopanel.Children)
                {

                    if (item.LogoMode == "logo")
                    {

                        Dictionary<string, string> tmpArray = CheckIfLogoInArray(Init, item.LogoID);

                        if (tmpArray != null)
                        {

                            if (!IsLogoInArray(tmpArray["LogoIndex"]))
                            {

                                string[] curLogo = { tmpArray["LogoIndex"], tmpArray["PlayLayer"], tmpArray["LogoMix"], tmpArray["LogoUri"] };



                                vidserv.PlayLogoCG(tmpArray["LogoUri"], tmpArray["PlayLayer"], tmpArray["LogoMix"], item.LogoDelay, false, Item.SourceFile,ff,Item);
                                CurrentLogos.Add(curLogo);
                            }
                        }
                    }
                }
            }
            if (PlayMode == "cue")
            {
                var tmpremoveArray = new ArrayList();

                foreach (string[] a in CurrentLogos) {
                    bool foundinclips = false;
                    foreach (bullet_logocg item in Item.cglogopanel.Children)
                    {

                        if (item.LogoMode == "logo")
                        {

                            if (item.LogoID.ToString() == a[0])
                            {

                                Dictionary<string, string> tmpArray = CheckIfLogoInArray(Init, item.LogoID);
                                string[] curLogo = { tmpArray["LogoIndex"], tmpArray["PlayLayer"], tmpArray["LogoMix"], tmpArray["LogoUri"] };
                                tmpremoveArray.Add(curLogo);
                                foundinclips = true;



                            }


                        }

                    }
                    if (!foundinclips) {
                        double tmpcue = Convert.ToDouble(Init.GlobalCue);
                        if (tmpcue > 1) { tmpcue = Math.Round(tmpcue / 2); }
                        vidserv.PlayLogoCG("",a[1],a[2],Convert.ToInt32(tmpcue),false, Item.SourceFile,ff,Item);
                    }
                }



                this.CurrentLogos = (ArrayList)tmpremoveArray.Clone();



            }

        }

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
