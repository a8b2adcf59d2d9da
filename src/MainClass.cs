/*
 * Recalculates the playlist, then checks it and reports problems as colored markers on a strip
 * beside the list and as error and expired counters. For a non-local playlist, CalculatePlayList
 * first runs each Python plugin item that has plugin commands in load mode. It replaces every item
 * whose output is not "0" and ingests the results. It then stops CheckFiles, delegates timing to
 * CalculatePlaylist.Begin_CalculateList and runs CheckFilesNow. CheckFilesNow walks all items,
 * validates modules, GoTo targets, file presence and expiry dates, and places markers through
 * AddMarker.
 */
using CasparObjects;
using System;
using System.IO;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;

namespace DorleZo.classes
{
    internal class MainClass
    {
        /// <summary>
        /// Set for the span of Begin_CalculateList and CheckFilesNow inside CalculatePlayList.
        /// </summary>
        public bool isCalculatePlaylistBusy = false;
        /// <summary>
        /// Set by CheckFilesNow whenever any GoTo event item is in the list, whether or not its
        /// target is valid.
        /// </summary>
        public bool IsLoopDetected = false;

        public void CalculatePlayList(bool isStartUp, PlayList MainPlaylist, CalculatePlaylist CalculatePlaylistClass, PlayBrain PlayBrainClass, InitInstance InitClass)
        {
            if (!MainPlaylist.isOffline)
            {
                ArrayList PythonModules = new ArrayList();
                ArrayList UpdateIngest = new ArrayList();

                // Identify Python Modules
                foreach (playlist_item item in MainPlaylist.PrimaryPlaylist.Children)
                {
                    // GetExtension keeps the dot and the case, and == is case-sensitive, so only a
                    // lower-case .py extension qualifies. Items without plugin commands are left
                    // as they are.
                    if (System.IO.Path.GetExtension(item.SourceFile) == @".py")
                    {
                        if (item.PlugInsCommands != "")
                        {
                            // LoadPlugin in load mode runs the script synchronously and returns
                            // its standard output, or "0" when the file is missing or printed
                            // nothing.
                            string buff = MainPlaylist.PythonClass.LoadPlugin(item.SourceFile, @"load", MainPlaylist.InitInst, item.PlugInsCommands);
                            if (buff != "0")
                            {
                                PythonModules.Add(item);
                            }
                        }
                    }
                }

                // As we have identified the plugins we generate the new files return and update the playlist item in realtime
                foreach (playlist_item item in PythonModules)
                {
                    // Replacement happens in a second loop, after enumeration of Children has
                    // finished. Removing and then inserting at the same index keeps the item's
                    // place in the list.
                    int pos = MainPlaylist.GetIndexByItem(item);
                    MainPlaylist.PrimaryPlaylist.Children.RemoveAt(pos);
                    // UpdateIngest is handed to each call and afterwards to DoIngestList.
                    MainPlaylist.InsertPYFileByGui(pos, item, UpdateIngest, false);
                }

                // The ingest runs only when at least one plugin item was replaced.
                if (PythonModules.Count > 0)
                {
                    // No Calculation during Ingest - would be wrong calculated
                    MainPlaylist.IngestingProcess(0, true);
                    MainPlaylist.DoIngestList(UpdateIngest);
                    PythonModules.Clear();
                }

                isCalculatePlaylistBusy = true;
                // CheckFiles is stopped for the span of recalculation and the explicit check
                // below, and started again afterwards.
                MainPlaylist.CheckFiles.Stop();
                CalculatePlaylistClass.Begin_CalculateList(isStartUp, MainPlaylist, this, PlayBrainClass, InitClass);

                CheckFilesNow(MainPlaylist, PlayBrainClass);
                isCalculatePlaylistBusy = false;
                MainPlaylist.CheckFiles.Start();
            }
            else
            {
                // A local playlist skips plugin loading and never touches CheckFiles. Any
                // recalculation other than the one at startup marks the playlist as unsaved.
                isCalculatePlaylistBusy = true;
                CalculatePlaylistClass.Begin_CalculateList(isStartUp, MainPlaylist, this, PlayBrainClass, InitClass);
                CheckFilesNow(MainPlaylist, PlayBrainClass);
                isCalculatePlaylistBusy = false;

                if (!isStartUp) { PutNotSaved(MainPlaylist); }
            }
        }

        /// <summary>
        /// Appends an asterisk to the title label, e.g. a local file named morning.xml shows as
        /// morning*. An online playlist shows the instance name instead.
        /// </summary>
        public void PutNotSaved(PlayList MainPlaylist)
        {
            if (MainPlaylist.isOffline)
            {
                MainPlaylist.instancelab.Content = Path.GetFileNameWithoutExtension(MainPlaylist.PlayListFile) + @"*";
            }
            else
            {
                MainPlaylist.instancelab.Content = MainPlaylist.InitInst.InstanceName + @"*";
            }
            MainPlaylist.IsNotSaved = true;
        }

        /// <summary>
        /// Clears and rebuilds all markers and recounts errors and expiries on each call, so it can
        /// be repeated freely. #FF00BB marks errors, #FF8000 working modules, #FFAF00 expired files
        /// and #379757 the on-air row. With an empty playlist no item is checked and both
        /// notifications are collapsed.
        /// </summary>
        public void CheckFilesNow(PlayList MainPlaylist, PlayBrain PlayBrainClass)
        {
            try
            {
                IsLoopDetected = false;
                int error = 0;
                int expired = 0;

                MainPlaylist.markergrid.Children.Clear();

                foreach (playlist_item item in MainPlaylist.PrimaryPlaylist.Children)
                {
                    // Get the height of the last item = playlist height 
                    playlist_item lastItem = (playlist_item)MainPlaylist.PrimaryPlaylist.Children[MainPlaylist.PrimaryPlaylist.Children.Count - 1];
                    // GetOffset gives the row's offset inside its parent, so this Y is the top of
                    // the last row, used as the full height for scaling markers.
                    Vector lastItemPos = VisualTreeHelper.GetOffset(lastItem);

                    // A module is first marked as present. It is flipped to missing below only for
                    // a broken GoTo or a module error.
                    if (item.isModule)
                    {
                        // Activate Module
                        item.FileExist(true);
                        item.ActivateModule(item.SourceFile);

                        // A GoTo counts as an error when its target is unset or no Comment event
                        // carries its name. For example, a GoTo named Loop needs a Comment item
                        // whose GetFileNameOnly is Loop. A valid GoTo gets no marker at all.
                        if (item.SourceFile == @"GoTo.plyevent")
                        {
                            IsLoopDetected = true;
                            if (item.GetFileNameOnly == @"Not Defined!")
                            {
                                error++;
                                item.FileExist(false);
                                AddMarker(item, MainPlaylist, lastItemPos.Y, @"#FF00BB", MainPlaylist.GetIndexByItem(item).ToString());
                            }
                            else
                            {
                                // Check if Comment Exists
                                if (!CheckGoTo(item.GetFileNameOnly, MainPlaylist))
                                {
                                    error++;
                                    item.FileExist(false);
                                    AddMarker(item, MainPlaylist, lastItemPos.Y, @"#FF00BB", MainPlaylist.GetIndexByItem(item).ToString());
                                }
                            }
                        }
                        // Counted separately from the GoTo check, so a broken GoTo that also
                        // reports a module error counts twice and gets two markers.
                        if (item.IsModuleError)
                        {
                            // Generate Python Error
                            error++;
                            item.FileExist(false);
                            AddMarker(item, MainPlaylist, lastItemPos.Y, @"#FF00BB", MainPlaylist.GetIndexByItem(item).ToString());
                        }

                        // isModule is already true here, so this marks every module without an
                        // error except GoTo.
                        if (!item.IsModuleError && item.SourceFile != @"GoTo.plyevent" && item.isModule)
                        {
                            AddMarker(item, MainPlaylist, lastItemPos.Y, @"#FF8000", MainPlaylist.GetIndexByItem(item).ToString());
                        }
                    }
                    else
                    {
                        // Check on File Items
                        if (!File.Exists(item.SourceFile))
                        {
                            error++;
                            item.FileExist(false);
                            AddMarker(item, MainPlaylist, lastItemPos.Y, @"#FF00BB", MainPlaylist.GetIndexByItem(item).ToString());
                        }
                        else { item.FileExist(true); }
                        // The expiry date is the text after the last _EX in the file name without
                        // extension. It counts as expired only if DateTime.TryParse accepts it
                        // under the current culture and the item starts after it. Unparsable
                        // suffixes and local playlists skip this check. The presence check above
                        // still applies.
                        if (item.SourceFile.Contains(@"_EX"))
                        {
                            // This adds an orange marker for the entry whose file has expired
                            if (!MainPlaylist.isOffline)
                            {
                                string filename = Path.GetFileNameWithoutExtension(item.SourceFile);
                                string currentexpire = filename.Split(new[] { "_EX" }, StringSplitOptions.None).Last();

                                DateTime exdate;

                                if (DateTime.TryParse(currentexpire, out exdate) && item.StartTime > exdate)
                                {
                                    item.DoExpire();
                                    expired++;
                                    AddMarker(item, MainPlaylist, lastItemPos.Y, @"#FFAF00", MainPlaylist.GetIndexByItem(item).ToString());
                                }
                            } 
                        }
                    }
                }

                // Zero hides the notification rather than showing 0.
                if (error > 0) { ShowError(true, error, MainPlaylist); } else { ShowError(false, error, MainPlaylist); }
                if (expired > 0) { ShowExpires(true, expired, MainPlaylist); } else { ShowExpires(false, expired, MainPlaylist); }

                // The on-air row gets its green marker after all others, so it is the last child
                // added to markergrid.
                if (PlayBrainClass.OnAirRow != null)
                {
                    playlist_item lastItem = (playlist_item)MainPlaylist.PrimaryPlaylist.Children[MainPlaylist.PrimaryPlaylist.Children.Count - 1];
                    Vector lastItemPos = VisualTreeHelper.GetOffset(lastItem);

                    AddMarker(PlayBrainClass.OnAirRow, MainPlaylist, lastItemPos.Y, @"#379757", MainPlaylist.GetIndexByItem(PlayBrainClass.OnAirRow).ToString());
                }
            }
            catch
            {
                // Cant recalculate Playlist
            }
        }

        /// <summary>
        /// Scales the item's offset by the ratio of strip height to list height, e.g. strip 200 and
        /// list 2000 put an item at 500 at pix 50, shown at top margin 45. NaN or negative results
        /// fail pix &gt;= 0 and become 5, which gives margin 0. Any exception, such as an invalid
        /// color, is swallowed and no marker appears.
        /// </summary>
        private void AddMarker(playlist_item item1, PlayList MainPlaylist, double maxheigh, string ColortoShow, string itemchild)
        {
            try
            {
                Vector item1Pos = VisualTreeHelper.GetOffset(item1);

                double perc = MainPlaylist.markergrid.ActualHeight / maxheigh;
                double pix = item1Pos.Y * perc;

                if (!(pix >= 0)) { pix = 5; }

                Grid addMarker = new Grid();

                // The unscaled Y offset and the index text are stored as strings in Tag for
                // GridItemMarker_MouseUp.
                addMarker.Tag = new string[] { item1Pos.Y.ToString(), itemchild };
                addMarker.MouseUp += new MouseButtonEventHandler(MainPlaylist.GridItemMarker_MouseUp);
                // BrushConverter parses the #RRGGBB text into a brush.
                addMarker.Background = (SolidColorBrush) new BrushConverter().ConvertFrom(ColortoShow);
                addMarker.Height = 4;
                addMarker.Cursor = Cursors.Hand;
                addMarker.VerticalAlignment = VerticalAlignment.Top;
                addMarker.Margin = new Thickness(0, pix - 5, 0, 0);
                MainPlaylist.markergrid.Children.Add(addMarker);

                MainPlaylist.UpdateLayout();
            }
            catch
            {
                // Can't add Marker
            }
        }

        /// <summary>
        /// Returns true if any Comment event item's name equals name exactly, with case-sensitive
        /// matching. The scan covers the whole list even after a match.
        /// </summary>
        public bool CheckGoTo(string name, PlayList MainPlaylist)
        {
            bool itexist = false;

            foreach (playlist_item item in MainPlaylist.PrimaryPlaylist.Children)
            {
                if (item.SourceFile == @"Comment.plyevent")
                {
                    if (item.GetFileNameOnly == name)
                    {
                        itexist = true;
                    }
                }
            }
            return itexist;
        }

        /// <summary>
        /// The counter label is written only when errors is true; when the notification is hidden,
        /// the label keeps its previous text. ShowExpires follows the same rule.
        /// </summary>
        public void ShowError(bool errors, int numbers, PlayList MainPlaylist)
        {
            if (errors)
            {
                MainPlaylist.Notification_Error.Visibility = Visibility.Visible;
                MainPlaylist.errorlabel_label.Content = numbers.ToString() + @" Error(s)";
            }
            else
            {
                MainPlaylist.Notification_Error.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowExpires(bool errors, int numbers, PlayList MainPlaylist)
        {
            if (errors)
            {
                MainPlaylist.Notification_Expired.Visibility = Visibility.Visible;
                MainPlaylist.expired_label.Content = numbers.ToString() + @" Expired";
            }
            else
            {
                MainPlaylist.Notification_Expired.Visibility = Visibility.Collapsed;
            }
        }
    }
}
