// Stands in for CasparCG Server, so that DorleZo's live playout can start without one. It renders
// nothing: it reads casparcg.config in its working directory, listens on 127.0.0.1 at the AMCP port
// of configuration/controllers/tcp/port, prints each command line it receives and answers it as the
// server would: INFO with a 200 reply that lists the channels, anything else with 202 <COMMAND> OK.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace CasparServer
{
    internal static class Program
    {
        private static string infoReply = "200 INFO OK\r\n";

        private static void Main()
        {
            XmlDocument config = new XmlDocument();
            config.Load("casparcg.config");
            int index = 1;
            foreach (XmlNode channel in config.SelectNodes("configuration/channels/channel"))
            {
                infoReply += index++ + " " + channel["video-mode"].InnerText + " PLAYING\r\n";
            }
            infoReply += "\r\n";
            int port = Convert.ToInt32(config.SelectSingleNode("configuration/controllers/tcp/port").InnerText);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("CasparCG Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine(line);
                    string command = line.Trim().Split(' ')[0].ToUpperInvariant();
                    if (command == "INFO")
                    {
                        writer.Write(infoReply);
                    }
                    else
                    {
                        writer.WriteLine("202 " + command + " OK");
                    }
                }
            }
            catch (IOException)
            {
                // the client dropped the connection
            }
            client.Close();
        }
    }
}
