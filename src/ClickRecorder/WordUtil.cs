/*
 * Drives Microsoft Word through COM interop: it starts a shared Word instance on demand, opens and
 * closes documents, runs find-and-replace on a range, and installs or removes an add-in file in
 * Word's startup folder. The static _app is created the first time WordApplication is read and
 * kept until Quit tells Word to exit and releases it. COM objects fetched along the way are handed
 * to Marshal.ReleaseComObject once used. Failure to start Word, or a version that is rejected,
 * surfaces as WordNotFoundException.
 */
namespace ClickRecorder
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Solveto.Diagnostics;
    using Solveto.Runtime.InteropServices;
    using Solveto.Windows.Forms;

    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// COM helper utility class
    /// </summary>
    public partial class WordUtil
    {
        /// <summary>
        /// Null until WordApplication is first read, and null again after Quit.
        /// </summary>
        static Word.Application _app;

        static Word.Application WordApplication
        {
            // If CreateApplication throws, _app stays null and the next read tries again.
            get { return _app ?? (_app = CreateApplication()); }
        }

        public static void Quit()
        {
            Quit(_app);
            // Cleared so a later WordApplication read starts a new instance instead of reusing the
            // released one.
            _app = null;
        }

        #region Word specific

        static Word.Application CreateApplication()
        {
            try
            {
                var app = new Word.ApplicationClass();
                CheckWordVersion(app);
                return app;
            }
            catch (Exception err)
            {
                // Any failure is wrapped here, including the WordNotFoundException thrown by
                // CheckWordVersion, which then becomes the inner exception. The HRESULT is shown
                // in uppercase hexadecimal with no prefix.
                throw new WordNotFoundException(
                    Resources.Format("WordNotFound", err.Message, Marshal.GetHRForException(err).ToString("X")), 
                    err
                ); 
            }
        }

        static void CheckWordVersion(Word.Application wordapp)
        {
            var version = wordapp.Version;
            ErrorInfo.SetVersion("Word", version);
            // When ApplicationHelper.IsSecretKeyPressed is true, the version is still recorded but
            // not checked.
            if (ApplicationHelper.IsSecretKeyPressed)
                return;
            System.Version ver = null;
            try { ver = new Version(version); }
            catch {}
            // A string Version cannot parse leaves ver null and is rejected like an old version:
            // "8.0" fails, while "9.0" and later pass.
            if (ver == null || ver.Major < 9)
            {
                // Word is shut down and released before throwing, because this instance never
                // reaches _app.
                Quit(wordapp);
                throw new WordNotFoundException(
                    Resources.Format("WordBadVersion", version)
                );
            }
        }

        static void Quit(Word.Application wordapp)
        {
            if (wordapp == null)
                return;
            try
            {
                // Word exits without saving open documents. A failure is logged instead of thrown,
                // and the COM reference is released in every case.
                object saveChanges = Word.WdSaveOptions.wdDoNotSaveChanges; object missing = Type.Missing;
                wordapp.Quit(ref saveChanges, ref missing, ref missing);
            }
            catch (Exception err) { System.Logging.Fail(err, "WordUtil.Quit"); }
            finally { Marshal.ReleaseComObject(wordapp); }
        }

        public static Word.Document CreateDocument()
        {
            return CreateDocument(null);
        }

        public static Word.Document OpenDocument(string path)
        {
            System.Logging.Assert(path != null, "path");
            // The Documents collection is a COM object of its own. It is released in the finally,
            // after Open has produced the document.
            var worddocs = WordApplication.Documents;
            try
            {
                // Documents.Open(FileName, ConfirmConversions, ReadOnly, AddToRecentFiles, ..., Visible)
                // ReadOnly = true
                // AddToRecentFiles = false
                // Visible = true
                object visible = true, miss = Type.Missing, fileName = path, readOnly = true, addToRecentFiles = false;
                // The caller owns the returned document and is expected to release it through
                // Close.
                return worddocs.Open(
                    ref fileName, ref miss, ref readOnly, ref addToRecentFiles, ref miss, ref miss, ref miss,
                    ref miss, ref miss, ref miss, ref miss, ref visible
                );
            }
            finally { Marshal.ReleaseComObject(worddocs); }
        }

        public static void Close(Word.Document worddoc, bool fSaveChanges)
        {
            worddoc.Activate();
            object saveChanges = fSaveChanges ? Word.WdSaveOptions.wdSaveChanges : Word.WdSaveOptions.wdDoNotSaveChanges;
            object miss = Type.Missing;
            // Close saves or discards changes according to fSaveChanges and then releases worddoc,
            // so the caller must not use it afterwards.
            worddoc.Close(ref saveChanges, ref miss, ref miss);
            Marshal.ReleaseComObject(worddoc);
        }

        /// <summary>
        /// Finds special characters
        /// </summary>
        /// <param name="rng">Range to search within</param>
        /// <param name="find">String to find</param>
        /// <returns>Range is set to found text location</returns>
        public static bool FindSpecial(Word.Range rng, string find)
        {
            // A null replacement means nothing is written, so this only moves rng onto the match.
            return ReplaceSpecial(rng, find, null);
        }

        /// <summary>
        /// Finds special characters
        /// </summary>
        /// <param name="rng">Range to search within</param>
        /// <param name="findText">String to find</param>
        /// <param name="replaceWith">String to replace with</param>
        /// <returns>Range is set to replaced text location</returns>
        public static bool ReplaceSpecial(Word.Range rng, string findText, string replaceWith)
        {
            // The search runs on the application's Selection rather than on rng. The range is
            // selected first, so the user's selection changes as a side effect.
            rng.Select();
            var wordapp = rng.Application;
            try
            {
                var sel = wordapp.Selection;
                try
                {
                    // Find and its Replacement are reached by property name through
                    // LateBindObject. Execute gets 15 arguments, all Type.Missing, so Word relies
                    // on the Find properties set below.
                    using (LateBindObject find = new LateBindObject(sel.Find))
                        using (LateBindObject replacement = new LateBindObject(find["Replacement"]))
                        {
                            object missing = Type.Missing;
                            object[] args = new object[15];
                            for (int i = 0; i < args.Length; ++i)
                                args[i] = missing;

                            find.InvokeMethod("ClearFormatting", new object[0]);
                            find["Text"] = findText;
                            // Execute is not asked to replace anything; replacing happens
                            // afterwards by assigning sel.Text.
                            replacement["Text"] = "";

                            args[10] = Type.Missing;
                            find["Forward"] = true;
                            // Searching forward only and stopping at the end means a match is
                            // never found by wrapping around past the range.
                            find["Wrap"] = Word.WdFindWrap.wdFindStop;
                            // Word keeps Find settings between searches, so every matching option
                            // is turned off to stop an earlier search from changing how findText
                            // is matched.
                            foreach (string s in new string[] { "Format", "MatchCase", "MatchWholeWord", "MatchByte", "MatchAllWordForms",
                                "MatchSoundsLike", "MatchWildcards", "MatchFuzzy" })
                                find[s] = false;
                            bool found = (bool)find.InvokeMethod("Execute", args);
                            // A null or empty replaceWith leaves the found text in place, so this
                            // method cannot delete text.
                            if (found && !string.IsNullOrEmpty(replaceWith))
                                sel.Text = replaceWith;
                            // rng is moved to the selection whether or not a match was found.
                            // After a match it covers the found or replaced text.
                            rng.SetRange(sel.Start, sel.End);
                            return found;
                        }
                }
                finally
                {
                    Marshal.ReleaseComObject(sel);
                }
            }
            finally
            {
                // The Application reference taken from rng is a separate COM reference and is
                // released here.
                Marshal.ReleaseComObject(wordapp);
            }
        }

        /// <summary>
        /// Thrown both when Word cannot be started and when its version is rejected.
        /// </summary>
        public class WordNotFoundException : ApplicationException
        {
            public WordNotFoundException(string msg, Exception err) : base(msg, err) {}
            public WordNotFoundException(string msg) : base(msg) { }
        }

        /// <summary>
        /// Errors are shown to the user rather than thrown. Quit runs afterwards in every case and
        /// shuts down the shared Word instance, even if other code started it.
        /// </summary>
        public static void InstallStartup(IWin32Window owner, string name)
        {
            try
            {
                InstallStartup(owner, WordApplication, name);
            }
            catch (Exception err)
            {
                ApplicationHelper.ShowError(owner, err, Resources.GetString("WordAddinSetupFail"));
            }
            finally
            {
                Quit();
            }
        }

        /// <summary>
        /// Works as a toggle: if the named add-in is already in Word's startup folder, the user is
        /// offered its removal. Otherwise the user is offered to copy it there from the
        /// application's install folder. Outcomes are reported by message box, and only exceptions
        /// from the Word calls or DeleteAddin escape.
        /// </summary>
        static void InstallStartup(IWin32Window owner, Word.Application wordapp, string name)
        {
            var startup = wordapp.StartupPath;
            // When ApplicationHelper.IsSecretKeyPressed is true, the startup folder is opened in
            // the shell and nothing is installed or removed.
            if (ApplicationHelper.IsSecretKeyPressed) {
                System.Diagnostics.Process.Start(startup);
                return;
            }
            var destPath = Path.Combine(startup, name);
            if (File.Exists(destPath))
            {
                if (ApplicationHelper.ShowMessage(
                    owner,
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question,
                    Resources.Format("WordAddinAlreadySetup", name)
                ) != DialogResult.OK)
                    return;
                // The add-in is removed from Word's AddIns list before the file is deleted. A
                // read-only attribute is cleared first because File.Delete refuses read-only
                // files.
                DeleteAddin(wordapp, destPath);
                try
                {
                    var attr = File.GetAttributes(destPath);
                    if ((attr & FileAttributes.ReadOnly) != 0)
                        File.SetAttributes(destPath, attr & ~FileAttributes.ReadOnly);
                    File.Delete(destPath);
                }
                catch (Exception err)
                {
                    ApplicationHelper.ShowError(owner, err, Resources.GetString("WordAddinRemoveFail"));
                    return;
                }
                ApplicationHelper.ShowMessage(
                    owner,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    Resources.GetString("WordAddinRemoveDone")
                );
                // Removal ends the call; reinstalling needs another call.
                return;
            }
            var installDir = System.Windows.Forms.Application.StartupPath;
            var srcPath = Path.Combine(installDir, name);
            if (!File.Exists(srcPath))
            {
                ApplicationHelper.ShowError(owner, null, Resources.Format("WordAddinNotFound", name));
                return;
            }
            if (ApplicationHelper.ShowMessage(
                owner,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question,
                Resources.Format("WordAddinSetupConfirm", name)
            ) != DialogResult.OK)
                    return;
            // No overwrite is requested, since destPath was found absent above.
            try { File.Copy(srcPath, destPath); }
            catch (Exception err) {
                ApplicationHelper.ShowError(owner, err, Resources.GetString("WordAddinSetupFail"));
                return;
            }
            ApplicationHelper.ShowMessage(
                owner,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information,
                Resources.GetString("WordAddinSetupDone")
            );
        }

        /// <summary>
        /// Deletes the specifed addin if it is within the the startup path
        /// </summary>
        /// <param name="wordapp">Application</param>
        /// <param name="addinPath">Addin path to delete</param>
        static void DeleteAddin(Word.Application wordapp, string addinPath)
        {
            // Each AddIn is released right after it is checked, and the collection is released
            // after the loop.
            var addins = wordapp.AddIns;
            foreach (Word.AddIn addin in addins)
            {
                var path = Path.Combine(addin.Path, addin.Name);
                // Paths are compared case-insensitively against the add-in's folder joined with
                // its file name.
                if (string.Compare(path, addinPath, ignoreCase: true) == 0)
                    addin.Delete();
                Marshal.ReleaseComObject(addin);
            }
            Marshal.ReleaseComObject(addins);
        }
        #endregion
    }
}
