using System;
using System.Text;
using Solveto.Diagnostics;
using System.Runtime.InteropServices;
using Solveto.Runtime.InteropServices;
using Solveto.Win32;
using Solveto.Windows.Forms;
using System.Windows.Forms;
using System.IO;

using Word = Microsoft.Office.Interop.Word;

namespace Solveto.ClickRecorder
{
	public static partial class WordUtil
	{
		private static Word.Application _app;

		static Word.Application WordApplication
		{
			get
			{
				if (_app == null)
					_app = CreateApplication();
				return _app;
			}
		}

		public static void Quit()
		{
			Quit(_app);
			_app = null;
		}

		public class WordNotFoundException : System.ApplicationException
		{
			public WordNotFoundException(string msg, Exception err)
				: base(msg, err)
			{
			}

			public WordNotFoundException(string msg)
				: base(msg)
			{
			}
		}

		static Word.Application CreateApplication()
		{
			try
			{
				Word.Application wordapp = new Word.Application();
				CheckWordVersion(wordapp);
				return wordapp;
			}
			catch (Exception ex)
			{
				throw new WordNotFoundException(string.Format(Solveto.Resources.WordNotFound, ex.Message, Marshal.GetHRForException(ex).ToString("X")), ex);
			}
		}

		public static Version VersionAsVersion(this Word.Application app)
		{
			string verString = app.Version;
			ErrorInfo.SetVersion("Word", verString);
			try
			{
				return new Version(verString);
			}
			catch (Exception e)
			{
				System.Logging.Fail(e, "Word.Version={0}", verString);
				return null;
			}
		}

		static void CheckWordVersion(Word.Application wordapp)
		{
			string verString = wordapp.Version;
			ErrorInfo.SetVersion("Word", verString);
			if (ApplicationHelper.IsSecretKeyPressed)
				return;

			Version ver = null;
			try
			{
				ver = new Version(verString); 
			}
			catch
			{
			}
			if (ver == null || ver.Major < 9)
			{
				Quit(wordapp);
				throw new WordNotFoundException(string.Format(Solveto.Resources.WordBadVersion, verString));
			}
		}

		private static void Quit(Word.Application wordapp)
		{
			if (wordapp == null)
				return;
			try
			{
				object f = Word.WdSaveOptions.wdDoNotSaveChanges;
				object oOrigFormat = System.Reflection.Missing.Value;
				object oRouteDocument = System.Reflection.Missing.Value;
				wordapp.Quit(ref f, ref oOrigFormat, ref oRouteDocument);
			}
			catch (Exception ex)
			{
				System.Logging.Fail(ex, "WordUtil.Quit");
			}
			finally
			{
				if (Marshal.IsComObject(wordapp)) Marshal.ReleaseComObject(wordapp);
			}
		}

		public static Word.Document CreateDocument()
		{
			return CreateDocument(null);
		}

		public static Word.Document CreateDocument(string template)
		{
			Word.Documents docs = WordApplication.Documents;
			try
			{
				object missing = System.Reflection.Missing.Value;
				object objTemplate = string.IsNullOrEmpty(template) ? missing : template;
				object newTemplate = false;
				return docs.Add(ref objTemplate, ref newTemplate, ref missing, ref missing);
			}
			finally
			{
				if (Marshal.IsComObject(docs)) Marshal.ReleaseComObject(docs);
			}
		}

		public static Word.Document OpenDocument(string path)
		{
			System.Logging.Assert(path != null, "path");

			Word.Documents docs = WordApplication.Documents;
			try
			{
				//http://msdn2.microsoft.com/en-us/library/microsoft.office.interop.word.documents.open.aspx
				object readOnly = true;
				object missing = System.Reflection.Missing.Value;
				object objPath = path;
				object oFalse = false;
				object openConflictDocument = true;
				return docs.Open(
					ref objPath,		/* FileName				*/
					ref missing,		/* ConfirmConversions	*/
					ref readOnly,		/* ReadOnly				*/
					ref oFalse,			/* AddToRecentFiles		*/
					ref missing,		/* PasswordDocument		*/
					ref missing,		/* PasswordTemplate		*/
					ref missing,		/* Revert				*/
					ref missing,		/* WritePasswordDocument*/
					ref missing,		/* WritePasswordTemplate*/
					ref missing,		/* Format				*/
					ref missing,		/* Encoding				*/
					ref openConflictDocument /* OpenConflictDocument */
					);
			}
			finally
			{
				if (Marshal.IsComObject(docs)) Marshal.ReleaseComObject(docs);
			}
		}

		public static void Close(Word.Document worddoc, bool fSaveChanges)
		{
			{
				// Make sure the correct document is active (to avoid popups)
				try
				{
					worddoc.Activate();
				}
				catch (Exception ex)
				{
					System.Logging.Fail(ex, "doc.Activate");
				}
			}
			try
			{
				object saveChanges = fSaveChanges ? Word.WdSaveOptions.wdSaveChanges : Word.WdSaveOptions.wdDoNotSaveChanges;
				object missing = System.Type.Missing;
				worddoc.Close(ref saveChanges, ref missing, ref missing);
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				System.Logging.Fail(ex, "doc.Close({0})", fSaveChanges);
				if (Win32Error.IsWin32(ex, Win32ErrorCode.RPC_S_SERVER_UNAVAILABLE))
					return;
				if (fSaveChanges)
					throw;
			}
			if (Marshal.IsComObject(worddoc)) Marshal.ReleaseComObject(worddoc);
		}

		public static bool FindSpecial(Word.Range rng, string find)
		{
			return ReplaceSpecial(rng, find, null);
		}

		public static bool ReplaceSpecial(Word.Range rng, string findText, string replaceWith)
		{
			rng.Select();
			Word.Application wordapp = rng.Application;
			Word.Selection sel = wordapp.Selection;
			using (LateBindObject find = new LateBindObject(sel.Find))
			{
				using (LateBindObject repl = new LateBindObject(find["Replacement"]))
				{
					try
					{
						object nil = System.Reflection.Missing.Value;
						object[] param = new object[15];
						for (int i = 0; i < param.Length; i++)
							param[i] = nil;

						find.InvokeMethod("ClearFormatting");
						find["Text"] = findText;
						repl["Text"] = "";

						param[10] = System.Reflection.Missing.Value;

						find["Forward"] = true;
						find["Wrap"] = Word.WdFindWrap.wdFindStop;
						foreach (string var in new string[] { "Format", "MatchCase", "MatchWholeWord", "MatchByte", "MatchAllWordForms", "MatchSoundsLike", "MatchWildcards", "MatchFuzzy" })
						{
							find[var] = false;
						}

						bool rtn = (bool)find.InvokeMethod("Execute", param);
						if (rtn == true && !string.IsNullOrEmpty(replaceWith))
							sel.Text = replaceWith;
						rng.SetRange(sel.Start, sel.End);
						return rtn;
					}
					finally
					{
						if (Marshal.IsComObject(sel)) Marshal.ReleaseComObject(sel);
						if (Marshal.IsComObject(wordapp)) Marshal.ReleaseComObject(wordapp);
					}
				}
			}
		}

		public static void InstallStartup(IWin32Window owner, string name)
		{
			try
			{
				try
				{
					InstallStartup(owner, WordApplication, name);
				}
				catch (Exception ex)
				{
					ApplicationHelper.ShowError(owner, ex, Solveto.Resources.WordAddinSetupFail);
				}
			}
			finally
			{
				Quit();
			}
		}

		static void InstallStartup(IWin32Window owner, Word.Application wordapp, string name)
		{
			// Get AutoExec path (or XLStart path)
			string wordStartupPath = wordapp.StartupPath;
			System.Logging.Verbose("Word.StartupPath=" + wordStartupPath);

			if (ApplicationHelper.IsSecretKeyPressed)
			{
				System.Diagnostics.Process.Start(wordStartupPath);
				return;
			}

			string addinPath = Path.Combine(wordStartupPath, name);
			if (File.Exists(addinPath))
			{
				// Addin already setup
				if (ApplicationHelper.ShowMessage(owner, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, string.Format(Solveto.Resources.WordAddinAlreadySetup, name)) != DialogResult.OK)
					return;
				DeleteAddin(wordapp, addinPath);

				try
				{
					// Remove read-only attribute if necesssary
					FileAttributes fa = File.GetAttributes(addinPath);
					if ((fa & FileAttributes.ReadOnly) != 0)
						File.SetAttributes(addinPath, fa & ~FileAttributes.ReadOnly);
					File.Delete(addinPath);
				}
				catch (Exception ex)
				{
					ApplicationHelper.ShowError(owner, ex, Solveto.Resources.WordAddinRemoveFail);
					return;
				}

				ApplicationHelper.ShowMessage(owner, MessageBoxButtons.OK, MessageBoxIcon.Information, Solveto.Resources.WordAddinRemoveDone);
				return;
			}
			{
				// Setup check
				string srcPath = Application.StartupPath;
				string filepath = Path.Combine(srcPath, name);
				if (!File.Exists(filepath))
				{
					ApplicationHelper.ShowError(owner, null, string.Format(Solveto.Resources.WordAddinNotFound, name));
					return;
				}

				if (ApplicationHelper.ShowMessage(owner, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, string.Format(Solveto.Resources.WordAddinSetupConfirm, name)) != DialogResult.OK)
					return;

				try
				{
					File.Copy(filepath, addinPath);
				}
				catch (Exception ex)
				{
					ApplicationHelper.ShowError(owner, ex, Solveto.Resources.WordAddinSetupFail);
					return;
				}

				ApplicationHelper.ShowMessage(owner, MessageBoxButtons.OK, MessageBoxIcon.Information, Solveto.Resources.WordAddinSetupDone);
			}
		}

		private static void DeleteAddin(Word.Application wordapp, string addinPath)
		{
			Word.AddIns addins = wordapp.AddIns;
			foreach (Word.AddIn addin in addins)
			{
				string s = Path.Combine(addin.Path, addin.Name);
				System.Logging.Verbose("Addin found: " + s);
				if (String.Compare(s, addinPath, true) == 0)
					addin.Delete();
				if (Marshal.IsComObject(addin)) Marshal.ReleaseComObject(addin);
			}
			if (Marshal.IsComObject(addins)) Marshal.ReleaseComObject(addins);
		}
	}
}
