/*
 * Appends timestamped lines to hourly text files under a year, month and day folder tree beneath
 * the log path from Utilities. Every public writer goes through WriteLog, which builds the file
 * name, passes the folder to Utilities.CheckPath and then writes under a shared lock. Failures
 * come back as message strings, with null meaning success.
 */
using System;
using System.IO;

namespace WcfFrimsLibrary
{
    public class Log
    {
        public const string DOUBLE_DASHED_LINE = "=========================================================================================";

        private static readonly object writeLock = new object();

        public static string GetLogFullPath()
        {
            string mlogPath = Utilities.GetLogPath();
            // The parts are not zero-padded, so month 3, day 5 give <log path>\<year>\3\5.
            string mFullPath = mlogPath + @"\" + DateTime.Now.Year.ToString() + @"\" + DateTime.Now.Month.ToString() + @"\" + DateTime.Now.Day.ToString();

            return mFullPath;
        }

        public static string GetLogFileName(ref string mError)
        {
            mError = null;

            string mPath = GetLogFullPath();
            mError = Utilities.CheckPath(mPath);

            // One file per hour: a line written at 14:xx lands in the file ending in _14.txt
            // inside that day's folder.
            string mFileName = mPath + @"\" + DateTime.Now.ToString("yyyyMMdd_HH") + ".txt";

            return mFileName;
        }

        public static string WriteLog(string message)
        {
            string mError = null;

            string mLogFile = GetLogFileName(ref mError);
            // A CheckPath message stops the write and is handed back unchanged.
            if (mError != null)
                return mError;

            // One write at a time, so two calls in the same hour do not open the file together.
            lock (writeLock)
                mError = Write(mLogFile, message);

            return mError;
        }

        public static string WriteEmptyLine()
        {
            string mError = null;

            mError = WriteLog(string.Empty);

            return mError;
        }

        public static string WriteDashedLine()
        {
            string mError = null;

            mError = WriteLog(DOUBLE_DASHED_LINE);

            return mError;
        }

        private static string Write(string filename, string message)
        {
            string mError = null;

            StreamWriter writer = null;

            try
            {
                // Appends to an existing file or creates a new one.
                if (File.Exists(filename))
                {
                    writer = File.AppendText(filename);
                }
                else
                {
                    writer = new StreamWriter(filename);
                }

                // Each line starts with the local time to the second followed by " - ". The writer
                // is closed in finally, so a failed write still releases the file, and the
                // exception message is returned.
                string mWriteMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + message;
                writer.Flush();
                writer.WriteLine(mWriteMessage);
            }
            catch (Exception ex)
            {
                mError = ex.Message;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }

            return mError;
        }
    }
}
