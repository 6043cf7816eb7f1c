/*
 * Starts a Windows Forms application from a type and routes failures to dialogs. The static
 * constructor hooks the thread and domain exception events the first time any member is used.
 * Run(Type) then creates the main ApplicationContext or Form, sets up the UI thread's
 * SynchronizationContext and runs the message loop. Exceptions caught along the way go to
 * ErrorDialog through ShowUnexpectedError. ShowMessage and ShowError build message boxes from text
 * and exception details.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.Security.Permissions;

using Solveto.Diagnostics;
using Solveto.Threading;

namespace Solveto.Windows.Forms
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// Set by InitializeUIThread just before the message loop starts, and null until then.
        /// </summary>
        static SynchronizationContext _SynchronizationContext;

        static ApplicationHelper()
        {
            InitializeErrorHandlersCore();
        }

        #region Run
        
        private static void Run(ApplicationContext context)
        {
            try
            {
                InitializeUIThread();
                Application.Run(context);
            }
            catch (Exception err)
            {
                ShowUnexpectedError(err);
            }
        }

        private static void Run(Form mainForm)
        {
            try
            {
                Run(new ApplicationContext(mainForm));
            }
            catch (Exception err)
            {
                ShowUnexpectedError(err);
            }
        }

        /// <summary>
        /// The instance is created before InitializeUIThread runs, so its constructor cannot yet
        /// read SynchronizationContext. A type that is neither an ApplicationContext nor a Form
        /// reaches the ArgumentException. That exception is thrown outside the try, so it goes to
        /// the caller rather than to a dialog.
        /// </summary>
        public static void Run(Type type)
        {
            try
            {
                // The call has an empty body, but it triggers the static constructor, so the
                // exception handlers are in place before EnableVisualStyles runs and before any
                // form exists.
                InitializeErrorHandlers();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var instance = Activator.CreateInstance(type);
                var context = instance as ApplicationContext;
                if (context != null)
                {
                    Run(context);
                    return;
                }
                var form = instance as Form;
                if (form != null)
                {
                    Run(form);
                    return;
                }
            }
            catch (Exception err)
            {
                ShowUnexpectedError(err);
                return;
            }
            throw new ArgumentException();
        }
        #endregion

        public static void AddHelpMenu(ToolStrip item)
        {
            Properties.ProductAssembly.Default.AddHelpMenu(item);
        }

        #region SynchronizationContext
        public static SynchronizationContext SynchronizationContext
        {
            get
            {
                Logging.Assert(_SynchronizationContext != null, "SynchronizationContext");
                return _SynchronizationContext;
            }
        }

        public static void Post<T>(Action<T> action, T arg)
        {
            AsyncAction<T>.FireAsync(SynchronizationContext, action, arg);
        }
        #endregion

        #region InitializeUIThread

        private static void InitializeUIThread()
        {
            Thread.CurrentThread.Name = "UI";
            // Created on the thread that will run the message loop, which is the thread this
            // context posts back to.
            _SynchronizationContext = new WindowsFormsSynchronizationContext();
        }
        #endregion

        #region ErrorHandler

        public static bool IsSecretKeyPressed
        {
            // True while both Shift and Ctrl are held, whatever other modifiers are also down.
            get { return (Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control); }
        }

        public static void ShowError(IWin32Window owner, Exception err)
        {
            ShowError(owner, err, null);
        }

        public static void ShowError(IWin32Window owner, Exception err, String message)
        {
            Logging.Assert(err != null, "err");
            ShowMessage(owner, MessageBoxButtons.OK, MessageBoxIcon.Error, err, message);
        }

        public static DialogResult ShowMessage(IWin32Window owner, MessageBoxButtons buttons, MessageBoxIcon icon, String message)
        {
            return ShowMessage(owner, buttons, icon, null, message);
        }

        public static DialogResult ShowMessage(IWin32Window owner, MessageBoxButtons buttons, MessageBoxIcon icon, Exception err, String message)
        {
            StringBuilder builder = new StringBuilder(512);

            // Either message or err must be given. Traced: the message "Save failed" plus an
            // exception gives "Save failed", a line break, an empty line, then the error text.
            // With no message only the error text remains, since the empty builder gets neither
            // break.
            if (String.IsNullOrEmpty(message))
            {
                Logging.ValidateArgumentIsNotNull(err, "err");
            }
            else
            {
                builder.Append(message);
            }
            if (err != null)
            {
                StringHelper.AppendNewLineIfNot(builder);
                if (builder.Length > 0)
                    builder.Append(Environment.NewLine);

                ErrorInfo.AppendErrorMessageTo(builder, err);
            }
            var pa = Properties.ProductAssembly.Default;
            var result = MessageBox.Show(owner, builder.ToString(), pa != null ? pa.Title : "Error", buttons, icon);
            // Checked after the box is dismissed, so holding Ctrl+Shift at that moment also opens
            // the detailed error dialog.
            if (IsSecretKeyPressed)
            {
                ShowUnexpectedError(owner, err);
            }
            return result;
        }

        public static void ShowUnexpectedError(IWin32Window owner, Exception err)
        {
            ErrorDialog.ShowAndSend(owner, err);
        }

        public static void ShowUnexpectedError(Exception err)
        {
            ShowUnexpectedError(null, err);
        }

        public static void InitializeErrorHandlers()
        {
        }

        private static void InitializeErrorHandlersCore()
        {
            // Everything is caught here, because an exception leaving a static constructor would
            // surface as TypeInitializationException and leave the whole class unusable.
            try
            {
                Application.ThreadException += OnThreadException;

                var domain = AppDomain.CurrentDomain;

                if (domain == null)
                {
                    Logging.Fail("AppDomain.CurrentDomain");
                }
                else
                {
                    // SetUnhandledExceptionMode only works before the first window is created,
                    // which holds when Run(Type) is the first use of this class. CatchException
                    // sends UI thread exceptions to ThreadException rather than to the domain
                    // handler.
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                    domain.UnhandledException += OnUnhandledException;
                }
            }
            catch (Exception err)
            {
                Logging.Fail(err, "InitializeDomainErrorHandlers");
            }
        }

        private static void OnThreadException(Object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Exception err = e.Exception;
            if (err != null)
            {
                ShowUnexpectedError(err);
            }
            else
            {
                Logging.Fail("OnThreadException: no error");
            }
        }

        private static void OnUnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; any other thrown object is only logged.
            Exception err = e.ExceptionObject as Exception;
            if (err != null)
            {
                ShowUnexpectedError(err);
            }
            else
            {
                Logging.Fail("OnThreadException: IsTerminating={1}, ExceptionObject={0}", e.ExceptionObject, e.IsTerminating);
            }
        }
        #endregion
    }
}
