/*
 * Routes severity-named logging calls (Verbose, Information, Warning, Error, Start, Stop, Fail) to
 * one TraceSource named after the entry assembly. If no source is held, they go to Trace.WriteLine
 * instead; the file also offers assertion and argument checks that log before throwing. Setup is
 * lazy: the first read of Enabled, DefaultName or DefaultTraceSource resolves the name, builds the
 * source and, on Windows NT, attaches an event-log listener and tries to register an event source.
 * The shared state is the name/source pair; each TraceEvent overload and TraceElapsed checks
 * Enabled first and swallows its own exceptions. Defining TRACE keeps the conditional
 * Trace.WriteLine calls compiled in.
 */
#define TRACE

namespace System
{
     
        /// <summary>
        /// All members are static, so the name, the source and the listeners they hold are shared
        /// process-wide by every caller.
        /// </summary>
        internal class Logging
        {
                #region Enabled

                /// <summary>
                /// Every event sent to the TraceSource uses this id, so entries differ only by type
                /// and text.
                /// </summary>
                private const int DefaultEventId = 0;
                /// <summary>
                /// Log that new event sources are registered under, and the fallback when a
                /// listener's EventLog has no log name.
                /// </summary>
                private const string DefaultLogName = "Application";
                /// <summary>
                /// Three states: null means initialization has not run, empty means logging is off,
                /// and any other value is the active source name.
                /// </summary>
                private static string _DefaultName;
                /// <summary>
                /// Built with SourceLevels.All so the source lets every event type through; any
                /// narrowing is left to each listener's own filter.
                /// </summary>
                private static System.Diagnostics.TraceSource _DefaultTraceSource;

                /// <summary>
                /// Win32 key-state query; a negative result means the key is down, because the
                /// high-order bit of the short marks the pressed state.
                /// </summary>
                [System.Runtime.InteropServices.DllImport( "user32", EntryPoint = "GetKeyState" )]
                private static extern short GetKeyState( int vkey );

                /// <summary>
                /// Forces initialization on first read, then reports whether a non-empty source
                /// name was resolved.
                /// </summary>
                public static bool Enabled
                {
                        get
                        {
                                EnsureInitialized();
                                return ! string.IsNullOrEmpty( _DefaultName );
                        }
                }

                /// <summary>
                /// Runs initialization only while the field is still null; after that, an empty
                /// name is returned as is, without a retry.
                /// </summary>
                private static string DefaultName
                {
                        get
                        {
                                if ( _DefaultName == null )
                                {
                                        EnsureInitialized();
                                }
                                return _DefaultName;
                        }
                        // The field is assigned before EnsureDefaultTraceListeners runs. Logging
                        // calls made during that setup then see a non-null name, and
                        // EnsureInitialized returns at once instead of recursing.
                        set
                        {
                                _DefaultName = value;
                                if ( ! string.IsNullOrEmpty( value ) )
                                {
                                        _DefaultTraceSource = new System.Diagnostics.TraceSource( value, System.Diagnostics.SourceLevels.All );
                                }
                                else
                                {
                                        _DefaultTraceSource = null;
                                }
                                EnsureDefaultTraceListeners();
                        }
                }

                /// <summary>
                /// Resolves the name once: entry assembly first, then executing assembly, else
                /// empty. An empty name disables logging for the rest of the process rather than
                /// failing.
                /// </summary>
                private static void EnsureInitialized()
                {
                        if ( _DefaultName != null )
                        {
                                return;
                        }

                        // Fail without entry assembly but not without either - e.g. worker threads:
                        // windows services and IIS worker threads to serve web requests.

                        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
                        // Host processes such as services or IIS workers can have no entry
                        // assembly.
                        if ( assembly == null )
                        {
                                // Marks the state as settled before calling Fail. Fail reaches
                                // Enabled and then EnsureInitialized again; without this line that
                                // call would recurse instead of returning with logging disabled.
                                _DefaultName = string.Empty;

                                Fail("GetEntryAssembly");

                                // Falls back to the assembly holding this code so a name can still
                                // be found.
                                assembly = System.Reflection.Assembly.GetExecutingAssembly();

                                Assert( assembly != null, "GetExecutingAssembly" );
                        }
                        if ( assembly != null )
                        {
                                System.Reflection.AssemblyName name = assembly.GetName();
                                // The setter stores the name, builds the TraceSource and hooks up
                                // the event-log listener in one step.
                                if ( name != null )
                                {
                                        // intialize default Trace Source and Listeners
                                        DefaultName = name.Name;
                                        return;
                                }
                        }

                        // Never fail, always assume not enabled.

                        DefaultName = string.Empty;
                }

                #endregion

                #region DefaultTraceSource

                /// <summary>Gets or sets the default source name used by TraceEvent and the derived logging methods</summary>
                /// <remarks>This can be fully configured with an app.config</remarks>
                /// <example>Default Log = Console - and will send output to the Visual Studio: Debug/Output console window.</example>

                public static System.Diagnostics.TraceSource DefaultTraceSource
                {
                        get
                        {
                                // The getter may trigger full initialization, including event-log
                                // setup, on first use.
                                EnsureInitialized();
                                return _DefaultTraceSource;
                        }
                        set
                        {
                                // Assigning a source before the first logging call leaves a
                                // non-null name, so EnsureInitialized then skips the assembly
                                // lookup. Unlike the DefaultName setter, no event-log listener is
                                // attached here. Assigning null makes Enabled false and silences
                                // every TraceEvent path.
                                _DefaultTraceSource = value;
                                if ( value != null )
                                {
                                        _DefaultName = value.Name;
                                }
                                else
                                {
                                        _DefaultName = string.Empty;
                                }
                        }
                }

                #endregion

                #region TraceEvent

                /// <summary>
                /// Writes an already-formatted message; used by the exception and timer paths so
                /// their text is not parsed as a format string again.
                /// </summary>
                protected static void TraceEvent( System.Diagnostics.TraceEventType eventType, string message )
                {
                        try
                        {
                                if ( ! Enabled )
                                {
                                        return;
                                }
                                // Read once into a local so the null check and the call use the
                                // same reference even if the property is reassigned in between.
                                System.Diagnostics.TraceSource traceSource = _DefaultTraceSource;
                                if ( traceSource != null )
                                {
                                        // forward to trace source
                                        traceSource.TraceEvent( eventType, DefaultEventId, message );
                                }
                                else
                                {
                                        // Trace.WriteLine with a category prints it ahead of the
                                        // message, e.g. "Warning: disk low".
                                        System.Diagnostics.Trace.WriteLine( message, eventType.ToString() );
                                }

                        }
                        catch ( Exception )
                        {
                        }
                }

                #endregion

                #region Event Log

                /// <summary>
                /// An iterator, so nothing runs until enumeration; reading DefaultName on the first
                /// MoveNext may itself trigger initialization.
                /// </summary>
                public static System.Collections.Generic.IEnumerable<System.Diagnostics.EventLogEntry> EventLogEntries
                {
                        get
                        {
                                string sourceName = DefaultName;
                                if ( ! string.IsNullOrEmpty( sourceName ) )
                                {

                                        // Each distinct event-log listener is visited once, even
                                        // if it sits in more than one listener collection.
                                        foreach ( System.Diagnostics.EventLogTraceListener log in GetTraceListeners<System.Diagnostics.EventLogTraceListener>() )
                                        {

                                                System.Diagnostics.EventLog eventLog = log.EventLog;
                                                if ( eventLog == null )
                                                {
                                                        Fail( "EventLog" );
                                                        continue;
                                                }
                                                foreach ( System.Diagnostics.EventLogEntry entry in eventLog.Entries )
                                                {
                                                        // Errors, warnings and failure audits are returned
                                                        // from every source in the log; other entry types
                                                        // only when they came from this application's
                                                        // source.
                                                        switch ( entry.EntryType )
                                                        {
                                                                case System.Diagnostics.EventLogEntryType.Error:
                                                                case System.Diagnostics.EventLogEntryType.Warning:
                                                                case System.Diagnostics.EventLogEntryType.FailureAudit:
                                                                        yield return entry;
                                                                        break;
                                                                default:
                                                                        // Source names are matched ignoring case, e.g.
                                                                        // "MyApp" matches "myapp".
                                                                        if ( string.Equals( sourceName, entry.Source, StringComparison.OrdinalIgnoreCase ) )
                                                                        {
                                                                                yield return entry;
                                                                        }
                                                                        break;
                                                        }
                                                }
                                        }
                                }
                        }
                }

                #region Ensure

                /// <summary>
                /// Reuses or creates an event-log listener named after the source, registers the
                /// source if needed, and adds the listener to the default TraceSource. It may run
                /// more than once, so each step first checks what already exists.
                /// </summary>
                private static void EnsureEventLog( string sourceName )
                {
                        // An empty name logs through Fail and then throws ArgumentNullException.
                        ValidateArgumentIsNotNullNorEmpty( sourceName, "sourceName" );

                        // EventLog is only supported on Windows and Windows Mobile - not Unix (and Windows 98?)

                        OperatingSystem os = Environment.OSVersion;

                        // On other platforms no listener is added and output goes only to the
                        // listeners already present.
                        if ( os == null || os.Platform != PlatformID.Win32NT )
                        {
                                // Unable to create required event log source: use "Debug/Output" window
                                return;
                        }

                        // add custom event log listener to TraceSource

                        System.Diagnostics.EventLogTraceListener eventLogTraceListener = null;

                        // Reusing a listener with the same name avoids a second listener writing
                        // each event twice to the same log.
                        foreach ( System.Diagnostics.EventLogTraceListener listener in GetTraceListeners<System.Diagnostics.EventLogTraceListener>() )
                        {
                                if ( string.Equals( listener.Name, sourceName, StringComparison.OrdinalIgnoreCase ) )
                                {
                                        eventLogTraceListener = listener;
                                        break;
                                }
                        }

                        if ( eventLogTraceListener == null )
                        {
                                // This Verbose call goes out before the new listener exists, and
                                // the listener's filter would drop Verbose anyway.
                                Verbose( "Creating EventLogTraceListener({0})", sourceName );

                                eventLogTraceListener = new System.Diagnostics.EventLogTraceListener( sourceName );

                                // Each event written by this listener carries the call stack.
                                eventLogTraceListener.TraceOutputOptions |= System.Diagnostics.TraceOptions.Callstack;

                                // The filter passes Critical, Error, Warning and Information plus
                                // activity events such as Start and Stop; Verbose events never
                                // reach the event log.
                                eventLogTraceListener.Filter = new System.Diagnostics.EventTypeFilter( System.Diagnostics.SourceLevels.Information | System.Diagnostics.SourceLevels.ActivityTracing );
                        }

                        // Create event source on demand:

                        try
                        {
                                // Checking and creating sources usually needs administrator
                                // rights. A failure is logged and setup goes on, so the listener
                                // is still attached.
                                if ( ! System.Diagnostics.EventLog.SourceExists( sourceName ) )
                                {
                                        Verbose( "Creating EventLogSource {0} in {1}", sourceName, DefaultLogName );
                                        System.Diagnostics.EventLog.CreateEventSource( sourceName, DefaultLogName );
                                }
                        }
                        catch ( Exception err )
                        {
                                // admin privileges required!!
                                Fail( err, "Cannot create EventSource {0}", sourceName );
                        }

                        {
                                // The listener's EventLog decides where entries are written; an
                                // empty Log name is replaced below.
                                System.Diagnostics.EventLog eventLog = eventLogTraceListener.EventLog;
                                {
                                        if ( eventLog == null )
                                        {
                                                Fail( "Listener.EventLog" );
                                        }
                                        else
                                        {
                                                string log = eventLog.Log;
                                                if ( string.IsNullOrEmpty( log ) )
                                                {
                                                        // result goes to EventLog.UserLogName, unless it's a sub-log
                                                        // e.g. permissions are based on "Application" for sub logs.

                                                        Warning( "No logs are associated for Source {0}, use {1}", sourceName, DefaultLogName );

                                                        // Without an explicit log name, writes would not
                                                        // land in Application; setting it keeps entries
                                                        // there.
                                                        eventLog.Log = DefaultLogName;
                                                }
                                        }

                                        // debug/trace - listeners are process wide
                                        {
                                                // The getter returns at once here, because the name
                                                // field was set before this method ran.
                                                System.Diagnostics.TraceSource ts = DefaultTraceSource;
                                                // The Contains check stops a repeat call from adding
                                                // the same listener to the source twice.
                                                if ( ts != null && ! ts.Listeners.Contains( eventLogTraceListener ) )
                                                {
                                                        ts.Listeners.Add( eventLogTraceListener );
                                                }
                                        }
                                }
                        }

                }

                /// <summary>
                /// Skips event-log setup entirely while logging is disabled.
                /// </summary>
                private static void EnsureDefaultTraceListeners()
                {
                        string sourceName = DefaultName;
                        if ( string.IsNullOrEmpty( sourceName ) )
                        {
                                return;
                        }
                        EnsureEventLog( sourceName );
                }

                #endregion

                #region Listener Factory Methods

                /// <summary>Add listener to shared collection "Trace.Listeners", "Debug.Listeners" and "DefaultTraceSource.Listeners" if specified</summary>
                /// <remarks>Note: if "Listeners.Clear()" is called these are lost - e.g. if config file loaded.</remarks>
                public static void AddTraceListener( System.Diagnostics.TraceListener listener )
                {
                        // If two yielded collections are the same object, the Contains check stops
                        // a second add.
                        foreach ( System.Diagnostics.TraceListenerCollection collection in GetTraceListenerCollections() )
                        {
                                if ( ! collection.Contains( listener ) )
                                {
                                        collection.Add( listener );
                                }
                        }
                }

                public static void RemoveTraceListener( System.Diagnostics.TraceListener listener )
                {
                        foreach ( System.Diagnostics.TraceListenerCollection collection in GetTraceListenerCollections() )
                        {
                                collection.Remove( listener );
                        }
                }

                /// <summary>Get TraceListeners - Debug, Trace and DefaultTraceSource, filter by type</summary>
                private static System.Collections.Generic.IEnumerable<T> GetTraceListeners<T>() where T : System.Diagnostics.TraceListener
                {
                        // identify active trace listeners from surrounding environment: Debug, Trace and TraceSource
                        System.Collections.Generic.Dictionary<T, T> activeTraceListeners
                                = new System.Collections.Generic.Dictionary<T, T>();

                        // A dictionary keyed by the listener itself drops repeats, so a listener
                        // held by several collections is yielded only once.
                        foreach ( System.Diagnostics.TraceListenerCollection traceListeners in GetTraceListenerCollections() )
                        {
                                // The iteration is lazy: listeners added to a collection before it
                                // is reached are still seen.
                                foreach ( System.Diagnostics.TraceListener traceListener in traceListeners )
                                {
                                        // filter by type
                                        T typedListener = traceListener as T;

                                        // accept unique instances only - null T filtered
                                        if ( typedListener != null && ! activeTraceListeners.ContainsKey( typedListener ) )
                                        {
                                                activeTraceListeners.Add( typedListener, typedListener );

                                                yield return typedListener;
                                        }
                                }
                        }
                }

                /// <summary>
                /// Order is default source first, then Trace, then Debug; the source is left out
                /// while none is held. Reading DefaultTraceSource here can start initialization.
                /// </summary>
                private static System.Collections.Generic.IEnumerable<System.Diagnostics.TraceListenerCollection> GetTraceListenerCollections()
                {
                        System.Diagnostics.TraceSource traceSource = DefaultTraceSource;
                        if ( traceSource != null )
                        {
                                yield return traceSource.Listeners;
                        }
                        yield return System.Diagnostics.Trace.Listeners;
                        yield return System.Diagnostics.Debug.Listeners;
                }

                /// <summary>Create a new FileTraceListener instance.</summary>
                /// <seealso cref="AddTraceListener">
                /// Add this to the DefaultTraceSource, Trace and Debug listeners collection for common logging sink.
                /// </seealso>
                public static System.Diagnostics.TraceListener CreateFileTraceListener( string fileName )
                {
                        // The match is case-sensitive and GetExtension keeps the dot. For example
                        // "run.csv" gives a comma-delimited listener, while "run.CSV" falls
                        // through to XML.
                        switch ( System.IO.Path.GetExtension( fileName ) )
                        {
                                // The file name is also used as the listener's name, so the same
                                // name can later find the listener in a collection.
                                case ".log":
                                case ".txt":
                                        // .log - generic text log
                                        // .txt - generic text file
                                        return new System.Diagnostics.DelimitedListTraceListener( fileName, fileName );
                                case ".csv":
                                        return new System.Diagnostics.DelimitedListTraceListener( fileName, fileName ) { Delimiter = "," };
                                case ".tsv":
                                        return new System.Diagnostics.DelimitedListTraceListener( fileName, fileName ) { Delimiter = "\t" };
                                case ".logx":
                                case ".xml":
                                // Every unlisted extension, including none, produces an XML
                                // listener.
                                default:
                                        // any other file type - choose XML
                                        return new System.Diagnostics.XmlWriterTraceListener( fileName, fileName );
                        }
                }

                #endregion

                #endregion

                #region TraceEvent Methods

                #region format/buffer

                /// <summary>
                /// Builds "formatted text", a line break, then the exception text. For example,
                /// "Open {0}" with "a.txt" and an IOException gives "Open
                /// a.txt\r\nSystem.IO.IOException: ...".
                /// </summary>
                public static string Format( Exception err, string format, params object[] args )
                {
                        // Reserves room for the format plus 256 characters to limit regrowth when
                        // arguments and exception text are appended.
                        System.Text.StringBuilder buffer = new System.Text.StringBuilder( format != null ? format.Length + 256 : 256 );
                        Format( buffer, format, args );
                        Format( buffer, err );
                        return buffer.ToString();
                }

                /// <summary>
                /// The elapsed-time prefix goes before the message text.
                /// </summary>
                private static string FormatElapsed( System.Diagnostics.Stopwatch timer, string format, params object[] args )
                {
                        System.Text.StringBuilder buffer = new System.Text.StringBuilder( format != null ? format.Length + 256 : 256 );
                        FormatElapsed( buffer, timer );
                        Format( buffer, format, args );
                        return buffer.ToString();
                }

                private static void FormatElapsed( System.Text.StringBuilder buffer, System.Diagnostics.Stopwatch timer )
                {
                        if ( timer != null )
                        {
                                // TimeSpan's default format is used, e.g. 1.5 seconds prints
                                // "Elapsed 00:00:01.5000000: " ahead of the message.
                                buffer.AppendFormat( "Elapsed {0}: ", timer.Elapsed );
                        }
                }

                /// <summary>
                /// A null or empty format appends nothing. With no arguments the text is appended
                /// verbatim, so a brace such as "{x}" is kept rather than raising FormatException.
                /// </summary>
                private static void Format( System.Text.StringBuilder buffer, string format, params object[] args )
                {
                        if ( ! string.IsNullOrEmpty( format ) )
                        {
                                if ( args != null && args.Length > 0 )
                                {
                                        // A null provider means the current culture formats
                                        // numbers and dates.
                                        buffer.AppendFormat( null, format, args );
                                }
                                else
                                {
                                        buffer.Append( format );
                                }
                        }
                }

                /// <summary>
                /// Appends to the caller's buffer without clearing it, so several messages can be
                /// built up in one StringBuilder.
                /// </summary>
                public static void Format( System.Text.StringBuilder buffer, Exception err, string format, object[] args )
                {
                        Format( buffer, format, args );
                        Format( buffer, err );
                }

                private static void Format( System.Text.StringBuilder buffer, Exception err )
                {
                        if ( err != null )
                        {
                                // The line break only separates the exception from text already
                                // present; an exception alone starts at the beginning.
                                if ( buffer.Length > 0 )
                                {
                                        buffer.Append( "\r\n" );
                                }
                                buffer.Append( err.ToString() );
                        }
                }

                #endregion

                #region events

                /// <summary>
                /// Without an exception, the call is passed on with its arguments so the
                /// TraceSource does the formatting. With one, the text and exception are merged
                /// first into a single message.
                /// </summary>
                protected static void TraceEvent( System.Diagnostics.TraceEventType eventType, Exception err, string format, params object[] args )
                {
                        try
                        {
                                if ( ! Enabled )
                                {
                                        return;
                                }
                                if ( err == null )
                                {
                                        TraceEvent( eventType, format, args );
                                        return;
                                }

                                // inline format to output.
                                // format and append err
                                string message = Format( err, format, args );

                                // log formatted message event
                                TraceEvent( eventType, message );

                        }
                        catch ( Exception )
                        {
                        }
                }

                /// <summary>
                /// Without a timer this is an ordinary event with no prefix. The timer is only
                /// read, not stopped, so a running Stopwatch reports the time so far.
                /// </summary>
                protected static void TraceElapsed( System.Diagnostics.TraceEventType eventType, System.Diagnostics.Stopwatch timer, string format, params object[] args )
                {
                        try
                        {
                                if ( ! Enabled )
                                {
                                        return;
                                }
                                if ( timer == null )
                                {
                                        TraceEvent( eventType, format, args );
                                        return;
                                }

                                // inline format to output.
                                string message = FormatElapsed( timer, format, args );

                                // log formatted message event
                                TraceEvent( eventType, message );

                        }
                        catch ( Exception )
                        {
                        }
                }

                /// <summary>
                /// The public entry for format-plus-arguments events; the exception and timer
                /// overloads end here or in the two-argument overload.
                /// </summary>
                public static void TraceEvent( System.Diagnostics.TraceEventType eventType, string format, params object[] args )
                {
                        try
                        {
                                if ( ! Enabled )
                                {
                                        return;
                                }
                                System.Diagnostics.TraceSource traceSource = _DefaultTraceSource;
                                if ( traceSource != null )
                                {
                                        // Arguments are handed on only when present; otherwise the
                                        // format is sent as a plain message, so literal braces
                                        // survive.
                                        if ( args != null && args.Length > 0 )
                                        {
                                                traceSource.TraceEvent( eventType, DefaultEventId, format, args );
                                        }
                                        else
                                        {
                                                traceSource.TraceEvent( eventType, DefaultEventId, format );
                                        }

                                }
                                else
                                {
                                        // need to format to preserve output
                                        System.Text.StringBuilder buffer = new System.Text.StringBuilder();

                                        // Without a source, formatting is done here because
                                        // Trace.WriteLine takes only finished text.
                                        Format( buffer, format, args );

                                        System.Diagnostics.Trace.WriteLine( buffer.ToString(), eventType.ToString() );

                                }
                        }
                        catch ( FormatException )
                        {
                        }
                        catch ( Exception )
                        {
                        }
                }

                #endregion

                #region Verbose

                /// <summary>
                /// The null is typed as Exception, which selects the overload taking an error, and
                /// that overload then passes the arguments on unchanged.
                /// </summary>
                public static void Verbose( string format, params object[] args )
                {
                        TraceEvent( System.Diagnostics.TraceEventType.Verbose, null, format, args );
                }

                public static void Verbose( System.Diagnostics.Stopwatch timer, string format, params object[] args )
                {
                        TraceElapsed( System.Diagnostics.TraceEventType.Verbose, timer, format, args );
                }

                #endregion

                #region Information

                /// <summary>
                /// Information events pass the event-log filter, unlike Verbose ones.
                /// </summary>
                public static void Information( string format, params object[] args )
                {
                        TraceEvent( System.Diagnostics.TraceEventType.Information, null, format, args );
                }

                public static void Information( System.Diagnostics.Stopwatch timer, string format, params object[] args )
                {
                        TraceElapsed( System.Diagnostics.TraceEventType.Information, timer, format, args );
                }

                public static void Warning( string format, params object[] args )
                {
                        TraceEvent( System.Diagnostics.TraceEventType.Warning, null, format, args );
                }

                /// <summary>
                /// The exception text follows the formatted message after a line break.
                /// </summary>
                public static void Warning( Exception err, string format, params object[] args )
                {
                        TraceEvent( System.Diagnostics.TraceEventType.Warning, err, format, args );
                }

                #endregion

                #region Error

                // also enabled: Fail(...)

                public static void Error( Exception err )
                {
                        // With no format, the message is only the exception's own text.
                        TraceEvent( System.Diagnostics.TraceEventType.Error, err, null );
                }

                public static void Error( Exception err, string format, params object[] args )
                {
                        TraceEvent( System.Diagnostics.TraceEventType.Error, err, format, args );
                }

                #endregion

                #region Start/Stop

                /// <summary>
                /// Start and Stop are activity events and so pass the event-log listener's filter.
                /// </summary>
                public static void Start( string format, params object[] args )
                {
                        TraceEvent( System.Diagnostics.TraceEventType.Start, null, format, args );
                }

                public static void Stop( string format, params object[] args )
                {
                        TraceEvent( System.Diagnostics.TraceEventType.Stop, null, format, args );
                }

                #endregion

                #endregion

                #region Assert

                /// <summary>
                /// Show assert UI
                /// </summary>
                /// <remarks>
                /// Noop in stdlib
                /// </remarks>
                public static bool IsAssertUIEnabled
                {
                        get
                        {
                                // The getter always reports false.
                                return false;
                        }
                        set
                        {
                                if ( value )
                                {
                                        // Only a request to turn the UI on throws; assigning false
                                        // is accepted and changes nothing.
                                        throw new ArgumentException();
                                }
                        }
                }

                /// <summary>
                /// True while the Shift key, which also turns the assert UI off, is held down.
                /// </summary>
                public static bool IsDebugKeyPressed
                {
                        get
                        {
                                // Reads the modifier state through Windows Forms instead of the
                                // Win32 key-state import used in Fail.
                                return ( System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift ) != 0;
                        }
                }

                /// <summary>
                /// DebuggerNonUserCode lets the debugger step over these helpers, so the stop lands
                /// in the calling code.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public static void Assert( bool condition, string format, params object[] args )
                {
                        // The message is formatted only when the check fails.
                        if ( ! condition )
                        {
                                Fail( format, args );
                        }
                }

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public static void Fail( string format, params object[] args )
                {
                        Fail( null, format, args );
                }

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public static void Fail( Exception err )
                {
                        Fail( err, null );
                }

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public static void Fail( Exception err, string format, params object[] args )
                {
                        // Formatting errors here are not caught, because this step runs outside
                        // the TraceEvent methods' try blocks.
                        string message = Format( err, format, args );

                        // The finished text goes on as a format with no arguments, so braces in
                        // exception text are appended verbatim instead of being parsed again. Fail
                        // logs at Error level and never throws on its own.
                        Error( null, message );

                        if ( IsAssertUIEnabled )
                        {
                                // Holding Shift while a failure is reported switches the assert UI
                                // off.
                                if ( GetKeyState( (int) System.Windows.Forms.Keys.ShiftKey ) < 0 )
                                {
                                        IsAssertUIEnabled = false;
                                }
                        }
                }
                #endregion

                #region AssertAreEqual

                [System.Diagnostics.DebuggerNonUserCodeAttribute()]
                public static void AssertAreEqual( int expected, int actual, string format, params object[] args )
                {
                        // The actual value prints first. For example, expected 3 and actual 5 with
                        // "rows in {0}" and "t1" gives "5 != 3: rows in t1".
                        if ( expected != actual )
                        {
                                System.Text.StringBuilder buffer = new System.Text.StringBuilder();

                                buffer.AppendFormat( null, "{1} != {0}", expected, actual );

                                if ( ! string.IsNullOrEmpty( format ) )
                                {
                                        buffer.Append( ": " );
                                        buffer.AppendFormat( null, format, args );
                                }

                                // Passed to Fail with no arguments, so the already-formatted text
                                // is not formatted again.
                                Fail( buffer.ToString() );
                        }
                }

                #endregion

                #region Argument Validation Methods

                #region IsArgumentNotNull

                [System.Diagnostics.DebuggerNonUserCode()]
                public static void ValidateArgumentIsNotNull( object arg )
                {
                        // No parameter name is passed, so the logged text starts with " is null".
                        ValidateArgumentIsNotNull( arg, null );
                }

                [System.Diagnostics.DebuggerNonUserCode()]
                public static void ValidateArgumentIsNotNull( object arg, string paramName )
                {
                        if ( arg == null )
                        {
                                // The failure is logged before the throw, so a trace entry exists
                                // even if the caller catches the exception.
                                Fail( "{0} is null", paramName );
                                throw new ArgumentNullException( paramName );
                        }
                }

                [System.Diagnostics.DebuggerNonUserCode()]
                public static void ValidateArgumentIsNotNullNorEmpty( string arg, string paramName )
                {
                        // An empty string is treated like null and also throws
                        // ArgumentNullException with the same "is null" text.
                        if ( string.IsNullOrEmpty( arg ) )
                        {
                                Fail( "{0} is null", paramName );
                                throw new ArgumentNullException( paramName );
                        }
                }

                #endregion

                #endregion

                #region ForceGCCollect

        /// <summary>
        /// Forces a full collection, logs the working set and managed heap size before and after,
        /// and returns that text.
        /// </summary>
        public static string ForceGCCollect()
        {
                long workingSet = Environment.WorkingSet;
                // Passing false reads the heap size without triggering a collection itself.
                long totalMemory = GC.GetTotalMemory( false );

                System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();

                // The second collection reclaims objects whose finalizers ran during the wait,
                // such as finalized DisposableObject instances.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                timer.Stop();

                long postWorkingSet = Environment.WorkingSet;
                long postTotalMemory = GC.GetTotalMemory( false );

                // The format shows working set and managed total before the arrow and after it,
                // with group separators, e.g. 1234567 prints "1,234,567" in an English culture.
                string message = string.Format( "GC.Collect() done in {0}: WorkingSet={1:#,0}/TotalMemory={2:#,0}->{3:#,0}/{4:#,0}", timer.Elapsed, workingSet, totalMemory, postWorkingSet, postTotalMemory );

                // Passed with no arguments, so the braces-free finished text is written as is.
                Verbose( message );
                return message;
        }

        #endregion

        }
}
