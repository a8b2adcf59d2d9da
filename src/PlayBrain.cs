/*
 * Drives playout on each call: it decides which playlist item is cued and which is on air, and
 * sends them to the video server, logo layers, log and Python plugins. Items are cued once their
 * start time is within GlobalCue seconds and go on air once it has passed; the item they replace
 * is pushed to as-run. OnAirRow, CueRow and the two UID fields hold this state between calls, so
 * one PlayBrain instance must be reused across calls. BrainPlayer steps from the on-air item to
 * its next neighbour, while BrainPlayer2 walks a precomputed array of id, source, start and end
 * entries. Special sources named Hold, Stop, GoTo and Fix .plyevent change the flow. Clean-up of
 * the list follows PlayInstance.ListMode.
 */
using DorleZo.classes;
using System;
using System.Linq;

namespace DorleZo
{
    public class PlayBrain
    {
        /// <summary>
        /// Set only on BrainPlayer's startup path, to the on-air item's playlist index.
        /// </summary>
        public int CurrentOnAirRowID = 0;
        public playlist_item OnAirRow = null;
        public playlist_item CueRow = null;
        /// <summary>
        /// CURRENT_UID is the id of the item last put on air, and LAST_UID is its value at the last
        /// clean-up. They start out different so the first clean-up can run.
        /// </summary>
        public string CURRENT_UID = "";
        public string LAST_UID = "START";
        /// <summary>
        /// When a caller sets this, the next non-startup BrainPlayer call cues CueRow at once and
        /// clears the flag, so CueRow must be set first.
        /// </summary>
        public bool TakeIt = false;

        /// <summary>
        /// Single-step variant. At startup it joins the schedule mid-item. Otherwise it optionally
        /// forces a cue, cues the next item when it comes due, and takes the cued item to air when
        /// its time comes.
        /// </summary>
        public void BrainPlayer(bool IsListBusy, bool IsStartUp, bool IsLooping, VideoServer VideoServerClass, InitInstance PlayInstance, PlayList PlayListForm, pythonplug PythonPlug) 
        {

            if (IsStartUp)
            {
                playlist_item StartItem = null;
                // Keeps the last child in list order whose start has passed; with starts at 10:00,
                // 10:30 and 11:00 and the clock at 10:45, the 10:30 item is chosen.
                foreach (playlist_item plist in PlayListForm.PrimaryPlaylist.Children) 
                {
                    if (plist.StartTime <= DateTime.Now)
                    {
                        StartItem = plist;
                    }
                
                }

                // Nothing has started yet (or the list is empty): nothing goes on air.
                if (StartItem == null)
                {
                    return;
                }

                // Seek into the position from the start:
                int StartIndex = PlayListForm.GetIndexByItem(StartItem);
                // Every item up to and including the start item is pushed as-run, and then the
                // start item is pushed on air.
                foreach (playlist_item plist in PlayListForm.PrimaryPlaylist.Children)
                {
                    int ItemIndex = PlayListForm.GetIndexByItem(plist);
                    if (ItemIndex <= StartIndex) 
                    {
                        plist.Push("asrun");
                    }
                }

                // Player can then play from here:
                OnAirRow = StartItem;
               
                CURRENT_UID = OnAirRow.UniqueID;
                OnAirRow.Push("onair");

                // The seek point is the time elapsed since the item's start plus its in point; an
                // item that started 12 s ago with a 5 s in point is joined at 17 s.
                TimeSpan TS = DateTime.Now.Subtract(OnAirRow.StartTime) + OnAirRow.TC_IN;
                // On-air calls pass true as the first argument and cue calls pass false.
                VideoServerClass.PlayPlaylistItem(true, OnAirRow.SourceFile, SeekToTime(TS, PlayInstance), true);
                VideoServerClass.DisableAllCG(PlayInstance);
                PlayInstance.CGLayers.PlayLogoByID(PlayInstance, OnAirRow, VideoServerClass, "play");


                PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);

                CurrentOnAirRowID = PlayListForm.GetIndexByItem(OnAirRow);
            }
            

            if (!IsStartUp) 
            {
              

                if (TakeIt) 
                {
                    TakeIt = false;
                    CueRow.Push("cue");

                    if (!CueRow.isModule) 
                    {
                        VideoServerClass.PlayPlaylistItem(false, CueRow.SourceFile, SeekToTime(CueRow.TC_IN, PlayInstance), false);
                        PlayInstance.CGLayers.PlayLogoByID(PlayInstance, CueRow, VideoServerClass, "cue");

                        PlayInstance.LoggingClass.CreateLogEntry("CUE", CueRow);
                    }

                    // For a module, a CUE entry is logged for the on-air item first; only .py
                    // modules then run the plugin's cue step and log CUE for the cued item.
                    if (CueRow.isModule)
                    {
                        PlayInstance.LoggingClass.CreateLogEntry("CUE", OnAirRow);

                        if (System.IO.Path.GetExtension(CueRow.SourceFile) == ".py")
                        {
                            PythonPlug.RunPlugin(CueRow.SourceFile, "cue", PlayInstance, CueRow.PlugInsCommands);

                            PlayInstance.LoggingClass.CreateLogEntry("CUE", CueRow);
                        }

                    }

                    VideoServerClass.DisableAllCG(PlayInstance);

                }
               


                if (OnAirRow != null)
                {
                    playlist_item nextItem = PlayListForm.GetNextIndex(OnAirRow);
                    if (nextItem != null)
                    {
                        // The next item is cued only once: items already in CUE, ONAIR or ASRUN
                        // state are skipped. It is also cued only when its start is within
                        // GlobalCue seconds.
                        if (nextItem.CurrentState != "CUE" && nextItem.CurrentState != "ONAIR" && nextItem.CurrentState != "ASRUN")
                        {
                            if (nextItem.StartTime <= DateTime.Now.AddSeconds(PlayInstance.GlobalCue))
                            {

                                CueRow = nextItem;
                                CueRow.Push("cue");
                                if (!CueRow.isModule)
                                {


                                    VideoServerClass.PlayPlaylistItem(false, CueRow.SourceFile, SeekToTime(CueRow.TC_IN, PlayInstance), false);
                                    PlayInstance.CGLayers.PlayLogoByID(PlayInstance, CueRow, VideoServerClass, "cue");
                                    PlayInstance.LoggingClass.CreateLogEntry("CUE", CueRow);
                                }

                                if (CueRow.isModule)
                                {
                                    PlayInstance.LoggingClass.CreateLogEntry("CUE", OnAirRow);

                                    if (System.IO.Path.GetExtension(CueRow.SourceFile) == ".py")
                                    {
                                        PythonPlug.RunPlugin(CueRow.SourceFile, "cue", PlayInstance, CueRow.PlugInsCommands);


                                        PlayInstance.LoggingClass.CreateLogEntry("CUE", CueRow);
                                    }

                                }


                                VideoServerClass.DisableAllCG(PlayInstance);

                            }
                        }
                    }



                }

                if (CueRow != null)
                {
                    // When the cued item's start has passed, the previous on-air item goes to
                    // as-run and the cued one takes its place.
                    if (CueRow.StartTime <= DateTime.Now)
                    {
                        if (CueRow.CurrentState != "ONAIR" && CueRow.CurrentState != "ASRUN")
                        {
                            if (OnAirRow != null)
                            {
                                OnAirRow.Push("asrun");
                            }

                            OnAirRow = CueRow;
                            OnAirRow.Push("onair");
                            CURRENT_UID = OnAirRow.UniqueID;

                            if (!OnAirRow.isModule)
                            {
                                VideoServerClass.PlayPlaylistItem(true, OnAirRow.SourceFile, SeekToTime(OnAirRow.TC_IN, PlayInstance), false);
                                PlayInstance.CGLayers.PlayLogoByID(PlayInstance, OnAirRow, VideoServerClass, "play");

                                PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);
                            }
 
                            if (OnAirRow.isModule)
                            {
                            
                                PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);

                                if (System.IO.Path.GetExtension(OnAirRow.SourceFile) == ".py")
                                {
                                    PythonPlug.RunPlugin(OnAirRow.SourceFile, "onair", PlayInstance, OnAirRow.PlugInsCommands);


                                    PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);
                                }

                            }

                            // CueRow is cleared so the next call can cue the following item.
                            CueRow = null;
                                                                           

                            // A GoTo event finds the matching comment item by name and hands it to
                            // the playlist's TakeIt.
                            if (OnAirRow.SourceFile == "GoTo.plyevent")
                            {

                                System.Diagnostics.Trace.WriteLine("GoTo");
                                playlist_item found_item = CheckGoTo(OnAirRow.GetFileNameOnly, PlayListForm);
                                if (found_item != null)
                                {
                                    PlayListForm.TakeIt(found_item);

                                }

                            }

                            if (OnAirRow != null)
                            {
                                if (OnAirRow.SourceFile == "Stop.plyevent" && OnAirRow.CurrentState != "ASRUN")
                                {
                                    VideoServerClass.PauseEvent();
                                }
                            }

                        }
                    }
                }

            }




            if (OnAirRow != null)
            {

                // A Hold event is handled once: it is pushed to hold, its out point is set to 10
                // s, and the list is recalculated.
                if (OnAirRow.SourceFile == "Hold.plyevent" && OnAirRow.CurrentState != "ASRUN")
                {
                    if (OnAirRow.CurrentState != "HOLD")
                    {
                        OnAirRow.Push("hold");
                        OnAirRow.TC_OUT = new TimeSpan(0, 0, 10);
                        PlayListForm.BeginCalculate();
                    }
                }
            }


            // In list mode 1, clean-up runs only if a new item has gone on air since the last
            // clean-up and this call falls on a clock reading of mm:ss 00:00. That is the first
            // second of an hour.
            if (PlayInstance.ListMode == "1")
            {
                if (!IsLooping)
                {
                    if (CURRENT_UID != LAST_UID)
                    {
                        if (DateTime.Now.ToString("mm:ss") == "00:00")
                        {
                            PlayListForm.CleanUpItems();
                            LAST_UID = CURRENT_UID;



                        }
                    }
                }
            }

            // In list mode 2, clean-up runs on every call after a new item has gone on air, once
            // per change of CURRENT_UID.
            if (PlayInstance.ListMode == "2")
            {
                if (!IsLooping)
                {
                    if (CURRENT_UID != LAST_UID)
                    {
                        PlayListForm.CleanUpItems();
                        LAST_UID = CURRENT_UID;

                    }
                }
            }
        }

        /// <summary>
        /// Array-driven variant. Each entry of MainCalcArray is a list of unique id, source file,
        /// start DateTime and end DateTime, and the casts require those types. It cues and airs
        /// items by their start times and counts finished ones. When every entry has finished, the
        /// player is stopped and both rows are cleared. A null array or a busy list also counts as
        /// finished.
        /// </summary>
        public void BrainPlayer2(bool IsListBusy, System.Collections.ArrayList MainCalcArray, bool IsStartUp, bool IsLooping, VideoServer VideoServerClass, InitInstance PlayInstance, PlayList PlayListForm, pythonplug PythonPlug) 
        {
            bool comdone = false;
            int calcteller = 0;
            if (MainCalcArray != null && !IsListBusy)
            {
                foreach (System.Collections.ArrayList sublist in MainCalcArray)
                {
                    string UniqueID = (string)sublist[0];
                    string SourceFile = (string)sublist[1];
                    DateTime StartTime = (DateTime)sublist[2];
                    DateTime EndTime = (DateTime)sublist[3];

                    // Looks up the item by id. Items flagged MustIngest are skipped entirely and
                    // never counted as finished.
                    playlist_item item = GetElmByID(UniqueID, PlayListForm);


                    if (!item.MustIngest)
                    {
                        if (StartTime <= DateTime.Now.AddSeconds(PlayInstance.GlobalCue))
                        {
                            if (item.CurrentState != "CUE" && item.CurrentState != "ONAIR" && item.CurrentState != "ASRUN")
                            {


                                //Call cue event.
                                CueRow = item;
                                item.Push("cue");
                                // At startup, due items are only marked as cued; nothing is sent
                                // to the server, plugins or log.
                                if (!IsStartUp)
                                {
                                    if (!item.isModule)
                                    {
                                        VideoServerClass.PlayPlaylistItem(false, item.SourceFile, SeekToTime(CueRow.TC_IN, PlayInstance), false);
                                    
                                        PlayInstance.CGLayers.PlayLogoByID(PlayInstance, item, VideoServerClass, "cue");
                                        PlayInstance.LoggingClass.CreateLogEntry("CUE", CueRow);
                                    }

                                    if (item.isModule)
                                    {
                                        PlayInstance.LoggingClass.CreateLogEntry("CUE", OnAirRow);

                                        if (System.IO.Path.GetExtension(item.SourceFile) == ".py")
                                        {
                                            PythonPlug.RunPlugin(item.SourceFile, "cue", PlayInstance, item.PlugInsCommands);


                                            PlayInstance.LoggingClass.CreateLogEntry("CUE", CueRow);
                                        }

                                    }

                                }
                                VideoServerClass.DisableAllCG(PlayInstance);



                            }
                        }







                        // At startup, the last due item in array order becomes OnAirRow. It is
                        // played later, in the startup block after the loop.
                        if (IsStartUp)
                        {
                            //Player cantbe on air... has to find the right row.. :( And play from that intelligence
                            if (StartTime <= DateTime.Now)
                            {
                                OnAirRow = item;
                                item.Push("onair");
                            }

                        }

                        if (StartTime <= DateTime.Now && !IsStartUp)
                        {
                            if (item.CurrentState != "ONAIR" && item.CurrentState != "ASRUN")
                            {
                                OnAirRow = item;
                                item.Push("onair");
                                CURRENT_UID = OnAirRow.UniqueID;
                                if (!item.isModule)
                                {
                                    VideoServerClass.PlayPlaylistItem(true, item.SourceFile, SeekToTime(item.TC_IN, PlayInstance), false);
                                    PlayInstance.CGLayers.PlayLogoByID(PlayInstance, item, VideoServerClass ,"play");

                                    PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);
                                }

                                if (item.isModule)
                                {
                                    PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);

                                    if (System.IO.Path.GetExtension(item.SourceFile) == ".py")
                                    {
                                        PythonPlug.RunPlugin(item.SourceFile, "onair", PlayInstance, item.PlugInsCommands);


                                        PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);
                                    }

                                }

                                // A Fix event passes itself back to the playlist's TakeIt.
                                if (OnAirRow.SourceFile == "Fix.plyevent" && OnAirRow.CurrentState != "ASRUN")
                                {
                                    PlayListForm.TakeIt(OnAirRow);
                                }

                                if (OnAirRow != null)
                                {
                                    if (OnAirRow.SourceFile == "Stop.plyevent" && OnAirRow.CurrentState != "ASRUN")
                                    {
                                        VideoServerClass.PauseEvent();
                                    }
                                }
                            }
                        }



                        // An entry counts as finished when the item after the current on-air item
                        // has started, or when there is no next item and the entry's end time has
                        // passed. Any entry not yet in as-run state is pushed there.
                        playlist_item nextItem = PlayListForm.GetNextIndex(OnAirRow);
                        if (nextItem != null)
                        {
                            if (nextItem.StartTime <= DateTime.Now)
                            {
                                if (item.CurrentState != "ASRUN")
                                {

                                    item.Push("asrun");

                                }
                                calcteller++;
                            }
                        }
                        else
                        {
                            if (EndTime <= DateTime.Now)
                            {
                                if (item.CurrentState != "ASRUN")
                                {

                                    item.Push("asrun");

                                }
                                calcteller++;
                            }

                        }
                    }

                }
                // Done only when every entry in the array was counted as finished on this pass.
                if (calcteller == MainCalcArray.Count)
                {
                    comdone = true;
                }
            }
            else
            {
                comdone = true;

            }

            if (comdone)
            {

                PlayListForm.StopPlayer(true);
                OnAirRow = null;
                CueRow = null;


            }
            else
            {


                // Rebuilds all states around the chosen on-air item: each item is pushed empty,
                // then as-run if it comes earlier in the list, or on-air if it is the chosen item.
                // Playback then joins it mid-item as in BrainPlayer.
                if (IsStartUp)
                {
                    //timers empty onair element:
                    if (OnAirRow != null)
                    {
                        int PrimaryIndex = PlayListForm.GetIndexByItem(OnAirRow);
                        foreach (playlist_item ListItem in PlayListForm.PrimaryPlaylist.Children)
                        {
                            ListItem.Push("");

                            if (PlayListForm.GetIndexByItem(ListItem) < PrimaryIndex)
                            {
                                ListItem.Push("asrun");

                            }
                            if (PlayListForm.GetIndexByItem(ListItem) == PrimaryIndex)
                            {
                                ListItem.Push("onair");

                            }
                        }

                        TimeSpan TS = DateTime.Now.Subtract(OnAirRow.StartTime) + OnAirRow.TC_IN;

                        // A .py on-air item runs its plugin's onair step instead of being played
                        // on the server.
                        if (System.IO.Path.GetExtension(OnAirRow.SourceFile) == ".py")
                        {
                            PythonPlug.RunPlugin(OnAirRow.SourceFile, "onair", PlayInstance, OnAirRow.PlugInsCommands);
                            PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);
                        }else{
                            


                            VideoServerClass.PlayPlaylistItem(true, OnAirRow.SourceFile, SeekToTime(TS, PlayInstance), true);
                            VideoServerClass.DisableAllCG(PlayInstance);
                            PlayInstance.CGLayers.PlayLogoByID(PlayInstance, OnAirRow, VideoServerClass, "play");




                            PlayInstance.LoggingClass.CreateLogEntry("ONAIR", OnAirRow);
                        }

                    





                    }



                }
            }

           
             
            if (PlayInstance.ListMode == "1")
            {
                if (!IsLooping)
                {                    
                    if (CURRENT_UID != LAST_UID)
                    {                       
                        if (DateTime.Now.ToString("mm:ss") == "00:00")
                        {
                            PlayListForm.CleanUpItems();
                            LAST_UID = CURRENT_UID;
                            System.Diagnostics.Trace.WriteLine("CLEAN! LISTMODE 1");

                        }
                    }
                }
            }


            if (PlayInstance.ListMode == "2")
            {
                if (!IsLooping)
                {
                    if (CURRENT_UID != LAST_UID)
                    {
                        PlayListForm.CleanUpItems();
                        LAST_UID = CURRENT_UID;
                        System.Diagnostics.Trace.WriteLine("CLEAN! LISTMODE 2");

                    }
                }
            }

        }



        /// <summary>
        /// Converts a position into a frame count string. One frame lasts 1000 / GlobalTotalFrames
        /// ms, so 25 frames give 40 ms and 17 s gives 17000 / 40 = 425. Math.Round sends halves to
        /// the even neighbour.
        /// </summary>
        private string SeekToTime(TimeSpan Position, InitInstance PlayInstance) 
        {

            double GlobalTotalFrames = PlayInstance.GlobalTotalFrames;
            double OneFrameTime = 1000 / GlobalTotalFrames;

            double ValueFrames = Position.TotalMilliseconds / OneFrameTime;
    

            return Math.Round(ValueFrames).ToString();
        
        }

     

        /// <summary>
        /// Returns the first item with the given UniqueID, or null if none matches.
        /// </summary>
        private playlist_item GetElmByID(string id, PlayList PlayListForm)
        {



            foreach (playlist_item plist in PlayListForm.PrimaryPlaylist.Children)
            {
                if (plist.UniqueID == id)
                {
                    return plist;
                }


            }



            return null;

        }

        /// <summary>
        /// Returns the last Comment.plyevent item whose file name equals the given name, or null if
        /// none matches.
        /// </summary>
        public playlist_item CheckGoTo(string name, PlayList PlayListForm) 
        {

            playlist_item tmpitem = null;
            foreach (playlist_item playitem in PlayListForm.PrimaryPlaylist.Children)
            {
                if (playitem.SourceFile == "Comment.plyevent")
                {
                    if (playitem.GetFileNameOnly == name)
                    {
                        tmpitem = playitem;
                    }
                }
            }

            return tmpitem;
        }
    }
}
