/*
 * Builds an XML diagnostic report around one exception, covering product assembly data,
 * environment, the exception chain, event log entries, the current thread, running processes and
 * cultures. WriteTo drives the sequence, and each private static writer opens one element, writes
 * its content inside a try, sends any exception to OnError, which logs it and writes it as an
 * Exception element in place, and closes the element in a finally, so the XML stays balanced even
 * when a section fails. Version strings registered through SetVersion live in a static sorted map
 * shared by all instances and appear under Environment. ToXmlString renders the same report as
 * indented text.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Threading;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Solveto.Properties;
using StringBuilder = System.Text.StringBuilder;
using Solveto.Win32;


namespace Solveto.Diagnostics
{
    /// <summary>
    /// Holds only the exception; every other section is gathered from the process and machine at
    /// the moment WriteTo runs.
    /// </summary>
    public class ErrorInfo
    {
        private readonly Exception _Exception;

        /// <summary>
        /// Null until the first SetVersion call; while it is null WriteEnvironmentTo writes no
        /// extra version elements.
        /// </summary>
        private static IDictionary<string,string> _Versions;

        /// <summary>
        /// Null is accepted; WriteTo then omits the Exception element and still writes every other
        /// section.
        /// </summary>
        public ErrorInfo(Exception err)
        {
            _Exception = err;
        }

        public Exception Exception { get { return _Exception; } }

        /// <summary>
        /// Parses the text produced by ToXmlString back into an XmlDocument, which is itself an
        /// XmlNode.
        /// </summary>
        private XmlNode ToXmlNode()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ToXmlString());
            return doc;
        }

        public string ToXmlString()
        {
            // The XmlTextWriter is disposed before writer.ToString is read, so all of its buffered
            // output has reached the StringWriter by then.
            using (StringWriter writer = new StringWriter())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
                {
                    xmlWriter.Formatting = Formatting.Indented;
                    WriteTo(xmlWriter);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// Writes a single ErrorInfo element at the writer's current position. Sections run in a
        /// fixed order; a failure skips the sections after it and is recorded as an Exception
        /// element where it happened, while the outer finally still closes ErrorInfo.
        /// </summary>
        public void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("ErrorInfo");
            try
            {
                try
                {
                    // ProductAssembly.Default may be null, in which case no product section is
                    // written.
                    ProductAssembly prodAssembly = ProductAssembly.Default;
                    if (prodAssembly != null)
                    {
                        prodAssembly.WriteTo(writer);
                    }

                    WriteEnvironmentTo(writer);

                    Exception err = _Exception;
                    if (err != null)
                    {
                        WriteExceptionTo(writer, err);
                    }

                    WriteEventLogsTo(writer);

                    Thread thread = Thread.CurrentThread;
                    if (thread != null)
                    {
                        WriteThreadInfoTo(writer, thread);
                    }

                    WriteProcessInfoTo(writer);

                    WriteCulturesTo(writer);
                }
                catch (Exception e)
                {
                    OnError(writer, e);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }
        
        /// <summary>
        /// Recursive: each inner exception is nested inside its outer one's Exception element, so a
        /// wrapped error gives Exception inside Exception.
        /// </summary>
        private static void WriteExceptionTo(XmlWriter writer, Exception err)
        {
            if (err == null)
            {
                return;
            }

            writer.WriteStartElement("Exception");
            try
            {
                try
                {
                    writer.WriteAttributeString("Type", err.GetType().FullName);

                    // The HResult is printed as eight hex digits; for example -2147024894 comes
                    // out as 0x80070002.
                    int hResult = Marshal.GetHRForException(err);
                    writer.WriteAttributeString("HResult", ToHexString(hResult));

                    // Public properties of the exception are filtered by WriteProperties;
                    // InnerException is not among the kept types and is written recursively below
                    // instead.
                    WriteProperties(writer, err);

                    Exception inner = err.InnerException;
                    if (inner != null)
                    {
                        WriteExceptionTo(writer, inner);
                    }
                }
                catch (Exception exc)
                {
                    // Failures here are only logged, not written, since this method is itself what
                    // OnError uses to write them; the finally still closes the element.
                    Logging.Fail(exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Logs the failure and then writes it as an Exception element at the writer's current
        /// position, so the report shows where a section broke.
        /// </summary>
        private static void OnError(XmlWriter writer, Exception err)
        {
            Logging.Fail(err);
            WriteExceptionTo(writer, err);
        }

        /// <summary>
        /// Appends err.Message and, when err is a TargetInvocationException, also the message of
        /// the first inner exception that is not one, on a new line; if every inner exception is a
        /// TargetInvocationException only the outer message is appended. Both arguments must be
        /// non-null.
        /// </summary>
        internal static void AppendErrorMessageTo(StringBuilder buffer, Exception err)
        {
            Logging.ValidateArgumentIsNotNull(buffer, "buffer");
            Logging.ValidateArgumentIsNotNull(err, "err");

            buffer.Append(err.Message);
            if (err is TargetInvocationException)
            {
                for (Exception inner = err.InnerException; inner != null; inner = inner.InnerException)
                {
                    if (!(inner is TargetInvocationException))
                    {
                        StringHelper.AppendNewLineIfNot(buffer);
                        buffer.Append(inner.Message);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Environment element with OS, CLR and IE versions, registered versions, variables and
        /// screens; a failure part way skips the remaining children of this element only.
        /// </summary>
        private static void WriteEnvironmentTo(XmlWriter writer)
        {
            writer.WriteStartElement("Environment");
            try
            {
                try
                {
                    OperatingSystem os = Environment.OSVersion;
                    if (os != null)
                    {
                        writer.WriteStartElement("OS");
                        writer.WriteAttributeString("Version", os.Version.ToString());
                        writer.WriteAttributeString("ServicePack", os.ServicePack);
                        writer.WriteValue(os.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteElementString("CLR", Environment.Version.ToString());

                    writer.WriteElementString("IE", WebBrowserWindow.IeVersionText);

                    // Keys are used directly as element names; they come out in key order because
                    // the map is a SortedList.
                    IDictionary<string, string> versions = _Versions;
                    if (versions != null)
                    {
                        foreach (KeyValuePair<string, string> pair in versions)
                        {
                            writer.WriteElementString(pair.Key, pair.Value);
                        }
                    }

                    WriteEnvironmentVariablesTo(writer);

                    WriteScreensTo(writer);
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Adds or replaces the value stored for name; a null or empty name is rejected, while a
        /// null value is stored as given.
        /// </summary>
        public static void SetVersion(string name, string value)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(name, "name");

            Logging.Verbose("Version[{0}]={1}", name, value);
            IDictionary<string, string> versions = _Versions;
            if (versions == null)
            {
                versions = new SortedList<string, string>();
                _Versions = versions;
            }
            versions[name] = value;
        }

        /// <summary>
        /// Each variable gets its own Variable element with its own catch, so one bad entry does
        /// not stop the rest; the outer catch covers failure of the enumeration itself.
        /// </summary>
        private static void WriteEnvironmentVariablesTo(XmlWriter writer)
        {
            writer.WriteStartElement("Variables");
            try
            {
                try
                {
                    IDictionary variables = Environment.GetEnvironmentVariables();
                    foreach (DictionaryEntry variable in variables)
                    {
                        writer.WriteStartElement("Variable");
                        try
                        {
                            try
                            {
                                // Convert.ToString turns a null key or value into an empty string
                                // rather than throwing.
                                writer.WriteAttributeString("Name", Convert.ToString(variable.Key));
                                writer.WriteAttributeString("Value", Convert.ToString(variable.Value));
                            }
                            catch (Exception err)
                            {
                                OnError(writer, err);
                            }
                        }
                        finally
                        {
                            writer.WriteEndElement();
                        }
                    }
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Each screen's public properties pass through WriteProperties, so only values such as the
        /// string, bool, int and Rectangle ones appear.
        /// </summary>
        private static void WriteScreensTo(XmlWriter writer)
        {
            writer.WriteStartElement("Screens");
            try
            {
                try
                {
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        writer.WriteStartElement("Screen");
                        try
                        {
                            try
                            {
                                WriteProperties(writer, screen);
                            }
                            catch (Exception err)
                            {
                                OnError(writer, err);
                            }
                        }
                        finally
                        {
                            writer.WriteEndElement();
                        }
                    }
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Lists every process GetProcesses returns; only the entry whose Id matches the current
        /// process gets the detailed module list.
        /// </summary>
        private static void WriteProcessInfoTo(XmlWriter writer)
        {
            writer.WriteStartElement("Processes");
            try
            {
                try
                {
                    int currentId;
                    // The current process object is disposed as soon as its Id is read; the Id
                    // alone is kept for comparison.
                    using (Process currentProcess = Process.GetCurrentProcess())
                        currentId = currentProcess != null ? currentProcess.Id : 0;
                    foreach (Process p in Process.GetProcesses())
                    {
                        // Each Process from GetProcesses is disposed after it has been written.
                        using (p)
                            WriteProcessInfoTo(writer, p, p.Id == currentId);
                    }
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reading MainModule or Modules can throw; detailed is true only for the current process,
        /// and any throw is caught here and written in place.
        /// </summary>
        private static void WriteProcessInfoTo(XmlWriter writer, Process p, bool detailed)
        {
            writer.WriteStartElement("Process");
            try
            {
                try
                {
                    writer.WriteAttributeString("Id", XmlConvert.ToString(p.Id));
                    writer.WriteAttributeString("Name", p.ProcessName);
                    writer.WriteAttributeString("PrivateMemorySize", p.PrivateMemorySize64.ToString());
                    if (detailed)
                    {
                        ProcessModule mainModule = p.MainModule;
                        writer.WriteStartElement("Modules");
                        try
                        {
                            try
                            {
                                foreach (ProcessModule module in p.Modules)
                                {
                                    // A module counts as main if it is the same object as
                                    // MainModule or has the same ModuleName; the name comparison
                                    // covers the case where the two are different objects for the
                                    // same module.
                                    WriteProcessModuleInfoTo(writer, module, mainModule != null && (module == mainModule || module.ModuleName == mainModule.ModuleName));
                                }
                            }
                            catch (Exception err)
                            {
                                OnError(writer, err);
                            }
                        }
                        finally
                        {
                            writer.WriteEndElement();
                        }
                    }
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        private static void WriteProcessModuleInfoTo(XmlWriter writer, ProcessModule module, bool isMain)
        {
            writer.WriteStartElement("Module");
            try
            {
                try
                {
                    writer.WriteAttributeString("Name", module.ModuleName);
                    // The base address is printed in hex with at least eight digits; a 64-bit
                    // address longer than that prints in full.
                    writer.WriteAttributeString("Address", ToString(module.BaseAddress));
                    writer.WriteAttributeString("Size", ToHexString(module.ModuleMemorySize));
                    if (isMain)
                    {
                        writer.WriteAttributeString("IsMain", "true");
                    }
                    WriteFileInfoTo(writer, module.FileVersionInfo);
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Culture attributes hold LCID numbers only; the Cultures section lists the names that go
        /// with each LCID.
        /// </summary>
        private static void WriteThreadInfoTo(XmlWriter writer, Thread t)
        {
            writer.WriteStartElement("Thread");
            try
            {
                try
                {
                    writer.WriteAttributeString("ManagedThreadId", t.ManagedThreadId.ToString());
                    writer.WriteAttributeString("Name", t.Name);
                    WriteCultureIndexTo(writer, t.CurrentCulture, "CurrentCulture");
                    WriteCultureIndexTo(writer, t.CurrentUICulture, "CurrentUICulture");
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Version is written only when non-empty and IsDebug only when true, so absent values
        /// leave no attribute.
        /// </summary>
        private static void WriteFileInfoTo(XmlWriter writer, FileVersionInfo file)
        {
            writer.WriteStartElement("File");
            try
            {
                try
                {
                    writer.WriteAttributeString("Name", file.FileName);
                    string version = file.FileVersion;
                    if (version != null && version.Length > 0)
                    {
                        writer.WriteAttributeString("Version", version);
                    }
                    if (file.IsDebug)
                    {
                        writer.WriteAttributeString("IsDebug", "True");
                    }
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The installed UI culture is written first as an LCID attribute because attributes must
        /// come before child elements; then one Culture element follows per culture the framework
        /// knows, giving the LCID-to-name table for the report.
        /// </summary>
        private static void WriteCulturesTo(XmlWriter writer)
        {
            writer.WriteStartElement("Cultures");
            try
            {
                try
                {
                    WriteCultureIndexTo(writer, CultureInfo.InstalledUICulture, "InstalledUICulture");
                    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
                    {
                        WriteTo(writer, culture);
                    }
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// A null culture writes nothing, not even an empty element.
        /// </summary>
        private static void WriteTo(XmlWriter writer, CultureInfo culture)
        {
            if (culture == null)
            {
                return;
            }

            writer.WriteStartElement("Culture");
            try
            {
                try
                {
                    writer.WriteAttributeString("LCID", culture.LCID.ToString());
                    writer.WriteAttributeString("Name", culture.Name);
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes nothing for a null culture.
        /// </summary>
        private static void WriteCultureIndexTo(XmlWriter writer, CultureInfo culture, string attributeName)
        {
            if (culture != null)
            {
                writer.WriteAttributeString(attributeName, culture.LCID.ToString());
            }
        }

        /// <summary>
        /// Entries come from Logging.EventLogEntries; each has its own catch so one unreadable
        /// entry does not stop the rest.
        /// </summary>
        private static void WriteEventLogsTo(XmlWriter writer)
        {
            writer.WriteStartElement("EventLog");
            try
            {
                try
                {
                    foreach (EventLogEntry entry in Logging.EventLogEntries)
                    {
                        writer.WriteStartElement("Entry");
                        try
                        {
                            try
                            {
                                writer.WriteAttributeString("EntryType", entry.EntryType.ToString());
                                // XmlConvert with RoundtripKind keeps the time kind in the written
                                // timestamp.
                                writer.WriteAttributeString("TimeGenerated", XmlConvert.ToString(entry.TimeGenerated, XmlDateTimeSerializationMode.RoundtripKind));
                                writer.WriteAttributeString("Source", entry.Source);
                                writer.WriteAttributeString("InstanceId", entry.InstanceId.ToString());
                                writer.WriteAttributeString("Message", entry.Message);
                            }
                            catch (Exception exc)
                            {
                                OnError(writer, exc);
                            }
                        }
                        finally
                        {
                            writer.WriteEndElement();
                        }
                    }
                }
                catch (Exception exc)
                {
                    OnError(writer, exc);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Goes through ToInt64 so the value fits on both 32- and 64-bit processes; an address of
        /// 4194304 prints as 0x00400000.
        /// </summary>
        private static string ToString(IntPtr value)
        {
            return string.Format("0x{0:X8}", value.ToInt64());
        }

        /// <summary>
        /// Negative values print as two's complement, so -1 gives 0xFFFFFFFF.
        /// </summary>
        private static string ToHexString(int value)
        {
            return string.Format("0x{0:X8}", value);
        }

        /// <summary>
        /// Skips null values, strings that are blank after trimming and false booleans; ints,
        /// Rectangles and MethodInfos are written with Convert.ToString, and any other type is only
        /// logged. A throwing property getter is not caught here but by the caller's catch.
        /// </summary>
        private static void WriteProperties(XmlWriter writer, object obj)
        {
            Logging.ValidateArgumentIsNotNull(writer, "writer");
            Logging.ValidateArgumentIsNotNull(obj, "obj");

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(obj);
            foreach (PropertyDescriptor property in properties)
            {
                object value = property.GetValue(obj);
                if (value == null)
                {
                    continue;
                }

                string key = property.Name;
                string str = value as string;
                if (str != null)
                {
                    str = str.Trim();
                    if (str.Length > 0)
                    {
                        writer.WriteAttributeString(key, str);
                    }
                }
                else if (value is bool)
                {
                    if ((bool)value)
                    {
                        writer.WriteAttributeString(key, "True");
                    }
                }
                else
                {
                    if (value is int || value is Rectangle || value is MethodInfo)
                    {
                        writer.WriteAttributeString(key, Convert.ToString(value));
                    }
                    else
                    {
                        Logging.Verbose("{0}.{1}=Unknown type {2} ignored", obj, key, value.GetType());
                    }
                }
            }
        }
    }
}
