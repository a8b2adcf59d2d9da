/*
 * Recomputes the start and end time of every row in the on-screen playlist and rebuilds
 * MainCalcArray, a list of id, filename, start and end entries. Both calculate methods pick an
 * anchor time, walk the rows in order, add each row's trimmed length to a running total, and set
 * start and end from anchor plus total. A Fix module row resets the anchor to its own start time.
 * They also mark rows whose date differs from the tracked date, and write an end-of-list or
 * duration label. Begin_CalculateList also splits the first row carrying chapter data into one row
 * per chapter, then calls itself again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorleZo.classes;
using System.Collections;

namespace DorleZo
{
    class CalculatePlaylist
    {

        //This is the single global variable that is an array of arrays, containing id, filename, starttime, endtime. very lightweight list of the playlist
        public ArrayList MainCalcArray = null;

        /// <summary>
        /// The startup path copies stored times unchanged. Otherwise it picks an anchor,
        /// recalculates the times and calls DoUnsaved. After that it updates the footer label, then
        /// expands chapters and recurses.
        /// </summary>
        public void Begin_CalculateList(bool AppStart, PlayList PlayListForm, MainClass MainClassExecuter, PlayBrain PlayBrainClass, InitInstance InitClass)
        {
            // Holds the indexes of rows with chapter data. Only the first index is expanded per
            // call, and the recursive call rebuilds this list to find the next one.
            System.Collections.ArrayList alx = new System.Collections.ArrayList();
            MainCalcArray = new ArrayList();

            if (AppStart)//init on startup, dont take into consideration now date
            {
                foreach (playlist_item p in PlayListForm.PrimaryPlaylist.Children)
                {

                    ArrayList lst = new ArrayList();
                    lst.Add(p.UniqueID);
                    lst.Add(p.filename.Text);
                    lst.Add(p.StartTime);
                    lst.Add(p.EndTime);
                    MainCalcArray.Add(lst);

                    p.ShowPluginCommands();
                }
            }
            else
            {
                bool letscontinue = true;
                // Strips the time of day by formatting today's short date and parsing it back with
                // midnight appended. This relies on the current culture parsing its own short date
                // format.
                DateTime currentdate = DateTime.Parse(DateTime.Now.ToString("d") + " 00:00:00");
                DateTime nextrundate = DateTime.Parse(DateTime.Now.ToString("d") + " 00:00:00");

                // When nothing is on air, nothing is cued and nothing is playing, the anchor is
                // the first row's stored start. On an empty list the anchor is now plus 60
                // seconds.
                if (!InitClass.isOffline)
                {
                    ////get the first playlist item after the On Air or Cued item to evaluate from
                    if (PlayBrainClass.OnAirRow == null && PlayBrainClass.CueRow == null && !PlayListForm.IsPlaying)
                    {
                        if (PlayListForm.PrimaryPlaylist.Children.Count > 0)
                        {
                            playlist_item f = ((playlist_item)PlayListForm.PrimaryPlaylist.Children[0]);
                            nextrundate = f.StartTime;
                        }
                        else
                        {
                            nextrundate = DateTime.Now.AddSeconds(60);
                        }
                    }
                    else
                    {
                        // OnAirRow is assigned after CueRow, so when both exist the on-air row's
                        // start wins.
                        if (PlayBrainClass.CueRow != null)
                        { nextrundate = PlayBrainClass.CueRow.StartTime; }

                        if (PlayBrainClass.OnAirRow != null)
                        { nextrundate = PlayBrainClass.OnAirRow.StartTime; }

                        // Playing with neither row set skips the recalculation. DoUnsaved and the
                        // footer label are still updated.
                        if (PlayBrainClass.OnAirRow == null && PlayBrainClass.CueRow == null)
                        { letscontinue = false; }
                    }
                }
                else
                {
                    // Offline lists count from midnight today, so each row's time reads as its
                    // offset from the start of the list.
                    nextrundate = DateTime.Parse(DateTime.Now.ToString("d") + " 00:00:00");
                    letscontinue = true;
                }

                if (letscontinue)
                {
                    // Sum of TC_OUT minus TC_IN for the rows counted since the current anchor.
                    TimeSpan AccuTime = new TimeSpan(0);

                    foreach (playlist_item i in PlayListForm.PrimaryPlaylist.Children)
                    {
                        if (i.HasMediaChapter != "")
                        {
                            alx.Add(PlayListForm.GetIndexByItem(i));
                        }
                        i.ShowPluginCommands();

                        // Index of the on-air row, else of the cued row, else 0. It is recomputed
                        // for every row.
                        int startat = 0;
                        if (PlayBrainClass.OnAirRow != null)
                        {
                            startat = PlayListForm.GetIndexByItem(PlayBrainClass.OnAirRow);
                        }
                        else { if (PlayBrainClass.CueRow != null) { startat = PlayListForm.GetIndexByItem(PlayBrainClass.CueRow); } }
                        // ASRUN rows positioned after startat are passed to Push, while those at
                        // or before it are left alone. With no on-air or cued row, startat is 0,
                        // so any ASRUN row after the first is pushed.
                        if (i.CurrentState == "ASRUN")
                        {
                            if (PlayListForm.GetIndexByItem(i) > startat)
                            {
                                i.Push();
                            }
                        }
                        i.HoverOff();
                        // ASRUN and MustIngest rows get no new times and add nothing to AccuTime.
                        // They still take part in the day-change check below, using whatever
                        // StartTime they already hold.
                        if (!i.MustIngest && i.CurrentState != "ASRUN")
                        {
                            //fix time calculation, if its a module and the fix module, offset by its own start time.

                            if ((i.isModule) && (i.SourceFile == "Fix.plyevent") && (!i.FollowOnListLoad))
                            {
                                //just ditch the accu time, reset it and give it that as start time, effectively fixing the starttime. Fix items will fix following items ACCUTIME
                                i.SetStartTime(i.StartTime);
                                // Later rows now count from the fix row's own start.
                                // FollowOnListLoad being true skips this once, and it is reset
                                // below so the next calculation honours the fix.
                                nextrundate = i.StartTime;
                                AccuTime = new TimeSpan(0);
                            }
                            else
                            {
                                // Example: anchor 10:00, with earlier rows of 3 and 2 minutes,
                                // gives AccuTime 5 minutes and a start of 10:05.
                                i.SetStartTime(nextrundate.AddMilliseconds(AccuTime.TotalMilliseconds));
                            }

                            // Example: TC_IN 00:00:10 and TC_OUT 00:03:10 add 3 minutes. The value
                            // is read before SetDuration and ClearFields run on the row.
                            TimeSpan DiffCheck = i.TC_OUT - i.TC_IN;
                            i.SetDuration();
                            i.FollowOnListLoad = false;
                            i.ClearFields();
                            AccuTime = AccuTime.Add(DiffCheck);

                            // End is anchor plus the total including this row. It equals the next
                            // counted row's start unless that row is a fix.
                            i.SetEndTime(nextrundate.AddMilliseconds(AccuTime.TotalMilliseconds));


                            i.Opacity = 1;


                            ArrayList lst = new ArrayList();
                            lst.Add(i.UniqueID);
                            lst.Add(i.filename.Text);
                            lst.Add(i.StartTime);
                            lst.Add(i.EndTime);
                            MainCalcArray.Add(lst);
                        }



                        // Dates are compared as yyyy-MM-dd strings. currentdate starts at midnight
                        // today, so the first row that does not start today shows the marker.
                        if (currentdate.ToString("yyyy-MM-dd") != i.StartTime.ToString("yyyy-MM-dd"))
                        {
                            currentdate = i.StartTime;
                            i.daychange.Visibility = System.Windows.Visibility.Visible;
                        }
                        else { i.daychange.Visibility = System.Windows.Visibility.Hidden; }
                    }
                }
                PlayListForm.DoUnsaved();
            }

            // The end is the last row's StartTime plus TOTAL_DURATION, not its EndTime.
            if (PlayListForm.PrimaryPlaylist.Children.Count > 0)
            {
                playlist_item el = ((playlist_item)PlayListForm.PrimaryPlaylist.Children[PlayListForm.PrimaryPlaylist.Children.Count - 1]);
                DateTime x = el.StartTime.AddMilliseconds(el.TOTAL_DURATION.TotalMilliseconds);
                if (InitClass.isOffline)
                {
                    // HH:mm:ss shows time of day, so a 25-hour offline list reads 01:00:00.
                    PlayListForm.untillab.Content = "Duration: " + x.ToString("HH:mm:ss");
                }
                else
                {
                    PlayListForm.untillab.Content = "End of List: " + x.ToString("ddd") + " " + x.ToString("d") + " " + x.ToString("HH:mm:ss");
                }
            }

            // Only the first recorded row is expanded here. Its chapters are inserted before it,
            // the row itself is removed, and the list is recalculated.
            if (alx.Count > 0)
            {
                try
                {
                    int litem = Convert.ToInt32(alx[0]);
                    playlist_item theItem = ((playlist_item)PlayListForm.PrimaryPlaylist.Children[litem]);
                     System.Web.Script.Serialization.JavaScriptSerializer serializer2 = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // Expects an object with a "chapters" array. Each entry has time_base,
                        // start, end, id and optional tags.title.
                        dynamic obj2 = serializer2.DeserializeObject(theItem.HasMediaChapter);
                        foreach (var j in obj2["chapters"])
                        {
                            // Only millisecond time bases are used. Start and end must parse as
                            // whole integers, otherwise that chapter is skipped.
                            if (Convert.ToString(j["time_base"]) == "1/1000")
                            {
                          string  SourceIn = Convert.ToString(j["start"]);
                                string  SourceOut =Convert.ToString( j["end"]);
                                int sin = 0;
                                int eou = 0;
                                if (int.TryParse(SourceIn,out sin))
                                {
                                    if (int.TryParse(SourceOut,out eou))
                                    {
                                        // Example: start 90000 becomes 00:01:30.
                                        TimeSpan inT =new TimeSpan(0,0,0,0,sin);
                                        TimeSpan outT= new TimeSpan(0,0,0,0,eou);
                                        // The title is the filename plus the chapter's tag title
                                        // in brackets, or its id if there is no title.
                                        playlist_item newitm=  AddChapter(PlayListForm, theItem, theItem.filename.Text+" [" + (j.ContainsKey("tags") && j["tags"].ContainsKey("title") ? j["tags"]["title"] : j["id"]) + "]", inT, outT);
                                        // Inserting at litem and then incrementing keeps the
                                        // chapters in order and pushes the source row forward.
                                        // Example: source at index 4 with two chapters puts the
                                        // chapters at 4 and 5 and the source at 6.
                                        PlayListForm.PrimaryPlaylist.Children.Insert(litem, newitm);
                                        litem++;
                                    }
                                }
  
                            }
                        }
                    theItem = null;
 // The source row is removed even if no chapter qualified. If an exception occurs before this
 // line, the row stays and no recursion happens.
 PlayListForm.PrimaryPlaylist.Children.RemoveAt(litem);
                    // Each level expands one chaptered row, so the recursion depth equals the
                    // number of such rows.
                    Begin_CalculateList(AppStart, PlayListForm, MainClassExecuter, PlayBrainClass, InitClass);
                }
                catch (Exception e)
                { System.Diagnostics.Trace.WriteLine(e.ToString()); }
                alx.Clear();
            }
        }


        /// <summary>
        /// Builds a new row for one chapter with a fresh id and the chapter's in and out points. It
        /// copies the source's start, end, module flag, source file, plug-in commands and
        /// categories. Times are recalculated by the next pass.
        /// </summary>
        private playlist_item AddChapter(PlayList PlayListForm, playlist_item CopyItem, string title, TimeSpan TC_IN, TimeSpan TC_OUT)
        {
            playlist_item itm = null;
            string logos = "";
            // Logo and CG ids are gathered in two passes as comma-separated strings with a
            // trailing comma. Example: logos 3 and 7 give "3,7,".
            foreach (bullet_logocg b in CopyItem.cglogopanel.Children)
            {
                if (b.CurrentBulletMode == "logo")
                {
                    logos += b.LogoID.ToString() + ",";
                }
            }
            string cgs = "";
            foreach (bullet_logocg b in CopyItem.cglogopanel.Children)
            {
                if (b.CurrentBulletMode == "cg")
                {
                    cgs += b.LogoID.ToString() + ",";
                }
            }

            // The "N" format gives 32 hex digits without hyphens.
            string newguid = System.Guid.NewGuid().ToString("N");

            itm = PlayListForm.InitInst.LoadByString(newguid, TC_IN.ToString(), TC_OUT.ToString(), CopyItem.StartTime.ToString(), CopyItem.EndTime.ToString(), "", CopyItem.isModule.ToString(), CopyItem.TOTAL_ORIGINAL_DURATION.ToString(), title, CopyItem.SourceFile, PlayListForm, logos, cgs, CopyItem.PlugInsCommands,CopyItem.Cats);


            return itm;
        }
        /// <summary>
        /// Same time calculation without chapter expansion, ShowPluginCommands or DoUnsaved. It
        /// always recalculates, whatever the offline or playing state.
        /// </summary>
        public void Begin_CalculateList2(bool IsStartUp,PlayList PlayListForm, MainClass MainClassExecuter, PlayBrain PlayBrainClass, InitInstance InitClass)
        {
            MainCalcArray = new ArrayList();

            if (IsStartUp)//init on startup, dont take into consideration now date
            {
                foreach (playlist_item p in PlayListForm.PrimaryPlaylist.Children)
                {

                    ArrayList lst = new ArrayList();
                    lst.Add(p.UniqueID);
                    lst.Add(p.filename.Text);
                    lst.Add(p.StartTime);
                    lst.Add(p.EndTime);
                    MainCalcArray.Add(lst);

                  
                }
            }
            else
            {
              // Null until the first row is seen, so the first row never shows the day-change
              // marker.
              DateTime? currentdate = null;
             DateTime nextrundate = DateTime.Parse(DateTime.Now.ToString("d") + " 00:00:00");

                    ////get the first playlist item after the On Air or Cued item to evaluate from
                    if (PlayListForm.PrimaryPlaylist.Children.Count ==0)
                    {


                            // An empty list or a stopped list anchors at midnight today, and a
                            // playing list anchors at the first row's start. The on-air row, else
                            // the cued row, then overrides either choice.
                            nextrundate = DateTime.Parse(DateTime.Now.ToString("d") + " 00:00:00");
           
                    }
                    else
                    {
                        if (!PlayListForm.IsPlaying)
                        {
                         nextrundate = DateTime.Parse(DateTime.Now.ToString("d") + " 00:00:00");
           
                        }
                        else
                        {
                      playlist_item f = ((playlist_item)PlayListForm.PrimaryPlaylist.Children[0]);
                            nextrundate = f.StartTime;
                        }
          

                    }

                    if (PlayBrainClass.OnAirRow != null)
                        { nextrundate = PlayBrainClass.OnAirRow.StartTime; }
                    else
                    {
                        if (PlayBrainClass.CueRow != null)
                        { nextrundate = PlayBrainClass.CueRow.StartTime; }
                    }


                    TimeSpan AccuTime = new TimeSpan(0);

                    // Per-row handling matches Begin_CalculateList: ASRUN push, fix-module
                    // anchoring and accumulation of trimmed lengths.
                    foreach (playlist_item i in PlayListForm.PrimaryPlaylist.Children)
                    {

                        int startat = 0;
                        if (PlayBrainClass.OnAirRow != null)
                        {
                            startat = PlayListForm.GetIndexByItem(PlayBrainClass.OnAirRow);
                        }
                        else { if (PlayBrainClass.CueRow != null) { startat = PlayListForm.GetIndexByItem(PlayBrainClass.CueRow); } }
                        if (i.CurrentState == "ASRUN")
                        {
                            if (PlayListForm.GetIndexByItem(i) > startat)
                            {
                                i.Push();
                            }
                        }
                        i.HoverOff();
                        if (!i.MustIngest && i.CurrentState != "ASRUN")
                        {
                            //fix time calculation, if its a module and the fix module, offset by its own start time.

                            if ((i.isModule) && (i.SourceFile == "Fix.plyevent") && (!i.FollowOnListLoad))
                            {
                                //just ditch the accu time, reset it and give it that as start time, effectively fixing the starttime. Fix items will fix following items ACCUTIME
                                i.SetStartTime(i.StartTime);
                                nextrundate = i.StartTime;
                                AccuTime = new TimeSpan(0);
                            }
                            else
                            {
                                i.SetStartTime(nextrundate.AddMilliseconds(AccuTime.TotalMilliseconds));
                            }

                            TimeSpan DiffCheck = i.TC_OUT - i.TC_IN;
                            i.SetDuration();
                            i.FollowOnListLoad = false;
                            i.ClearFields();
                            AccuTime = AccuTime.Add(DiffCheck);

                            i.SetEndTime(nextrundate.AddMilliseconds(AccuTime.TotalMilliseconds));


                            i.Opacity = 1;


                            ArrayList lst = new ArrayList();
                            lst.Add(i.UniqueID);
                            lst.Add(i.filename.Text);
                            lst.Add(i.StartTime);
                            lst.Add(i.EndTime);
                            MainCalcArray.Add(lst);
                        }



                      
                        if (!currentdate.HasValue)
                        {
                            currentdate = i.StartTime;
                        }
                        // Each later row is compared with the date of the last row that changed
                        // day.
                        if (currentdate.Value.ToString("yyyy-MM-dd") != i.StartTime.ToString("yyyy-MM-dd"))
                        {
                            currentdate = i.StartTime;
                            i.daychange.Visibility = System.Windows.Visibility.Visible;
                        }
                        else { i.daychange.Visibility = System.Windows.Visibility.Hidden; }
                    }
            }

            // Footer label is computed as in Begin_CalculateList, from the last row's StartTime
            // plus TOTAL_DURATION.
            if (PlayListForm.PrimaryPlaylist.Children.Count > 0)
            {
                playlist_item el = ((playlist_item)PlayListForm.PrimaryPlaylist.Children[PlayListForm.PrimaryPlaylist.Children.Count - 1]);
                DateTime x = el.StartTime.AddMilliseconds(el.TOTAL_DURATION.TotalMilliseconds);
                if (InitClass.isOffline)
                {
                    PlayListForm.untillab.Content = "Duration: " + x.ToString("HH:mm:ss");
                }
                else
                {
                    PlayListForm.untillab.Content = "End of List: " + x.ToString("ddd") + " " + x.ToString("d") + " " + x.ToString("HH:mm:ss");
                }
            }

          
        }
    }
}
