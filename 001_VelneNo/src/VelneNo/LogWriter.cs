/*
 * Appends timestamped text lines to a file through one background thread. Add stamps a message,
 * enqueues it under a lock on the shared queue, then signals the auto-reset event. DoWork wakes,
 * drains every queued message as UTF-8 plus a newline, flushes after each one, and waits again.
 * Terminate or the finalizer sets the flag and wakes the worker, which drains once more before it
 * exits.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Threading;

namespace VelneNo
{
    public class LogWriter
    {
        private volatile Thread _WriterThread;
        private volatile bool _terminated;
        private FileStream _file_stream;
        private volatile AutoResetEvent _trigger = new AutoResetEvent(false);
        /// <summary>
        /// The 1000 is only the starting capacity; Queue grows past it.
        /// </summary>
        private volatile Queue _queue = new Queue(1000);

        public LogWriter(string file_name)
        {
            if (File.Exists(file_name))
                _file_stream = new FileStream(file_name, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            else _file_stream = new FileStream(file_name, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            // Seeking to the end makes an existing file get appended to rather than overwritten
            // from its start.
            _file_stream.Seek(0, SeekOrigin.End);
            _WriterThread = new Thread(new ThreadStart(DoWork));
            _WriterThread.Name = "_WriterThread";
            _WriterThread.IsBackground = true;
            _WriterThread.Start();
        }

        ~LogWriter()
        {
            _terminated = true;
            if (_WriterThread != null)
            {
                try
                {
                    _WriterThread.Interrupt();
                    _file_stream.Close();
                }
                catch { }
                _WriterThread = null;
            }
        }

        public void DoWork()
        {
            while (true)
            {
                lock (_queue)
                {
                    while (_queue.Count > 0)
                    {
                        string msg = (string)_queue.Dequeue() + Environment.NewLine;
                        byte[] bs = UTF8Encoding.UTF8.GetBytes(msg);
                        _file_stream.Write(bs, 0, bs.Length);
                        _file_stream.Flush();
                    }
                }
                // The flag is checked only after draining, so messages queued before Terminate are
                // still written.
                if (_terminated) break;
                // Several Set calls made before the worker waits collapse into one wake-up; the
                // inner drain loop still writes all of those messages.
                try { _trigger.WaitOne(); }
                catch { _queue.Clear(); _terminated = true; }
            }
        }

        public void Add(string msg)
        {
            // For example, "disconnected" becomes "[09:05:03:120] disconnected".
            msg = "[" + DateTime.Now.ToString("HH:mm:ss:fff") + "] " + msg;
            lock (_queue)
            {
                _queue.Enqueue(msg);
            }
            _trigger.Set();
        }

        public void Terminate()
        {
            _terminated = true; _trigger.Set();
        }
    }
}
