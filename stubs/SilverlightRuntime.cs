// Stand-in for the Silverlight plug-in runtime, a host that does not run on this machine: only what the
// built code calls. One UI thread runs the queued actions in order; a message box prints its text, keeps it
// in MessageBox.Shown and answers OK.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment _current = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return _current; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }

    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK }

    public enum MessageBoxResult { OK }

    public static class MessageBox
    {
        private static readonly List<string> _shown = new List<string>();

        /// <summary>Every text shown so far, for the host's part (the example and the tests) to read.</summary>
        public static List<string> Shown
        {
            get { return _shown; }
        }

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            lock (_shown)
            {
                _shown.Add(messageBoxText);
            }
            Console.WriteLine("[MessageBox] " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private int _pending;

        internal Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public DispatcherOperation BeginInvoke(Action action)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(action);
            return new DispatcherOperation();
        }

        /// <summary>Runs work off the UI thread, as the plug-in's network calls do; WaitIdle waits for it too.</summary>
        internal void RunInBackground(Action work)
        {
            Interlocked.Increment(ref _pending);
            ThreadPool.QueueUserWorkItem(delegate
            {
                try { work(); }
                finally { Interlocked.Decrement(ref _pending); }
            });
        }

        /// <summary>
        /// For the host's part: waits until no action is queued or running and no background work is left.
        /// False when the timeout passes first.
        /// </summary>
        public bool WaitIdle(int millisecondsTimeout = 60000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(millisecondsTimeout);
            while (Volatile.Read(ref _pending) > 0)
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(5);
            }
            return true;
        }

        private void Run()
        {
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine("Unhandled exception on the UI thread: " + ex); }
                finally { Interlocked.Decrement(ref _pending); }
            }
        }
    }

    public class DispatcherOperation
    {
    }
}
