/*
 * Writes the local log file and talks to the web server at AppSettings.ServerUrl: the online log,
 * this machine's logon record (first and last logon by MAC) and registration reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace IxveTor
{
    public class LogHelper
    {
        private readonly string logFilePath;
        private readonly object writeLock = new object();

        public LogHelper(string logFilePath)
        {
            this.logFilePath = logFilePath;
        }

        public void WriteLine(string message)
        {
            lock (writeLock)
            {
                try
                {
                    File.AppendAllText(logFilePath, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine));
                }
                catch (IOException)
                {
                    // A log line that cannot be written is dropped; logging never stops the program.
                }
            }
        }

        public void WriteException(string exception, string message)
        {
            WriteLine(message + ": " + exception);
        }

        #region Server Calls

        /// <summary>
        /// Posts the fields to ServerUrl + path and returns the JSON answer as a dynamic object.
        /// </summary>
        internal static dynamic CallServer(string path, IDictionary<string, string> fields)
        {
            var values = new NameValueCollection();
            foreach (var field in fields)
                values.Add(field.Key, field.Value);
            using (var client = new WebClient())
            {
                var answer = client.UploadValues(AppSettings.ServerUrl + path, values);
                return JsonHelper.JsonDeserialize(Encoding.UTF8.GetString(answer));
            }
        }

        public static void CommitLog(Dictionary<string, string> fields)
        {
            try
            {
                CallServer("log", fields);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteLine("Send online log failed: " + ex.Message);
            }
        }

        private static readonly Lazy<Task<Tuple<DateTime, DateTime>>> userLogon =
            new Lazy<Task<Tuple<DateTime, DateTime>>>(() => Task.Run(() => GetUserLogon()));

        /// <summary>
        /// (registration date, last login) in UTC of this machine, asked once; both DateTime.MaxValue
        /// when the server has no record or cannot be reached.
        /// </summary>
        public static Task<Tuple<DateTime, DateTime>> UserLogon
        {
            get { return userLogon.Value; }
        }

        private static Tuple<DateTime, DateTime> GetUserLogon()
        {
            try
            {
                var answer = CallServer("logon", new Dictionary<string, string> { { "mac", DeviceHelper.GetMacAddress() } });
                string first = answer.first, last = answer.last;
                if (!String.IsNullOrEmpty(first) && !String.IsNullOrEmpty(last))
                    return Tuple.Create(ParseServerTime(first), ParseServerTime(last));
            }
            catch (Exception ex)
            {
                DebugHelper.WriteLine("User logon failed: " + ex.Message);
            }
            return Tuple.Create(DateTime.MaxValue, DateTime.MaxValue);
        }

        private static DateTime ParseServerTime(string time)
        {
            return DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Reports a registration to the server in the background.
        /// </summary>
        public static void UserRegister(string user, string code)
        {
            TaskHelper.Run(() =>
            {
                try
                {
                    CallServer("register", new Dictionary<string, string> { { "user", user }, { "code", code } });
                }
                catch (Exception ex)
                {
                    DebugHelper.WriteLine("Register report failed: " + ex.Message);
                }
            });
        }

        #endregion
    }
}
