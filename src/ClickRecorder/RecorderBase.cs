/*
 * Sends tracing to the shared Logging facility and lets assertion failures be put off for later.
 * When the UI is disabled, a failure is logged as an error and added to a static queue.
 * ShowQueuedErrors later shows each queued failure in its own message box and then empties the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Solveto;

namespace ClickRecorder
{
    public class RecorderBase : DisposableObject
    {
        #region TraceSource

        public static TraceSource TraceSource
        {
            get { return Logging.DefaultTraceSource!; }
            set { Logging.DefaultTraceSource = value; }
        }

        #endregion

        public static void TraceVerbose(string format, params object?[]? args)
        {
            Logging.Verbose(format, args);
        }

        #region FailQueue

        /// <summary>
        /// Static, so failures queued from any recorder collect here until ShowQueuedErrors clears
        /// them.
        /// </summary>
        private static readonly List<FailData> _FailQueue = new List<FailData>();

        private struct FailData
        {
            public Exception? Exception;
            public string Format;
            public object?[]? Arguments;

            public FailData(Exception? err, string? format, object?[]? args)
            {
                this.Exception = err;
                // With no exception there is no stack trace to report, so one is captured here,
                // skipping three frames, and appended to the format text before it is stored.
                if (err == null)
                    format += Environment.NewLine + new StackTrace(3, true);
                this.Format = format!;
                this.Arguments = args;
            }

            public string Text
            {
                get
                {
                    // Built only when shown, so the arguments are formatted with their state at
                    // display time.
                    return Logging.Format(Exception, Format!, Arguments);
                }
            }
        }

        public static void TraceFail(bool disableUI, Exception? err, string? format, params object?[]? args)
        {
            if (disableUI)
            {
				_FailQueue.Add(new FailData(err, format, args));
                Logging.Error(err, format, args);
            }
            else
            {
                Logging.Fail(err, format, args);
            }
        }

        public static void ShowQueuedErrors()
        {
            List<FailData> queue = _FailQueue;
            foreach (FailData data in queue)
            {
                MessageBox.Show(data.Text, "Assertion Failed (delayed)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs after the loop, so each message box has been shown and closed before the queue
            // is emptied.
            queue.Clear();
        }

        #endregion
    }
}
