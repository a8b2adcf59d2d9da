/*
 * Fills in playlist entries in the background: a BackgroundWorker walks pairs of unique ID and
 * file path, runs ffprobe on each file to get its duration and, when chapter support is on, its
 * chapter JSON, and reports each result as a four-slot ArrayList. The progress handler finds the
 * playlist children with that ID, writes the duration and chapters onto ordinary media items,
 * activates .py modules, and expands .plyt placeholders into the entries listed in the template
 * file. MainPlayList has to be set before Begin_IngestClips starts the worker, because every
 * handler reads it and that method doesn't assign it. When the worker finishes, the ingest
 * counters are reset and the playlist is recalculated.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using System.Web.Script.Serialization;
using DorleZo.classes;


namespace DorleZo
{
    class IngestClips
    {
        /// <summary>
        /// Replaces each placeholder child, given as {unique ID, .plyt path}, with the entries read
        /// from that template, inserted in order at the placeholder's position. Example: a
        /// placeholder at index 3 with a two-entry template puts the new items at 3 and 4 and
        /// pushes the placeholder to 5, and the closing loops then delete it. An ID with no
        /// matching child gets no insertion but still goes through the removal pass.
        /// </summary>
        void LoadPlytFilesIntoUniqueID(ArrayList PlytInserter)
        {
            ArrayList childrentoRemove = new ArrayList();
            ArrayList removeUniqids = new ArrayList();
            ArrayList PlyWorking = new ArrayList();

            foreach(string[] PlytItem in PlytInserter)
            {
                // Recorded up front; placeholders are removed only after every template has been
                // inserted.
                removeUniqids.Add(PlytItem[0]);
                int IndextoInsert = GetIndexByUniqueID(PlytItem[0]);
                if (IndextoInsert != -1)
                {
                    ArrayList TemplateItems = IngestPlyt(PlytItem[1]);
                    foreach (playlist_item PItem in TemplateItems)
                    {
                        // The comparison is exact and case-sensitive on the whole SourceFile, so
                        // only an entry whose path is exactly this name is affected.
                        if (PItem.SourceFile == "Fix.plyevent")
                        {
                            if (PItem.StartTime <= DateTime.Now)
                            {
                                PItem.FollowOnListLoad = true;
                            }
                        }

                        if (Path.GetExtension(PItem.SourceFile) != ".py")
                        {
                            MainPlayList.PrimaryPlaylist.Children.Insert(IndextoInsert,PItem);
                            // Advanced after each insert so the template entries keep their file
                            // order and all land ahead of the placeholder.
                            IndextoInsert++;
                        }
                        else
                        {
                            // .py entries go through the plugin path only when the playlist is
                            // online; offline they are inserted unchanged like any other entry.
                            if (!MainPlayList.isOffline)
                            {
                                ArrayList PluginObjects = new ArrayList();
                                // An entry that already carries plugin commands is inserted as it
                                // is; otherwise InsertPYFile expands the script, fills
                                // PluginObjects and returns the index to continue from.
                                if (PItem.PlugInsCommands != "")
                                {
                                    MainPlayList.PrimaryPlaylist.Children.Insert(IndextoInsert, PItem);
                                    IndextoInsert++;
                                }
                                else
                                {
                                    IndextoInsert = MainPlayList.InsertPYFile(IndextoInsert, PItem.SourceFile, PluginObjects, true, false);
                                }
                                // Runs for both branches, so DoIngestList is also called with an
                                // empty PluginObjects when the entry was inserted directly.
                                MainPlayList.IngestingProcess(0, true);
                                MainPlayList.DoIngestList(PluginObjects);
                            }
                            else
                            {
                                MainPlayList.PrimaryPlaylist.Children.Insert(IndextoInsert, PItem);
                                IndextoInsert++;
                            }
                        }
                    }

                }

            }
            // Matches are collected first and removed in a second loop, because removing from
            // Children while a foreach enumerates it invalidates the enumerator of the usual .NET
            // collections. Every child with a matching ID is removed, not just the first.
            foreach(playlist_item AChild in MainPlayList.PrimaryPlaylist.Children)
            {
                foreach(string uniqid in removeUniqids)
                {
                    if(uniqid == AChild.UniqueID)
                    {
                        childrentoRemove.Add(AChild);
                    }
                }

            }
            foreach(playlist_item PI in childrentoRemove)
            {
                MainPlayList.PrimaryPlaylist.Children.Remove(PI);
            }
        }

        /// <summary>
        /// Returns the position MainPlayList reports for the child with this ID, or -1 when none
        /// matches. The loop doesn't stop at a match, so with duplicate IDs the last one wins.
        /// </summary>
        int GetIndexByUniqueID(string UniqueID)
        {
            int index = -1;
            foreach(playlist_item Item in MainPlayList.PrimaryPlaylist.Children)
            {
                if (Item.UniqueID == UniqueID)
                {
                    index = MainPlayList.GetIndexByItem(Item);
                }
            }
            return index;
        }
        #region IngestClips

        /// <summary>
        /// Runs once after DoWork returns: clears the ingest file maximum, recalculates the
        /// playlist, and reports ingest progress as 0 with the flag false.
        /// </summary>
        private void IngestClips_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MainPlayList.IngestMaxFiles = 0;
            MainPlayList.BeginCalculate();
            MainPlayList.IngestingProcess(0, false);
        }

        /// <summary>
        /// Returns ffprobe's chapter listing as compacted JSON, or an empty string. The JSON is
        /// kept only when ChapterSupport is "1", the output isn't "{}", and at least one chapter
        /// has time_base 1/1000. A missing file, an extension in NotProbedExtensions, any other
        /// setting, or any exception gives "".
        /// </summary>
        string GetMediaChapters(string filePath)
        {
            string OutputString = "";
            if (File.Exists(filePath))
            {
                // The extension is upper-cased to match the list, so .jpg and .JPG are both
                // skipped.
                if (!NotProbedExtensions.Contains(System.IO.Path.GetExtension(filePath).ToUpperInvariant()))
                {
                    try
                    {
                        // Quoted so that a path containing spaces stays a single argument on
                        // ffprobe's command line.
                        filePath = "\"" + filePath + "\"";

                        Process ProbeProcess = new Process();
                        ProbeProcess.StartInfo.UseShellExecute = false;
                        ProbeProcess.StartInfo.RedirectStandardOutput = true;
                        ProbeProcess.StartInfo.CreateNoWindow = true;
                        ProbeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(InitInstGlobal.AppPaths["ffmpeg"]) + "\\";
                        // AppPaths["ffmpeg"] is treated as a folder here, with ffprobe.exe
                        // expected inside it.
                        ProbeProcess.StartInfo.FileName = InitInstGlobal.AppPaths["ffmpeg"] + "\\ffprobe.exe";
                        ProbeProcess.StartInfo.Arguments = " -print_format json -show_chapters -loglevel quiet " + filePath;
                        ProbeProcess.Start();
                        // Standard output is read to the end before the wait, so ffprobe can't
                        // stall on a full pipe while this thread waits for it to exit.
                        string strOutput = ProbeProcess.StandardOutput.ReadToEnd();
                        ProbeProcess.WaitForExit(30000);
                        // Line breaks and tabs are removed before the comparison with "{}" and
                        // before the text is stored.
                        strOutput = strOutput.Replace("\r\n", "").Replace("\t", "");
                        ProbeProcess.Close();
                        if (InitInstGlobal.ChapterSupport == "1")
                        {
                            bool enabled = false;
                            if (strOutput != "{}")
                            {
                                OutputString = strOutput;
                                var jsonSerialiser = new JavaScriptSerializer();
                                dynamic json = jsonSerialiser.DeserializeObject(strOutput);

                                // Output without a chapters key throws here, and the catch turns
                                // the result into "".
                                foreach (var sub in json["chapters"])
                                {
                                    // One chapter with a millisecond time base is enough; the
                                    // whole JSON is then returned, including any chapters with
                                    // other time bases.
                                    if (Convert.ToString(sub["time_base"]) == "1/1000")
                                    {
                                        enabled = true;
                                    }
                                }
                            }
                            if (!enabled)
                            {
                                OutputString = "";
                            }
                        }
                    }
                    catch
                    {
                        OutputString = "";
                    }
                }
            }

            return OutputString;
        }

        /// <summary>
        /// Gets the media duration.
        /// </summary>
        /// <param name="filePath">The media file path.</param>
        /// <returns></returns>
        TimeSpan GetMediaDuration(string filePath)
        {
            // Asks ffprobe for the container duration in h:mm:ss.micro form; for example, an
            // output of 0:00:10.500000 parses to 10.5 seconds. A missing file, an unprobed
            // extension, output that isn't a TimeSpan, or any exception returns zero.
            TimeSpan OutputTimespan = new TimeSpan(0);
            if (File.Exists(filePath))
            {
                if (!NotProbedExtensions.Contains(System.IO.Path.GetExtension(filePath).ToUpperInvariant()))
                {
                    try
                    {
                        filePath = "\"" + filePath + "\"";

                        Process ProbeProcess = new Process();
                        ProbeProcess.StartInfo.UseShellExecute = false;
                        ProbeProcess.StartInfo.RedirectStandardOutput = true;
                        ProbeProcess.StartInfo.CreateNoWindow = true;
                        ProbeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(InitInstGlobal.AppPaths["ffmpeg"]) + "\\";
                        ProbeProcess.StartInfo.FileName = InitInstGlobal.AppPaths["ffmpeg"] + "\\ffprobe.exe";
                        // -sexagesimal prints HH:MM:SS.MICROSECONDS and csv with p=0 prints only
                        // the value, which TimeSpan can parse directly.
                        ProbeProcess.StartInfo.Arguments = "-i " + filePath + " -show_entries format=duration -sexagesimal -v quiet -of csv=\"p=0\"";
                        ProbeProcess.Start();
                        string strOutput = ProbeProcess.StandardOutput.ReadToEnd();
                        ProbeProcess.WaitForExit(30000);
                        strOutput = strOutput.Replace("\r\n", "");
                        if (TimeSpan.TryParse(strOutput, out OutputTimespan))
                        {
                            OutputTimespan = TimeSpan.Parse(strOutput);
                        }
                        else
                        {
                            OutputTimespan = new TimeSpan(0);
                        }
                        ProbeProcess.Close();
                    }
                    catch
                    {
                    }
                }
            }

            return OutputTimespan;
        }
        #region "IngestClips_DoWork"
        /// <summary>
        /// Runs on the worker thread and only probes files; all playlist changes happen in the
        /// progress handler. Each entry of PlayListItemArray is a string array with the ID at index
        /// 0 and the path at index 1.
        /// </summary>
        private void IngestClips_DoWork(object sender, DoWorkEventArgs e)
        {
            int IngestFile = 0;
            BackgroundWorker worker = (BackgroundWorker)sender;
            foreach (string[] FilePath in PlayListItemArray)
            {
                string thisuniqid = FilePath[0];
                TimeSpan Duration = GetMediaDuration(FilePath[1]);
                ArrayList packager = new ArrayList();
                string Chap = "";
                if (InitInstGlobal.ChapterSupport == "1")
                {
                    Chap = GetMediaChapters(FilePath[1]);
                }

                packager.Add(thisuniqid);
                packager.Add(Duration);
                // Zero-based position in PlayListItemArray; the progress handler reports it plus
                // one and recalculates on every fifth.
                packager.Add(IngestFile);
                packager.Add(Chap);
                worker.ReportProgress(0, packager);
                IngestFile++;
                // Adds 80 ms per file, so 100 files take at least 8 seconds on top of the probing
                // time.
                System.Threading.Thread.Sleep(80);
            }
        }
        #endregion

        #region "IngestClips_ProgressChanged"
        /// <summary>
        /// BackgroundWorker raises this through the synchronization context captured when
        /// RunWorkerAsync was called, so under a UI context it runs on that thread and not on the
        /// worker.
        /// </summary>
        private void IngestClips_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ArrayList PlyInserter = new ArrayList();
            ArrayList myPackager = (ArrayList)e.UserState;
            string uniqid = (string)myPackager[0];
            TimeSpan Duration = (TimeSpan)myPackager[1];
            int IngestFile2 = (int)myPackager[2];
            string Chap = (string)myPackager[3];
            // Every child with the ID is updated, so duplicates all receive the same duration and
            // chapters.
            foreach (playlist_item thisitem in MainPlayList.PrimaryPlaylist.Children)
            {
                if (thisitem.UniqueID == uniqid)
                {
                    // These extension checks are exact and lower-case only, unlike the
                    // case-insensitive NotProbedExtensions check.
                    if (Path.GetExtension(thisitem.SourceFile) != ".py")
                    {
                        if (Path.GetExtension(thisitem.SourceFile) == ".plyt")
                        {
                            // Templates aren't expanded inside this loop, because expansion
                            // inserts into and removes from Children while it is being enumerated;
                            // they are gathered and handled after it.
                            string[] plyy = new string[2];
                            plyy[0] = thisitem.UniqueID;
                            plyy[1] = thisitem.SourceFile;
                            PlyInserter.Add(plyy);
                        }
                        else
                        {

                            // TC_OUT takes the full probed duration; for an image the probe is
                            // skipped, so it is zero.
                            thisitem.TC_OUT = Duration;
                            thisitem.HasMediaChapter = Chap;
                            CGLayersGlobal.CGLogoClear(thisitem);
                            CGLayersGlobal.LogoLevel(InitInstGlobal, thisitem);
                            CGLayersGlobal.CGLayerCheck(InitInstGlobal, thisitem);
                            thisitem.MustIngest = false;
                        }
                    }
                    else
                    {
                        thisitem.ActivateModule(thisitem.SourceFile);
                        thisitem.MustIngest = false;
                    }
                }
            }
            // Called even when no template was collected; an empty list changes nothing.
            LoadPlytFilesIntoUniqueID(PlyInserter);
            MainPlayList.IngestingProcess(IngestFile2 + 1, true);
            MainPlayList.DoUnsaved();
            // IngestFile2 is zero-based, so recalculation happens after the 1st, 6th and 11th
            // files, and so on; RunWorkerCompleted does a final one.
            if (IngestFile2 % 5 == 0)
            {
                MainPlayList.BeginCalculate();
            }

        }
        #endregion

        #endregion
        /// <summary>
        /// Upper-case extensions that ffprobe is never run on; their duration stays zero and their
        /// chapter text stays empty.
        /// </summary>
        public static readonly List<string> NotProbedExtensions = new List<string> { ".JPG", ".JPEG", ".JPE", ".BMP", ".GIF", ".PNG", ".PY", ".PLYT" };
        /// <summary>
        /// Not set by Begin_IngestClips; it must be assigned before the worker's events fire, since
        /// every handler reads it.
        /// </summary>
        public PlayList MainPlayList;
        /// <summary>
        /// Each element is a string array holding the unique ID and then the file path.
        /// </summary>
        public ArrayList PlayListItemArray;
        public CGLayer CGLayersGlobal;
        public InitInstance InitInstGlobal;
        /// <summary>
        /// Stores the settings, wires all three worker events, then starts the worker and returns
        /// at once; results arrive later through the progress handler.
        /// </summary>
        public void Begin_IngestClips(ArrayList PlayListItems, InitInstance InitInst)
        {
            CGLayersGlobal = InitInst.CGLayers;
            InitInstGlobal = InitInst;
            PlayListItemArray = PlayListItems;
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(this.IngestClips_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.IngestClips_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(this.IngestClips_ProgressChanged);
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Parses a .plyt file whose root element is Template and builds one playlist item per
        /// child element through InitInst.LoadByString. Every ply_* attribute read here is
        /// required, and a missing one throws on .Value; only ply_cats may be absent, in which case
        /// it defaults to "". Exceptions aren't caught and reach the caller.
        /// </summary>
        public ArrayList IngestPlyt(string filepath)
        {
            ArrayList OutputArray = new ArrayList();
            XmlDocument xmll = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file aren't fetched.
            xmll.XmlResolver = null;
            xmll.Load(filepath);
            XmlNode n = xmll.SelectSingleNode(@"Template");

            foreach (XmlNode x in n)
            {
                // Each entry gets a fresh 32-character hex GUID, so expanding the same template
                // twice never reuses an ID.
                string new_ply_uniqueid = Guid.NewGuid().ToString("N");
                string st = x.Attributes["ply_start"].Value;
                string et = x.Attributes["ply_end"].Value;
                string t = x.Attributes["ply_title"].Value;
                string fp = x.Attributes["ply_path"].Value;
                string lg = x.Attributes["ply_logo"].Value;
                string cg = x.Attributes["ply_cg"].Value;
                string it = x.Attributes["ply_in"].Value;
                string ot = x.Attributes["ply_out"].Value;
                string tdu = x.Attributes["ply_duration"].Value;
                string ps = x.Attributes["ply_state"].Value;
                string md = x.Attributes["ply_module"].Value;
                string oduration = x.Attributes["ply_oduration"].Value;
                string plugins = x.Attributes["ply_pluginoption"].Value;
                string cats = "";
                if (x.Attributes["ply_cats"] != null)
                {
                    cats = x.Attributes["ply_cats"].Value;
                }
                // LoadByString takes its arguments in a different order from the reading order:
                // the in and out points come before the start and end times.
                OutputArray.Add(MainPlayList.InitInst.LoadByString(new_ply_uniqueid, it, ot, st, et, ps, md, oduration, t, fp, MainPlayList, lg, cg, plugins, cats));
            }
            return OutputArray;
        }
    }
}
