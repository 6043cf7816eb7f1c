/*
 * Queues deferred post-processing requests for capture items and runs them later on the thread
 * that owns SynchronizeHwnd or SynchronizeInvoke. Adding a request either posts WM_USER to
 * SynchronizeHwnd, which the owner must forward to WndProc, or calls BeginInvoke on
 * SynchronizeInvoke unless such a call is already pending. ProcessDelayedProcess takes a snapshot
 * of the queue under a lock, empties it and runs each item's delayed tasks, logging failures so
 * one item cannot stop the rest. Static helpers forward trace output to Logging and hold failure
 * reports while UI is disabled, to show them later in message boxes.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Solveto.ComponentModel;
using Solveto.Win32;

namespace Solveto.ClickRecorder
{
    public class RecorderBase : NotifyPropertyChangedObject
    {
        /// <summary>
        /// Adding, snapshotting and clearing all lock on this list.
        /// </summary>
        private readonly System.Collections.Generic.List<RequestPostProcessException> _DelayedTasks = new System.Collections.Generic.List<RequestPostProcessException>();

        #region Public Properties

        #region SynchronizeHwnd: IntPtr

        /// <summary>
        /// Gets or sets the HWND value SynchronizeHwnd.
        /// </summary>
        public IntPtr SynchronizeHwnd { get; set; }

        #endregion // SynchronizeHwnd

        #region SynchronizeInvoke: ISynchronizeInvoke

        /// <summary>
        /// Gets or sets the ISynchronizeInvoke interface SynchronizeInvoke.
        /// </summary>
        public System.ComponentModel.ISynchronizeInvoke SynchronizeInvoke { get; set; }

        #endregion // SynchronizeInvoke

        /// <summary>
        /// True while requests wait that ProcessDelayedProcess has not yet taken.
        /// </summary>
        public bool IsDelayedProcessPending
        {
            get
            {
                return _DelayedTasks.Count > 0;
            }
        }

        #endregion // Public Properties



        #region Public Methods

        /// <summary>
        /// Set only on the SynchronizeInvoke path and cleared when ProcessDelayedProcess starts;
        /// while it is set, further additions schedule no extra call.
        /// </summary>
        private bool _IsDelayedProcessMessagePosted;

        public void AddToDelayedProcess(CaptureItem item, RequestPostProcessException err)
        {
            Logging.ValidateArgumentIsNotNull(item);
            Logging.ValidateArgumentIsNotNull(err);
            // The request carries its item, so the processing thread knows which item to hand it
            // back to.
            err.CaptureItem = item;
            var rgList = _DelayedTasks;
            var wHwnd = SynchronizeHwnd;
            System.Threading.Monitor.Enter(rgList);
            try
            {
                rgList.Add(err);
            }
            finally
            {
                System.Threading.Monitor.Exit(rgList);
            }

            if (_IsDelayedProcessMessagePosted) return;
            if (wHwnd != IntPtr.Zero)
            {
                // Zero parameters; the queue runs only when the window owner passes this message
                // to WndProc.
                WinUser.PostMessage(wHwnd, WinUser.WindowMessage.WM_USER, 0, 0);
            }
            else
            {
                System.ComponentModel.ISynchronizeInvoke sync = SynchronizeInvoke;
                if (sync != null)
                {
                    _IsDelayedProcessMessagePosted = true;
                    sync.BeginInvoke(new Action(ProcessDelayedProcess), null /*parms*/);
                }
                else
                {
                    Logging.Fail("SynchronizeInvoke");
                    // With neither a window handle nor SynchronizeInvoke set, the request stays
                    // queued but no processing is scheduled, and the caller gets an exception.
                    throw new InvalidOperationException();
                }
            }
        }


        public void WndProc(ref Message m)
        {
            // Any other message is ignored.
            if (m.Msg == (int)WinUser.WindowMessage.WM_USER)
            {
                ProcessDelayedProcess();
            }
        }


        void ProcessDelayedProcess()
        {
            Logging.Verbose("ProcessDelayedProcess");
            // Cleared before the snapshot, so a request added while callbacks run schedules a new
            // call instead of waiting unnoticed.
            _IsDelayedProcessMessagePosted = false;
            var rgList = _DelayedTasks;
            RequestPostProcessException[] rg;
            System.Threading.Monitor.Enter(rgList);
            try
            {
                // The lock covers only the copy; items added while callbacks run go into the
                // emptied list for the next pass.
                rg = rgList.ToArray();
                rgList.Clear();
            }
            finally
            {
                System.Threading.Monitor.Exit(rgList);
            }

            for (int i = 0; i < rg.Length; i++)
            {
                Logging.Verbose("ProcessDelayedProcess: {0}/{1}", i, rg.Length);
                RequestPostProcessException err = rg[i];
                CaptureItem item = err.CaptureItem;
                try
                {
                    item.ProcessDelayedTasks(err);
                }
                catch (Exception filtered)
                {
                    // A failing item is logged as a warning, and the loop moves on to the next
                    // request.
                    Logging.Warning(filtered, "{0}", item);
                }
            }
        }


        public void ClearDelayedProcess()
        {
            var rgList = _DelayedTasks;
            lock (rgList)
            {
                // Drops queued requests without running them; a wake-up already scheduled still
                // runs and finds the list empty.
                rgList.Clear();
            }
        }


        /// <summary>
        /// Writes a trace message, if it is enabled.
        /// </summary>
        public static void TraceVerbose(string format, params object[] args)
        {
            Logging.Verbose(format, args);
        }


        /// <summary>
        /// Writes a trace message, if it is enabled.
        /// </summary>
        public static void TraceInformation(string format, params object[] args)
        {
            Logging.Information(format, args);
        }


        /// <summary>
        /// Writes a trace message, if it is enabled.
        /// </summary>
        public static void TraceWarning(string format, params object[] args)
        {
            Logging.Warning(format, args);
        }


        /// <summary>
        /// Static and shared by all recorders; TraceFailCore fills it and ShowQueuedErrors empties
        /// it.
        /// </summary>
        static System.Collections.Generic.List<FailData> _FailQueue = new System.Collections.Generic.List<FailData>();

        struct FailData
        {
            public Exception Exception;
            public string Format;
            public object[] Arguments;

            public FailData(Exception err, string format, object[] args)
            {
                Exception = err;
                // With no exception to show where the failure came from, a stack trace that skips
                // the innermost three frames, with file information, is appended to the format
                // text.
                if (err == null)
                {
                    var trace = new System.Diagnostics.StackTrace(3, true);
                    format += Environment.NewLine + trace;
                }
                Format = format;
                Arguments = args;
            }

            /// <summary>
            /// Formatted on each read from the stored exception, format and arguments.
            /// </summary>
            public string Text
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    Logging.Format(sb, Exception, Format, Arguments);
                    return sb.ToString();
                }
            }
        }


        /// <summary>
        /// Shows an error message box.
        /// </summary>
        public static void TraceFailCore(bool disableUI, Exception err, string format, params object[] args)
        {
            // While UI is disabled, the failure is queued for ShowQueuedErrors and logged as a
            // warning only; otherwise Logging.Fail reports it at once.
            if (disableUI)
            {
                _FailQueue.Add(new FailData(err, format, args));
                Logging.Warning(err, format, args);
            }
            else
            {
                Logging.Fail(err, format, args);
            }
        }


        public static void ShowQueuedErrors()
        {
            var rgerr = _FailQueue;
            foreach (FailData err in rgerr)
            {
                MessageBox.Show(err.Text, "Assertion Failed (delayed)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Holding the debug key stops after the current box, and the Clear below then
                // discards the remaining errors unseen.
                if (Logging.IsDebugKeyPressed)
                {
                    break;
                }
            }
            rgerr.Clear();
        }

        #endregion
    }
}
