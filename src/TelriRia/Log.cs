/*
 * One logger for the process. Lines logged before InitLogFile are held in memory and written when
 * the file is opened; after that each line goes straight to the file beside the settings file,
 * under the roaming application data folder. WriteAllCacheToFile writes out whatever is still held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Globals;

namespace MELMEFENLogger
{
    /// <summary>
    /// The level only labels a line: logMsg writes its name, for example BTBCOL_INFO, into the text
    /// and keeps or drops no line because of it.
    /// </summary>
    public enum BTBCOLLogLevel
    {
        BTBCOL_ERROR,
        BTBCOL_INFO,
        BTBCOL_DEBUG,
        BTBCOL_TRACE
    }

    public class Log
    {
        /// <summary>
        /// Created on the first getLoggerInstance call, under m_instanceLock, so every caller in
        /// the process shares one cache and one writer.
        /// </summary>
        private static Log m_loggerInstance = null;
        private static readonly object m_instanceLock = new object();
        /// <summary>
        /// Registry root of the add-in: HKEY_CURRENT_USER\Software\company\product.
        /// </summary>
        public string m_addinRegRoot;
        /// <summary>
        /// Holds lines not yet written. It is also the lock object that guards both this list and
        /// m_logWriter.
        /// </summary>
        private List<string> m_cachedLines = new List<string>();
        private StreamWriter m_logWriter = null;

        private Log()
        {
            m_addinRegRoot = @"HKEY_CURRENT_USER\Software\" + ApplicationGlobals.getCompanyName() + @"\" + ApplicationGlobals.getProductName();
        }

        public static Log getLoggerInstance()
        {
            lock (m_instanceLock)
            {
                if (m_loggerInstance == null)
                {
                    m_loggerInstance = new Log();
                }
                return m_loggerInstance;
            }
        }

        /// <summary>
        /// Can be called more than once: the previous writer is disposed and the new file is opened
        /// for appending. The header line goes in before the cached lines, so lines logged earlier
        /// appear below it with their own earlier timestamps.
        /// </summary>
        public void InitLogFile(string fileName, string header)
        {
            string strLogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationGlobals.getCompanyName(), ApplicationGlobals.getProductName());
            Directory.CreateDirectory(strLogDir);
            lock (m_cachedLines)
            {
                if (m_logWriter != null)
                {
                    m_logWriter.Dispose();
                }
                m_logWriter = new StreamWriter(Path.Combine(strLogDir, fileName), true);
                m_logWriter.WriteLine("==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + header + " ====");
            }
            WriteAllCacheToFile();
        }

        public void logMsg(BTBCOLLogLevel level, string className, string methodName, string text)
        {
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level.ToString() + " " + className + "::" + methodName + " " + text;
            lock (m_cachedLines)
            {
                m_cachedLines.Add(strLine);
            }
            // Before InitLogFile the line only waits in the cache. Once a writer exists, each call
            // writes the cache out at once, its own line included.
            if (m_logWriter != null)
            {
                WriteAllCacheToFile();
            }
        }

        public void WriteAllCacheToFile()
        {
            lock (m_cachedLines)
            {
                if (m_logWriter == null)
                {
                    return;
                }
                foreach (string strLine in m_cachedLines)
                {
                    m_logWriter.WriteLine(strLine);
                }
                // Clearing after the loop keeps each line from being written twice. The flush
                // after every batch leaves the file current even if the process ends without
                // closing the writer.
                m_cachedLines.Clear();
                m_logWriter.Flush();
            }
        }
    }
}
