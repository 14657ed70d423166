/*
 * Writes timestamped entries to a daily log file whose name is a path prefix followed by a
 * year-month-day stamp and ".log". Whether anything is written depends on the EnableLog and
 * EnableTrace app settings, which are read once at construction. Log and LogException obey
 * EnableLog, while Trace obeys EnableTrace, and all of them write to the same file. The stamp is
 * also fixed at construction, so a long-lived instance keeps appending to the file of the day it
 * was created. NotifySystemOps mails an exception, and LogExceptionSql formats an inner exception
 * as a string.
 */
using System;
using System.IO;
using System.Configuration;


namespace PRIDETIX.Co.In.Infrastructure
{
    public class Logger
    {
        private string mLogTime;
        string strEnableLog = string.Empty;
        string strEnableTrace = string.Empty;
        string LogPath = string.Empty;

        public Logger()
        {
            string strLogTime = DateTime.Now.Year.ToString();

            string strMonth = DateTime.Now.Month.ToString();

            string strDay = DateTime.Now.Day.ToString();
            // Pads month and day to two digits, so month 3 and day 7 become "03" and "07". This
            // keeps file names the same length and makes them sort by date.
            if (Convert.ToInt32(strMonth) < 10)
                strMonth = "0" + strMonth;
            if (Convert.ToInt32(strDay) < 10)
                strDay = "0" + strDay;

            mLogTime = strLogTime + strMonth + strDay;
            // The comparisons below are exact and case-sensitive: only "true" enables output. A
            // missing key (null) or "True" leaves logging off.
            strEnableLog = ConfigurationManager.AppSettings.Get("EnableLog");
            strEnableTrace = ConfigurationManager.AppSettings.Get("EnableTrace");
            LogPath = ConfigurationManager.AppSettings.Get("LogPath");
        }

        /// <summary>
        /// Any failure here, such as an unwritable path, is swallowed, so logging never interrupts
        /// the caller.
        /// </summary>
        public void Log(string pPathName, string pMsg)
        {
            try
            {
                if (strEnableLog == "true")
                {
                    // A path shorter than three characters, including "", is replaced by the
                    // configured LogPath.
                    if (Convert.ToString(pPathName).Length < 3)
                    {
                        pPathName = LogPath;
                    }
                    // The prefix is joined directly to the stamp, so it must end with a directory
                    // separator to place the file inside a folder. Append mode creates the file if
                    // it is missing.
                    StreamWriter swLog = new StreamWriter(pPathName + mLogTime + ".log", true);
                    String strLogTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.TimeOfDay + " ==> ";
                    swLog.WriteLine("-  -  -  -  -  -  -  -  -");
                    swLog.WriteLine(strLogTime + pMsg);
                    swLog.Flush();
                    swLog.Close();
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Writes the inner exception's details first, then the outer exception's. Unlike Log,
        /// failures to write are thrown back to the caller.
        /// </summary>
        public void LogException(string pPathName, Exception exc, string source)
        {
            try
            {
                if (strEnableLog == "true")
                {
                    if (Convert.ToString(pPathName).Length < 3)
                    {
                        pPathName = LogPath;
                    }
                    StreamWriter swException = new StreamWriter(pPathName + mLogTime + ".log", true);
                    String strLogTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.TimeOfDay + " ==> ";
                    swException.WriteLine("-  -  -  -  -  -  -  -  -");
                    swException.WriteLine(strLogTime);
                    // Only one level of inner exception is written. Deeper nested exceptions are
                    // not walked.
                    if (exc.InnerException != null)
                    {
                        swException.WriteLine("Inner Exception Type: ");
                        swException.WriteLine(exc.InnerException.GetType().ToString());
                        swException.Write("Inner Exception: ");
                        swException.WriteLine(exc.InnerException.Message);
                        swException.Write("Inner Source: ");
                        swException.WriteLine(exc.InnerException.Source);
                        if (exc.InnerException.StackTrace != null)
                        {
                            swException.WriteLine("Inner Stack Trace: ");
                            swException.WriteLine(exc.InnerException.StackTrace);
                        }
                    }
                    swException.Write("Exception Type: ");
                    swException.WriteLine(exc.GetType().ToString());
                    swException.WriteLine("Exception: " + exc.Message);
                    swException.WriteLine("Source: " + source);
                    swException.WriteLine("Stack Trace: ");
                    if (exc.StackTrace != null)
                    {
                        swException.WriteLine(exc.StackTrace);
                    }

                    swException.Flush();
                    swException.Close();
                }
            }
            catch (Exception e)
            {
                throw e;

            }

        }
        /// <summary>
        /// Sends exc.ToString() as a plain-text body to the SystemOpsMail setting. It runs
        /// regardless of EnableLog, and send failures are ignored.
        /// </summary>
        public void NotifySystemOps(Exception exc)
        {
            try
            {
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage("noreply@mailer.example", ConfigurationManager.AppSettings.Get("SystemOpsMail"), "Exception: " + exc.GetType().ToString(), exc.ToString());

                client.Send(message);
            }
            catch (Exception)
            {
            }
        }
        public void Log(string Message)
        {
            try
            {
                // Messages containing this text are dropped. The filter applies only to this
                // overload; Log(path, msg) writes them.
                if (Message.Contains("Thread was being aborted."))
                {
                    return;
                }
                Log(LogPath, Message);


            }

            catch (Exception e)
            {
                throw e;


            }
        }

        public void Trace(string pPathName, string pMsg)
        {
            try
            {
                // Trace entries go into the same daily file as Log entries, marked with "TRACE",
                // so the two interleave in time order.
                if (strEnableTrace == "true")
                {
                    if (Convert.ToString(pPathName).Length < 3)
                    {
                        pPathName = LogPath;
                    }
                    StreamWriter swLog = new StreamWriter(pPathName + mLogTime + ".log", true);
                    String strLogTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.TimeOfDay + "  TRACE  ==> ";
                    swLog.WriteLine("-  -  -  -  -  -  -  -  -");
                    swLog.WriteLine(strLogTime + pMsg);
                    swLog.Flush();
                    swLog.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Trace(string Message)
        {
            try
            {
                Trace(LogPath, Message);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns "" when there is no inner exception. Parts are concatenated without separators,
        /// for example "Inner Exception Type: System.IO.IOExceptionInner Exception: ...". The outer
        /// exception's own message is not included.
        /// </summary>
        public string LogExceptionSql(Exception exc)
        {
            string strLogExceptionsql = "";
            try
            {
                if (exc.InnerException != null)
                {
                    strLogExceptionsql = "Inner Exception Type: " + exc.InnerException.GetType().ToString() + "Inner Exception: "
                        + exc.InnerException.Message + "Inner Source: " + exc.InnerException.Source;
                    if (exc.InnerException.StackTrace != null)
                    {
                        strLogExceptionsql = strLogExceptionsql + "Inner Stack Trace: " + exc.InnerException.StackTrace;
                    }

                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return strLogExceptionsql;

        }



    }
}
