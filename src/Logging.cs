/*
 * Builds one log record per event as a map of field name to text, writes it as a comma-separated
 * line to a daily text file, inserts it as a MySQL row on a background task, and for master errors
 * sends a notification mail on another background task. CreateLogEntry is the entry point: it
 * calls LogBuilder, then logToFile, which fans out to PutMySQL and SendMail. Callers must set the
 * public fields LogPath, ConnectionString, MySQLOptions and MailServerOptions before logging.
 * CheckIfTableExist creates the target table when it is absent. Nothing is logged while isOffline
 * is true, and write failures are swallowed.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Windows;

namespace DorleZo.classes
{
    public class Logging
    {
        /************************************************************************/
        // Variable Initialization
        /************************************************************************/

        // List the Item/value pairs to save
        private ArrayList QueSaver = new ArrayList();

        /// <summary>
        /// Prepended directly to the date-based file name, so it must end with a directory
        /// separator; otherwise the date text is glued onto the last folder name.
        /// </summary>
        public string LogPath = "";
        /// <summary>
        /// Used by PutMySQL and CheckIfTableExist, which each open a fresh connection per operation
        /// and close it when done.
        /// </summary>
        public string ConnectionString = "";

        // Only for Local Playlist
        public bool isOffline;

        // Server Settings Passed
        public Dictionary<string, string> MailServerOptions = null;

        /// <summary>
        /// PutMySQL skips the insert while this is null. The table name under key mysql_tablename
        /// is spliced into both the INSERT and the CREATE TABLE text.
        /// </summary>
        public Dictionary<string, string> MySQLOptions = null;

        /************************************************************************/
        // Functions
        /************************************************************************/

        public void CreateLogEntry(string action, playlist_item Motiv, bool SystemEvent = false, bool MasterError = false)
        {
            // We dont log anything when its a Local Playlist
            if (!isOffline)
            {
                // The timestamp fields are taken at this call, so the file line carries the time
                // of the event rather than of the write.
                Dictionary<string, string> LogItems = LogBuilder(action, Motiv, SystemEvent, MasterError);

                if (LogItems.Count > 0)
                {
                    // MasterError is passed through so that, after the file and database writes, a
                    // mail is sent whose subject is the action text.
                    logToFile(LogItems, MasterError);
                }
            }
        }

        /// <summary>
        /// Joins the values in the dictionary's enumeration order into one line, with a comma after
        /// each value except motiv_tcout. Because motiv_tcout is the last field LogBuilder adds,
        /// the line ends without a comma.
        /// </summary>
        private void logToFile(Dictionary<string, string> LogItems, bool MasterError)
        {
            try
            {
                string toWrite = "";

                foreach (KeyValuePair<string, string> LogItem in LogItems)
                {
                    if (LogItem.Key != "motiv_tcout")
                    {
                        toWrite = toWrite + LogItem.Value + ",";
                    }
                    else
                    {
                        toWrite = toWrite + LogItem.Value;
                    }
                }

                // Any entry other than motiv_tcout appends a comma, so this guard only stops an
                // empty dictionary or one holding just an empty motiv_tcout.
                if (toWrite != "")
                {
                    // Log To File: Here we write the Log into the Logfile
                    try
                    {
                        // One file per local calendar day, named LogPath + yyyy-MM-dd + .txt, so a
                        // new file starts automatically after midnight.
                        string file = LogPath + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

                        // A missing file is created by AppendAllText itself.
                        if (!File.Exists(file))
                        {
                            File.AppendAllText(file, @toWrite + Environment.NewLine, Encoding.UTF8);
                            Thread.Sleep(10);
                        }
                        else
                        {
                            bool isNotLocked = false;

                            // Check if file is accessible
                            using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) { isNotLocked = true; }

                            // File.Open with write access throws if another process holds the file
                            // without sharing. That exception goes to the empty catch, so the line
                            // is not written. The database insert and the mail still run because
                            // they sit in separate try blocks.
                            if (isNotLocked) { File.AppendAllText(file, @toWrite + Environment.NewLine, Encoding.UTF8); Thread.Sleep(10); }  // Append File
                        }
                    }
                    catch
                    {
                    }

                    // MySQL Handling
                    try
                    {
                        // PutMySQL returns at once because the insert runs on a pool task, so a
                        // slow or unreachable database does not delay the mail step.
                        PutMySQL(LogItems);
                    }
                    catch
                    {
                    }

                    // Send Mail
                    if (MasterError) { SendMail(LogItems["action"]); }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Always yields the same eight keys, so PutMySQL can read every key without a lookup
        /// failure. Timestamps are formatted yyyy-MM-dd HH:mm:ss, and durations and timecodes
        /// hh:mm:ss. Without a playlist item, motiv_start gets the current time and the other item
        /// fields are empty strings.
        /// </summary>
        public Dictionary<string, string> LogBuilder(string action, playlist_item Motiv, bool SystemEvent, bool MasterError)
        {
            Dictionary<string, string> LogItems = new Dictionary<string, string>();

            LogItems.Add(@"logdt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (SystemEvent)
            {
                // System events get a fixed prefix; SendMail compares the whole subject against
                // four prefixed texts, so only actions passed with SystemEvent true can match
                // them.
                LogItems.Add(@"action", "DORLEZO: " + action);
            }
            else
            {
                LogItems.Add(@"action", action);
            }

            if (Motiv != null)
            {
                LogItems.Add(@"motiv_start", Motiv.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // The custom TimeSpan format shows only the hours component 0-23 and drops days,
                // e.g. a 25-hour duration prints as 01:00:00.
                LogItems.Add(@"motiv_duration", Motiv.TOTAL_DURATION.ToString(@"hh\:mm\:ss"));
                LogItems.Add(@"motiv_source", Motiv.SourceFile);
                // Keeps only the part after the last directory separator, e.g. a full path ending
                // in clip.mp4 gives clip.mp4.
                LogItems.Add(@"motiv_name", Path.GetFileName(Motiv.SourceFile));
                LogItems.Add(@"motiv_tcin", Motiv.TC_IN.ToString(@"hh\:mm\:ss"));
                LogItems.Add(@"motiv_tcout", Motiv.TC_OUT.ToString(@"hh\:mm\:ss"));
            }
            else
            {
                LogItems.Add(@"motiv_start", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                LogItems.Add(@"motiv_duration", "");
                LogItems.Add(@"motiv_source", "");
                LogItems.Add(@"motiv_name", "");
                LogItems.Add(@"motiv_tcin", "");
                LogItems.Add(@"motiv_tcout", "");
            }
            return LogItems;
        }

        /// <summary>
        /// Returns immediately. The insert runs on a thread-pool task with its own connection, and
        /// any failure there is swallowed. The row gets NULL for the auto-increment id, followed by
        /// the fields in the column order that CheckIfTableExist creates.
        /// </summary>
        public void PutMySQL(Dictionary<string, string> LogItems)
        {
            if (MySQLOptions != null)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        MySqlConnection Connection = new MySqlConnection(ConnectionString);
                        Connection.Open();
                        MySqlCommand myCommand = new MySqlCommand();
                        myCommand.Connection = Connection;

                        // Asure That no broken code is in
                        string action = DBConform(LogItems["action"]);
                        // logdate is taken anew at insert time instead of reusing logdt, so it can
                        // differ slightly from the time in the file line.
                        string logdate = DBConform(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        string motiv_start = DBConform(LogItems["motiv_start"]);
                        string motiv_duration = DBConform(LogItems["motiv_duration"]);
                        string motiv_source = DBConform(LogItems["motiv_source"]);
                        string motiv_name = DBConform(LogItems["motiv_name"]);
                        string motiv_tcin = DBConform(LogItems["motiv_tcin"]);
                        string motiv_tcout = DBConform(LogItems["motiv_tcout"]);

                        // Values are placed by position with no column list, so their order must
                        // match the table's column order. logdate and motiv_start arrive as
                        // yyyy-MM-dd HH:mm:ss text for DATETIME columns, and motiv_start is never
                        // empty because LogBuilder always fills it.
                        myCommand.CommandText = @"INSERT INTO " + MySQLOptions["mysql_tablename"] + @" VALUES (NULL, '" + action + @"', '" + logdate + @"', '" + motiv_start + @"', '" + motiv_duration + @"', '" + motiv_source + @"', '" + motiv_name + @"', '" + motiv_tcin + @"', '" + motiv_tcout + @"');";
                        // The connection is closed even when the insert throws; the exception then
                        // reaches the catch below.
                        try { myCommand.ExecuteNonQuery(); } finally { Connection.Close(); }
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// On a pool task, reads the keys frommail, instance, mailto, smtp_server, smtp_port,
        /// smtp_username, smtp_password and smtp_ssl, plus one body text per known subject. A
        /// missing key throws into the outer catch. A mail is sent only when the subject exactly
        /// matches one of the four subjects below and that subject's configured body is non-empty.
        /// </summary>
        public void SendMail(string subject)
        {
            if (MailServerOptions != null)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        MailAddress from = new MailAddress(MailServerOptions["frommail"], "DorleZo: " + MailServerOptions["instance"]);
                        MailAddress to = new MailAddress(MailServerOptions["mailto"]);
                        MailMessage message = new MailMessage(from, to);
                        message.IsBodyHtml = true;
                        message.Subject = subject;

                        // Stays empty for any other subject or an empty configured text, which
                        // suppresses sending below.
                        message.Body = "";

                        // Check if subject is valid
                        if (subject == "DORLEZO: EMERGENCY PLAYLIST LOADED")
                        {
                            if (MailServerOptions["msg_emergencyloaded"] != "") { message.Body = @MailServerOptions["msg_emergencyloaded"]; }
                        }
                        if (subject == "DORLEZO: VIDEO SERVER DOWN")
                        {
                            if (MailServerOptions["msg_videoerver"] != "") { message.Body = @MailServerOptions["msg_videoerver"]; }
                        }
                        if (subject == "DORLEZO: PLAYLIST STOP")
                        {
                            if (MailServerOptions["msg_stop"] != "") { message.Body = @MailServerOptions["msg_stop"]; }
                        }
                        if (subject == "DORLEZO: SHUTDOWN")
                        {
                            if (MailServerOptions["msg_shutdown"] != "") { message.Body = @MailServerOptions["msg_shutdown"]; }
                        }

                        // Convert.ToInt32 and Convert.ToBoolean throw on text such as an empty
                        // string or yes, which sends the flow to the outer catch.
                        SmtpClient smtp = new SmtpClient(MailServerOptions["smtp_server"], System.Convert.ToInt32(MailServerOptions["smtp_port"]));
                        smtp.Credentials = new System.Net.NetworkCredential(MailServerOptions["smtp_username"], MailServerOptions["smtp_password"]);
                        smtp.EnableSsl = System.Convert.ToBoolean(MailServerOptions["smtp_ssl"]);

                        try
                        {
                            if (message.Body != "")
                            {
                                message.Priority = MailPriority.High;
                                smtp.Send(message);
                            }
                        }
                        catch
                        {
                            // A send failure writes a system-event log entry. Its MasterError is
                            // false, so that entry cannot trigger another mail and no loop arises.
                            try { CreateLogEntry("MAIL SERVER ERROR", null, true, false); } catch { }
                        }
                        smtp.Dispose();
                        message.Dispose();
                    }
                    catch
                    {
                        // Failures while building the message or the client, such as a bad
                        // address, a missing key or an unparsable port, are logged the same way.
                        try { CreateLogEntry("MAIL SERVER ERROR", null, true, false); } catch { }
                    }
                });
            }
        }

        /// <summary>
        /// MySqlHelper.EscapeString escapes quote and backslash characters, so each value can sit
        /// inside the single-quoted literals of the INSERT text.
        /// </summary>
        private string DBConform(string stringer)
        {
            return MySql.Data.MySqlClient.MySqlHelper.EscapeString(stringer);
        }

        /// <summary>
        /// The parameter isOffline hides the field of the same name, so the caller's argument
        /// decides. On a pool task it counts tables with the configured name in the connection's
        /// current database, and a count of 0 triggers CREATE TABLE. Connection and query failures
        /// show an error box instead of being swallowed.
        /// </summary>
        public void CheckIfTableExist(bool isOffline)
        {
            if (!isOffline)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        string query = @"SELECT count(*) FROM information_schema.TABLES WHERE (TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @tablename);";

                        MySqlConnection conn = new MySqlConnection(ConnectionString);
                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(query, conn);
                        // The name is bound as a parameter here because it is compared as a value.
                        // In CREATE TABLE it is part of the statement text, where a parameter
                        // cannot stand.
                        cmd.Parameters.AddWithValue("@tablename", MySQLOptions["mysql_tablename"]);
                        MySqlDataAdapter da = new MySqlDataAdapter();
                        da.SelectCommand = cmd;
                        DataSet ds = new DataSet();
                        try { da.Fill(ds); } finally { conn.Close(); }

                        // count(*) returns a single row with a single column, whose text is 0 when
                        // the table is absent.
                        if (ds.Tables[0].Rows[0][0].ToString() == "0")
                        {
                            // TABLE IS MISSING
                            try
                            {
                                MySqlConnection Connection = new MySqlConnection(ConnectionString);
                                Connection.Open();
                                MySqlCommand myCommand = new MySqlCommand();
                                myCommand.Connection = Connection;

                                // motiv_duration, motiv_tcin and motiv_tcout are VARCHAR because
                                // they hold hh:mm:ss text from LogBuilder. logdate and motiv_start
                                // are DATETIME and accept the yyyy-MM-dd HH:mm:ss text PutMySQL
                                // sends. The column order matches the positional INSERT.
                                myCommand.CommandText = @"CREATE TABLE " + MySQLOptions["mysql_tablename"] + @" (id INT NOT NULL AUTO_INCREMENT, action VARCHAR(255) NULL, logdate DATETIME NULL, motiv_start DATETIME NULL, motiv_duration VARCHAR(45) NULL, motiv_source LONGTEXT NULL, motiv_name LONGTEXT NULL, motiv_tcin VARCHAR(45) NULL, motiv_tcout VARCHAR(45) NULL, PRIMARY KEY (id));";
                                try { myCommand.ExecuteNonQuery(); } finally { Connection.Close(); }
                            }
                            catch (Exception ex2)
                            {
                                MessageBox.Show(@"Can't create Table!" + Environment.NewLine + ex2.Message.ToString(), "DorleZo", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(@"Can't connect to the MySQL/MariaDB Server!" + Environment.NewLine + ex.Message.ToString(), "DorleZo", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
        }
    }
}
