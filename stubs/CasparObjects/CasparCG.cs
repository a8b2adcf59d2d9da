// Stands in for the CasparObjects client library of CasparCG, which no package registry serves.
// Only the members DorleZo's VideoServer calls: an AMCP connection over TCP, one command a line.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CasparObjects
{
    public class CasparCG
    {
        private readonly object commandLock = new object();
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public int Port { get; set; }

        public bool Connected
        {
            get { return client != null && client.Connected; }
        }

        public void Connect(string host, int tries, string serverPath)
        {
            bool serverStarted = false;
            for (int attempt = 1; attempt <= tries; attempt++)
            {
                try
                {
                    client = new TcpClient(host, Port);
                    NetworkStream stream = client.GetStream();
                    reader = new StreamReader(stream, new UTF8Encoding(false));
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    return;
                }
                catch (SocketException)
                {
                    client = null;
                    if (!serverStarted && File.Exists(serverPath))
                    {
                        string fullPath = Path.GetFullPath(serverPath);
                        Process.Start(new ProcessStartInfo(fullPath) { WorkingDirectory = Path.GetDirectoryName(fullPath) });
                        serverStarted = true;
                    }
                    if (attempt < tries)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        public void Disconnect()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        // Sends one AMCP command and returns the server's whole reply: the status line,
        // then one data line after 201, or the data lines up to an empty line after 200.
        public string Execute(string command)
        {
            lock (commandLock)
            {
                writer.WriteLine(command);
                StringBuilder reply = new StringBuilder(reader.ReadLine());
                string status = reply.ToString();
                if (status.StartsWith("201"))
                {
                    reply.AppendLine().Append(reader.ReadLine());
                }
                else if (status.StartsWith("200"))
                {
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        reply.AppendLine().Append(line);
                    }
                }
                return reply.ToString();
            }
        }
    }
}
