/*
 * Drives a CasparCG server with text commands such as PLAY, LOADBG, STOP and CLEAR, each addressed
 * to a channel-layer pair built from PLAYCHANNEL and a layer number. All commands go through
 * RunServerCommand. It does nothing while either offline flag is set, and otherwise chains the
 * commands on one task so they reach the client one at a time. StartUpServer should run first,
 * because it stores the Logging and PlayList objects used by the error path and the Python branch.
 * CheckServer opens its own TCP connection, sends INFO, and reports the result in
 * PlayList.ServerIsOnline.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace DorleZo.classes
{
    public class VideoServer
    {
        public Logging LoggingClass;
        public PlayList Playlisthost;
     
        public bool isOffline = false;
        public bool VideoServerOn = true;
        /// <summary>
        /// These are strings concatenated straight into commands; with both at "1", the main video
        /// is addressed as 1-1.
        /// </summary>
        public string PLAYCHANNEL = "1";
        
        public string MAINLEVEL = "1";

        public bool IsVideoServerOffline = false;

        /// <summary>
        /// StartUpServer replaces this client. Queued commands read the field when they execute, so
        /// they use whichever client is current at that moment.
        /// </summary>
        public CasparObjects.CasparCG _CasparCG = new CasparObjects.CasparCG();

        // Commands go to the server one after another, in the order they were issued.
        private Task CommandQueue = Task.CompletedTask;
        /// <summary>
        /// Makes the read-and-replace of CommandQueue atomic, so two threads issuing commands at
        /// once cannot chain onto the same task and run in parallel.
        /// </summary>
        private readonly object CommandQueueLock = new object();

        /// <summary>
        /// The reconnect runs on a pool thread, so this method returns before the connection is
        /// made.
        /// </summary>
        public void StartUpServer(string ServerPath, string ServerIP, int Port, Logging LoggingClasse, PlayList PlaylistHost)
        {
            Playlisthost = PlaylistHost;
            LoggingClass = LoggingClasse;
            if (IsVideoServerOffline == false && isOffline == false)
            {
                Task.Run(() =>
                {
                    _CasparCG.Disconnect();

                    _CasparCG = new CasparObjects.CasparCG();
                    _CasparCG.Port = Port;
                    _CasparCG.Connect(ServerIP, 10, ServerPath);
                });
            }
        }

        public void CheckServer(PlayList PlaylistHost)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                TcpClient _caspserver = null;
                try
                {
                    string dataLine = "INFO" + Environment.NewLine;


                    _caspserver = new TcpClient("127.0.0.1", PlaylistHost.InitInst.GlobalServerPort);

                    // Get a client stream for reading and writing.
                    NetworkStream stream = _caspserver.GetStream();

                    // Translate the passed message into ASCII and store it as a Byte array.
                    Byte[] data = System.Text.Encoding.ASCII.GetBytes(dataLine);

                    // Send the message to the connected TcpServer.
                    stream.Write(data, 0, data.Length);

                    // Receive the TcpServer.response.
                    // Buffer to store the response bytes.
                    data = new Byte[_caspserver.ReceiveBufferSize];
                    // String to store the response ASCII representation.
                    String responseData = String.Empty;

                    // Read the first batch of the TcpServer response bytes.
                    Int32 bytes = stream.Read(data, 0, _caspserver.ReceiveBufferSize);
                    responseData = System.Text.Encoding.ASCII.GetString(data, 0, bytes);

                    _caspserver.Close();

                    if (responseData.ToUpper().Contains("INFO OK"))
                    {
                        PlaylistHost.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            PlaylistHost.ServerIsOnline = true;

                            Trace.WriteLine("OK");
                        }));
                    }
                    else
                    {
                        PlaylistHost.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            PlaylistHost.ServerIsOnline = false;
                            Trace.WriteLine("NO");
                        }));

                    }

                    _caspserver.Dispose();
                }
                catch
                {
                    _caspserver?.Close();
                    PlaylistHost.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        PlaylistHost.ServerIsOnline = false;
                        Trace.WriteLine("NO");
                    }));
                }
            });
        }

        /// <summary>
        /// Reports only the client's Connected flag and sends nothing to the server.
        /// </summary>
        public bool PingServer()
        {
            try
            {
                if (_CasparCG.Connected == false)
                {
                    return false;
                }

                return true;
            }
            catch { return false; }
        }


        /// <summary>
        /// Stops layers 2 to 23 by default (22 commands, starting with "STOP 1-2" when PLAYCHANNEL
        /// is "1"), or layers 1 to 23 when fromstart is set. The default keeps layer 1, which is
        /// the main layer while MAINLEVEL is "1".
        /// </summary>
        public void ClearPlayout(bool fromstart = false)
        {
            int startlayer = 2;
            if(fromstart == true)
            {
                startlayer = 1;
            }
            for (int i = startlayer; i < 24; i++)
            {
                string command = "STOP";

                string FinalExecutionCommand = command + " " + PLAYCHANNEL + "-" + i;
                RunServerCommand(FinalExecutionCommand);
            }
        }

        public void PauseEvent()
        {
            ClearPlayout(true);
        }

        public void ResumeEvent()
        {
            string command = "PLAY";

            string FinalExecutionCommand = command + " " + PLAYCHANNEL + "-" + MAINLEVEL;
            RunServerCommand(FinalExecutionCommand);
        }

        /// <summary>
        /// CLEAR without a layer addresses the whole channel, instead of going through the layers
        /// one by one.
        /// </summary>
        public void StopPlayer()
        {
            string command = "CLEAR";

            string FinalExecutionCommand = command + " " + PLAYCHANNEL;
            RunServerCommand(FinalExecutionCommand);
        }

        /// <summary>
        /// Each entry needs the PlayLayer and LogoMix keys. Layer 5 with mix 10 gives "PLAY 1-5
        /// EMPTY MIX 10", which mixes the layer to nothing.
        /// </summary>
        public void DisableAllLogo(InitInstance Init)
        {

            foreach (Dictionary<string, string> ItemInList in Init.LogoArray)
            {
                string FinalExecutionCommand = "PLAY " + PLAYCHANNEL + "-" + ItemInList["PlayLayer"] + " EMPTY MIX " + ItemInList["LogoMix"];
                RunServerCommand(FinalExecutionCommand);
            }
        }

        public void DisableAllCG(InitInstance Init)
        {

            foreach (Dictionary<string, string> ItemInList in Init.CGArray)
            {
                string FinalExecutionCommand = "PLAY " + PLAYCHANNEL + "-" + ItemInList["CGLayer"] + " EMPTY MIX " + ItemInList["CGMix"];
                RunServerCommand(FinalExecutionCommand);
            }
        }

        /// <summary>
        /// Chooses what goes on PlayLayer. An absolute URL is played as an HTML template, and a .py
        /// path is run by the Python plug-in runner without any server command. An existing file is
        /// played by its path, and anything else clears the layer with EMPTY. LogoDelayer is in
        /// seconds and is not applied to the Python branch.
        /// </summary>
        public void PlayLogoCG(string LogoUri, string PlayLayer, string LogoMix, int LogoDelayer , bool isReturning , string filename , string NextComment , playlist_item Item)
        {
            bool isPython = false;
            
            string FinalCommand = "EMPTY";
            // The % signs are escaped only for this check, so placeholders such as %UID% do not
            // make the URL look malformed.
            if (System.Uri.IsWellFormedUriString(LogoUri.Replace("%", "%25"), UriKind.Absolute) == true)
            {
                // The placeholders are replaced with URL-encoded values: a new GUID, the full and
                // short file name, the item's Cats, and NextComment.
                if (isReturning == true)
                {
                    LogoUri = LogoUri.Replace("%UID%", System.Web.HttpUtility.UrlEncode(Guid.NewGuid().ToString("N")));
                    LogoUri = LogoUri.Replace("%FULLFILE%", System.Web.HttpUtility.UrlEncode(filename));
                    LogoUri = LogoUri.Replace("%FILE%", System.Web.HttpUtility.UrlEncode(System.IO.Path.GetFileName(filename)));
                    LogoUri = LogoUri.Replace("%CAT%", System.Web.HttpUtility.UrlEncode(Item.Cats));
                    LogoUri = LogoUri.Replace("%NEXTCOMMENT%", System.Web.HttpUtility.UrlEncode(NextComment));
                }
               
                FinalCommand = "[HTML] \"" + LogoUri + "\"";
            }
            else
            {

                if (Path.GetExtension(LogoUri) == ".py")
                {
                    isPython = true;
                }
                else
                {
                    isPython = false;
                    if (File.Exists(LogoUri))
                    {
                        FinalCommand = "\"" + LogoUri.Replace("\\", "//") + "\"";
                    }
                    else
                    {
                        // Clearing LogoUri sends a missing file to the EMPTY branch below, which
                        // clears the layer.
                        LogoUri = "";
                    }
                }
            }


            if (LogoUri != "")
            {
                if (isPython == false)
                {
                    string command = "PLAY";

                    string FinalExecutionCommand = command + " " + PLAYCHANNEL + "-" + PlayLayer + " " + FinalCommand + " MIX " + LogoMix;
                    RunServerCommand(FinalExecutionCommand, LogoDelayer);
                }
                else
                {


                    try
                    {
                        Playlisthost.PythonClass.SimplyRunPlugin(LogoUri, Playlisthost.InitInst);
                    }
                    catch { }
                }
            }
            else
            {
                FinalCommand = "EMPTY";
                string command = "PLAY";

                string FinalExecutionCommand = command + " " + PLAYCHANNEL + "-" + PlayLayer + " " + FinalCommand + " MIX " + LogoMix;
                RunServerCommand(FinalExecutionCommand, LogoDelayer);
            }
        }



        /// <summary>
        /// Does nothing if FileName does not exist. ForcePlay starts the file at once from SEEK.
        /// Otherwise an off-air call preloads it with LOADBG, and an on-air call sends a bare PLAY
        /// that plays what LOADBG loaded into the background, ignoring FileName and SEEK.
        /// </summary>
        public void PlayPlaylistItem(bool Onair, string FileName, string SEEK ,  bool ForcePlay)
        {

            if (System.IO.File.Exists(FileName))
            {
                string command = "PLAY";

                FileName = "\"" + FileName.Replace("\\", "//") + "\"";

                if (ForcePlay == true)
                {
                    command = "PLAY";
                    string FinalExecutionCommand = command + " " + PLAYCHANNEL + "-" + MAINLEVEL + " " + FileName + " SEEK " + SEEK;
                    RunServerCommand(FinalExecutionCommand);
                }
                else
                {
                    if (Onair == false)
                    {
                        command = "LOADBG";

                        string FinalExecutionCommand = command + " " + PLAYCHANNEL + "-" + MAINLEVEL + " " + FileName + " SEEK " + SEEK;
                        RunServerCommand(FinalExecutionCommand);
                    }
                    else
                    {
                        string FinalExecutionCommand = command + " " + PLAYCHANNEL + "-" + MAINLEVEL;
                        RunServerCommand(FinalExecutionCommand);
                    }

                }


            }
        }



        /// <summary>
        /// A delayed command re-enters this method after Task.Delay, so the offline flags are
        /// checked again and it joins the queue only then. A logo with a 2-second delay issued
        /// before a STOP therefore reaches the server after the STOP.
        /// </summary>
        public void RunServerCommand(string command , int Delayer = 0)
        {
            if (IsVideoServerOffline == false && isOffline == false)
            {
                if (Delayer > 0)
                {
                    Task.Delay(Delayer * 1000).ContinueWith(t => RunServerCommand(command));
                    return;
                }

                lock (CommandQueueLock)
                {
                    // ContinueWith runs whatever the previous task's outcome was, and the catch
                    // keeps a failed Execute from faulting the chain. The 50 ms sleep spaces
                    // commands out, so ClearPlayout's 22 STOPs take at least 1.1 seconds.
                    CommandQueue = CommandQueue.ContinueWith(t =>
                    {
                        try
                        {
                            _CasparCG.Execute(command);

                            System.Threading.Thread.Sleep(50);
                        }
                        catch
                        {
                            LoggingClass.CreateLogEntry("VIDEO SERVER ERROR", null, true, false);
                        }
                    });
                }
            }
        }

    }
}
