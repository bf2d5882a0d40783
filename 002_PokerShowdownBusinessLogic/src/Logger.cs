using System;
using System.IO;

namespace PokerShowdown_BusinessLogic
{
    public class Logger : IDisposable
    {
        private static Logger _instance;
        /// <summary>
        /// The writer is shared by the whole process, so every instance writes to the same file.
        /// </summary>
        private static StreamWriter sw; 
        private static TextWriter sw_sync;
        private bool _disposed;
        private static bool disabled = false;
        /// <summary>
        /// The file name holds the time of first use, with a 24-hour hour field, so only two starts
        /// within one second give the same name, and the later run overwrites the earlier file.
        /// </summary>
        public static String logfile_path = @"C:\Windows\Temp\logs\" + String.Format("ps_log_{0:yyyy_MM_dd_HH_mm_ss}.txt", DateTime.Now);
        
        static Logger()
        {
            try
            {
                sw = new StreamWriter(logfile_path, false);
                sw_sync = TextWriter.Synchronized(sw);
            }
            catch (Exception)
            {
                // If the file cannot be opened, for example because the folder is missing, logging
                // is turned off for the whole process and Log does nothing.
                disabled = true;
            }
            
        }

        // Destructor
        ~Logger()
        {
            // Pass false so that managed objects will not be released.
            Dispose(false);
            // Dispose(false) sets _disposed only when disposing, so it is set here.
            _disposed = true;
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            // Dispose of managed resources
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Add new Log entry with timestamp
        public void Log(String msg)
        {
            if (disabled == false)
            {
                String time = DateTime.Now.ToString();
                // Each line is written through the synchronized wrapper and flushed at once, so
                // entries reach the file even if the process ends abruptly.
                sw_sync.WriteLine(time + ": " + msg);
                sw_sync.Flush();
            }
        }

        // Cleaning up
        public void Close()
        {
            // Dispose of managed resources
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Implementing singleton pattern for easy access from anywhere
        public static Logger getInstance()
        {
            if (_instance == null)
                _instance = new Logger();

            return _instance;
        }

        // Clean up depending on if we are disposing or destructing
        protected virtual void Dispose(bool disposing)
        {
            // Only the singleton closes the shared writer, since any other instance shares it.
            // Closing it ends logging for every instance, so disabled is set and a later Log call
            // does nothing.
            if (!_disposed && sw_sync != null && this == _instance)
            {
                sw_sync.Close();
                disabled = true;
                
                if (disposing)
                {
                    _disposed = true;
                }
            }
        }
    }
}
