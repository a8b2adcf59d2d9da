/*
 * Reads and writes the playlist as an XML file whose Template root carries a playlist_playstate
 * flag and holds one item element per playlist entry, with that entry's fields in ply_*
 * attributes. Both methods use playlist.plym under the StartUpPath when the path is empty. Both
 * show the NotificationSaveLoad panel with a status text at the start and collapse it at the end.
 * Every access to the PlayList window goes through its dispatchers with Invoke, so the methods can
 * be called from a worker thread, which then waits for each UI step. Saving writes the same
 * attribute names that loading reads, and IsFileLocked guards the save.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using System.Collections.Generic;
using DorleZo.classes;
using System.Web;

namespace DorleZo.classes
{
    class SaveLoad
    {
        /// <summary>
        /// Builds playlist_item objects from a saved file and adds them to PrimaryPlaylist. They
        /// are appended when intolist is false or insertinto is -1, and otherwise inserted starting
        /// at index insertinto. A file that does not exist loads nothing and shows no message.
        /// </summary>
        public void Begin_LoadPlayList(string filepath , InitInstance InitClass , PlayList PlayListForm , bool intolist , int insertinto)
        {
            //load
            PlayListForm.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                PlayListForm.NotificationSaveLoad.Visibility = Visibility.Visible;
                PlayListForm.infolabel.Content = "Loading...";
            }));
            

            if (filepath == "")
            {
                filepath = InitClass.AppPaths["StartUpPath"] + "playlist.plym";
            }


            if (File.Exists(filepath))
            {
                // Items are collected here first and added to the panel only after parsing ends.
                // If parsing fails partway, the error box is shown and every item read before the
                // failure is still added by the loop below.
                ArrayList playlist_load_list = new ArrayList();

                XmlDocument xmldoc = new XmlDocument();
                  
                try
                {
                    // Parsing and LoadByString run on the PrimaryPlaylist dispatcher thread
                    // because the results become children of that panel, and WPF elements can only
                    // be added to a panel from the thread that owns them.
                    PlayListForm.PrimaryPlaylist.Dispatcher.Invoke(new Action(delegate
                    {
                        xmldoc.Load(filepath);

                        XmlNode Template = xmldoc.SelectSingleNode("Template");
                        // This is the IsPlaying value written by Begin_SavePlayList, and
                        // Convert.ToBoolean accepts the "True"/"False" text that bool.ToString
                        // produces. A missing Template root or attribute throws, and the catch
                        // below handles it.
                        PlayListForm.IsPlayingStartUp = Convert.ToBoolean(Template.Attributes["playlist_playstate"].Value.ToString());

                        foreach (XmlNode item in Template)
                        {
                            // Every attribute except ply_cats must be present. For a missing one
                            // the indexer returns null and .Value throws, which stops parsing at
                            // this item.
                            string ItemId = item.Attributes["ply_id"].Value;
                            string ItemStartTime = item.Attributes["ply_start"].Value;
                            string ItemEndTime = item.Attributes["ply_end"].Value;
                            string ItemTitle = item.Attributes["ply_title"].Value;
                            string ItemPath = item.Attributes["ply_path"].Value;
                            string ItemPlugIns = item.Attributes["ply_pluginoption"].Value;
                            string ItemLogo = item.Attributes["ply_logo"].Value;
                            string ItemCG = item.Attributes["ply_cg"].Value;
                            string ItemIN = item.Attributes["ply_in"].Value;
                            string ItemOUT = item.Attributes["ply_out"].Value;
                            string ItemDURATION = item.Attributes["ply_duration"].Value;
                            string ItemPlayState = item.Attributes["ply_state"].Value;
                            string ItemModulePlay = item.Attributes["ply_module"].Value;
                            string ItemOriginalDURATION = item.Attributes["ply_oduration"].Value;
                                string ItemCATSPLAYOUT = "";
                                // Files without ply_cats still load, with an empty category
                                // string.
                                if (item.Attributes["ply_cats"] != null)
                                {
                                    ItemCATSPLAYOUT = item.Attributes["ply_cats"].Value;
                                }
                            
                            playlist_load_list.Add(InitClass.LoadByString(ItemId, ItemIN, ItemOUT, ItemStartTime, ItemEndTime, ItemPlayState, ItemModulePlay, ItemOriginalDURATION, ItemTitle, ItemPath, PlayListForm, ItemLogo, ItemCG, ItemPlugIns, ItemCATSPLAYOUT));
                        }
                    }), DispatcherPriority.Normal);
                }
                catch (Exception ex)
                {
                    // BeginInvoke queues the message box and returns at once, so the method goes
                    // on to add the items it has already parsed.
                    PlayListForm.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        MessageBox.Show("The playlist could not be loaded completely!" + Environment.NewLine + filepath + Environment.NewLine + ex.Message, "DorleZo", MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                }

               
            
                // Each item is added in its own synchronous Invoke and is followed by a 10 ms
                // pause of the calling thread, so 200 items take at least 2 seconds.
                foreach (playlist_item item in playlist_load_list)
                {
                    PlayListForm.PrimaryPlaylist.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        if (intolist)
                        {
                            if (insertinto == -1)
                            {

                                // The past-start check runs only on the intolist paths. An item
                                // whose SourceFile is exactly "Fix.plyevent" and whose StartTime
                                // has passed gets FollowOnListLoad set; the non-intolist append
                                // below leaves the flag untouched.
                                if (item.SourceFile == "Fix.plyevent")
                                {
                                    if (item.StartTime < DateTime.Now)
                                    {
                                        item.FollowOnListLoad = true;
                                    }
                                }
                                //this is the function that adds the item into the child
                                
                                PlayListForm.PrimaryPlaylist.Children.Add(item);
                            }
                            else
                            {
                                if (item.SourceFile == "Fix.plyevent")
                                {
                                    if (item.StartTime < DateTime.Now)
                                    {
                                        item.FollowOnListLoad = true;
                                    }
                                }

                                // Incrementing keeps file order: three items loaded with
                                // insertinto 2 land at indexes 2, 3 and 4. The delegate captures
                                // the parameter itself and Invoke is synchronous, so the next
                                // iteration sees the new value. An index past Children.Count makes
                                // Insert throw outside the try block.
                                PlayListForm.PrimaryPlaylist.Children.Insert(insertinto, item);
                                insertinto++;
                            }

                        }
                        else
                        {
                            PlayListForm.PrimaryPlaylist.Children.Add(item);
                        }
                    }));

                    System.Threading.Thread.Sleep(10);
                }
            }

            //load
            PlayListForm.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                PlayListForm.NotificationSaveLoad.Visibility = Visibility.Collapsed;
            }));
        }
        /// <summary>
        /// Writes every child of PrimaryPlaylist to the file, then updates the instance label and
        /// clears IsNotSaved. If the file cannot be opened exclusively, nothing is written and an
        /// error box is shown.
        /// </summary>
        public void Begin_SavePlayList(string filepath, string InstanceName , InitInstance InitClass, PlayList PlayListForm)
        {
            PlayListForm.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                PlayListForm.NotificationSaveLoad.Visibility = Visibility.Visible;
                PlayListForm.infolabel.Content = "Saving...";
            }));


            System.Threading.Thread.Sleep(100);

            if (filepath == "")
            {
                filepath = InitClass.AppPaths["StartUpPath"] + "playlist.plym";
            }


            // IsFileLocked opens the file with OpenOrCreate, so a missing file is created empty
            // here and then overwritten by doc.Save.
            if (IsFileLocked(filepath) == false)
            {
                XmlDocument doc = new XmlDocument();

                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement root = doc.DocumentElement;

                // The document is still empty, so root is null and InsertBefore appends the
                // declaration; the Template element appended next comes after it.
                doc.InsertBefore(dec, root);

                XmlElement element1 = doc.CreateElement(String.Empty, "Template", String.Empty);
                // Loading reads this value into IsPlayingStartUp, not into IsPlaying.
                element1.SetAttribute("playlist_playstate", PlayListForm.IsPlaying.ToString());


                doc.AppendChild(element1);

                // The children and their properties belong to the dispatcher thread, so the whole
                // serialisation, including the file write, runs inside this Invoke.
                PlayListForm.PrimaryPlaylist.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    foreach (playlist_item itemo in PlayListForm.PrimaryPlaylist.Children)
                    {

                        XmlElement node = doc.CreateElement(String.Empty, "item", string.Empty);
                        node.SetAttribute("ply_id", itemo.UniqueID);
                        node.SetAttribute("ply_start", itemo.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        node.SetAttribute("ply_end", itemo.EndTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        // For a TimeSpan, hh is the hours component from 0 to 23 and the days are
                        // not written, so a 25-hour duration is stored as 01:00:00.000.
                        node.SetAttribute("ply_duration", itemo.TOTAL_DURATION.ToString(@"hh\:mm\:ss\.fff"));
                        node.SetAttribute("ply_oduration", itemo.TOTAL_ORIGINAL_DURATION.ToString(@"hh\:mm\:ss\.fff"));
                        node.SetAttribute("ply_title", itemo.GetFileNameOnly);
                        node.SetAttribute("ply_path", itemo.SourceFile);

                        
                        node.SetAttribute("ply_pluginoption", itemo.PlugInsCommands);
                        node.SetAttribute("ply_in", itemo.TC_IN.ToString(@"hh\:mm\:ss\.fff"));
                        node.SetAttribute("ply_out", itemo.TC_OUT.ToString(@"hh\:mm\:ss\.fff"));
                        node.SetAttribute("ply_state", itemo.CurrentState.ToLower());
                        node.SetAttribute("ply_module", itemo.isModule.ToString());
                        node.SetAttribute("ply_cats", itemo.Cats);

                        // Logo and CG IDs come from the same cglogopanel bullets, split by
                        // CurrentBulletMode. Each ID gets a trailing comma, so logos 3 and 7 are
                        // stored as "3,7,", and an item with no logos is stored as "". Bullets in
                        // any other mode are not saved.
                        string LOGOID = "";
                        foreach (bullet_logocg bullet in itemo.cglogopanel.Children)
                        {
                            if (bullet.CurrentBulletMode == "logo")
                            {
                                LOGOID = LOGOID + bullet.LogoID.ToString() + ",";
                            }
                        }
                        string CGID = "";
                        foreach (bullet_logocg bullet in itemo.cglogopanel.Children)
                        {
                            if (bullet.CurrentBulletMode == "cg")
                            {
                                CGID = CGID + bullet.LogoID.ToString() + ",";
                            }
                        }
                        node.SetAttribute("ply_logo", LOGOID);
                        node.SetAttribute("ply_cg", CGID);

                        element1.AppendChild(node);


                    }

                  
                    // If Save throws, the exception leaves Invoke and this method, and the label
                    // and IsNotSaved updates below do not run.
                    doc.Save(filepath);
                }));


                System.Threading.Thread.Sleep(100);
                PlayListForm.NotificationSaveLoad.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    PlayListForm.NotificationSaveLoad.Visibility = Visibility.Collapsed;
                    // When offline, the label shows the file name without its extension, so
                    // news.plym shows as "news". Otherwise it shows InstanceName.
                    if (InitClass.isOffline == true)
                    {
                        PlayListForm.instancelab.Content = System.IO.Path.GetFileNameWithoutExtension(filepath);
                    }
                    else
                    {
                        PlayListForm.instancelab.Content = InstanceName;
                    }
                    
                    PlayListForm.IsNotSaved = false;
                }));
            }
            else
            {
                PlayListForm.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    PlayListForm.NotificationSaveLoad.Visibility = Visibility.Collapsed;
                    MessageBox.Show("The playlist could not be saved, the file is in use!" + Environment.NewLine + filepath, "DorleZo", MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
        }



        /// <summary>
        /// Returns true whenever the exclusive read-write open throws. That covers a handle held
        /// elsewhere, and also any other failure such as a bad path or missing rights.
        /// </summary>
        public bool IsFileLocked(string filename)
        {
            bool FileLocked = false;
            try
            {
                FileStream fs = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                fs.Close();
            }
            catch
            {
                FileLocked = true;
            }
            return FileLocked;
        }

    }
}
