using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using Solveto.Win32;
using Solveto.Windows.Forms;

namespace Solveto.Properties
{
	public class ProductAssembly
	{



		/// <summary>
		/// Set by the static constructor; stays null if that constructor throws before assigning
		/// it.
		/// </summary>
		private static readonly ProductAssembly _Default;



		readonly Assembly _Assembly;



		readonly AssemblyName _AssemblyName;



		readonly string _ProductName;

		readonly string _Title;

		readonly string _Configuration;



		readonly string _Copyright;



		/// <summary>
		/// Base address for GetRedirUri and SendErrorUri; the static constructor falls back to a
		/// fixed address when the settings value is not a valid absolute URL.
		/// </summary>
		static readonly Uri _WebRedirUri;

		#region Trial

		/// <summary>
		/// Trial length, added to the first-run time in TrialSpanLeft and shown as the total in
		/// RegistrationStateText.
		/// </summary>
		static TimeSpan _TrialTimeSpan = TimeSpan.FromDays(14);





        string _MailAddress = String.Empty;



		string _ProductKey = String.Empty;



		string _OfflineKey = String.Empty;



        /// <summary>
        /// Addresses recorded at registration. A non-empty array is the only thing IsRegistered
        /// tests, so the mail address and keys alone never make the product registered.
        /// </summary>
        string[] _PhysicalAddresses = new string[0];



		/// <summary>
		/// UTC time of first run. Load sets it to now when no state is saved or when state comes
		/// from another version's value, and TrialSpanLeft sets it if it is still MinValue.
		/// </summary>
		DateTime _FirstRunDateTimeUtc;

		#endregion Trial

		ProductAssembly(Assembly asm)
		{
			if (asm == null)
			{
				throw new ArgumentNullException("asm");
			}

			_Assembly = asm;

			// アセンブリ情報を取得
			AssemblyName asmName = asm.GetName();
			_AssemblyName = asmName;
			Logging.Assert(asmName != null, "AssemblyName");

			AssemblyProductAttribute productAttr = GetCustomAttribute<AssemblyProductAttribute>();
			if (productAttr == null || String.IsNullOrEmpty(productAttr.Product))
			{
				Logging.Fail("No AssemblyProductAttribute");
			}
			else
			{
				_ProductName = productAttr.Product;
			}

			AssemblyTitleAttribute titleAttr = GetCustomAttribute<AssemblyTitleAttribute>();
			if (titleAttr == null || String.IsNullOrEmpty(titleAttr.Title))
			{
				Logging.Fail("No AssemblyTitleAttribute");
			}
			else
			{
				_Title = titleAttr.Title;
			}

            AssemblyConfigurationAttribute configAttr = GetCustomAttribute<AssemblyConfigurationAttribute>();
            if (configAttr != null)
            {
                _Configuration = configAttr.Configuration;
            }

			AssemblyCopyrightAttribute copyrightAttr = GetCustomAttribute<AssemblyCopyrightAttribute>();
			if (copyrightAttr == null || String.IsNullOrEmpty(copyrightAttr.Copyright))
			{
				Logging.Fail("No AssemblyCopyrightAttribute");
			}
            else
            {
                _Copyright = copyrightAttr.Copyright;
            }

			// メールアドレス等を取得
			Load();
		}



        /// <summary>
        /// Exceptions are logged and swallowed, so Default can be null, and _WebRedirUri can be
        /// unset if building the instance or reading the settings throws.
        /// </summary>
        static ProductAssembly()
        {
            try
            {
                // このアセンブリ情報を取得
                Assembly asm = Assembly.GetEntryAssembly();
                if (asm == null)
                {
                    Logging.Fail("GetEntryAssembly");
                    // as Logging does: without an entry assembly (a host that runs this code) take this one
                    asm = Assembly.GetExecutingAssembly();
                }
                _Default = new ProductAssembly(asm);

                // URL を準備
                Settings settings = Settings.Default;
                // On failure TryCreate leaves the out field null, so the fallback must be
                // assigned.
                if (!Uri.TryCreate(settings.WebRedirUrl, UriKind.Absolute, out _WebRedirUri))
                {
                    Logging.Fail("Invalid url {0}", settings.WebRedirUrl);
                    _WebRedirUri = new Uri("http://www.solveto.example/Redir.aspx");
                }
            }
            catch (Exception ex)
            {
                Logging.Fail(ex);
            }
        }

		public static ProductAssembly Default
		{
			get { return _Default; }
		}

        private AssemblyName AssemblyName
        {
            get { return _AssemblyName; }
        }

		private Version Version
		{
			get
			{
				AssemblyName asmName = _AssemblyName;
				if (asmName == null)
				{
					return null;
				}
				return asmName.Version;
			}
		}



		public string VersionText
		{
			get
			{
				Version version = Version;
				if (version == null)
				{
					return null;
				}

				int fieldCount = 4;
				if (version.Revision <= 0)
				{
					fieldCount--;
					if (version.Build <= 0)
					{
						fieldCount--;
					}
				}
				return version.ToString(fieldCount);
			}
		}



		public string ProductName
		{
			get { return _ProductName; }
		}

		public string NeutralCompanyName
		{
			get { return "Contoso Works"; }
		}



		private string Configuration
		{
			get { return _Configuration; }
		}

		public string Title
		{
			get { return _Title; }
		}

		/// <summary>
		/// Joins the title, version text and, when set, the configuration with spaces, e.g. title
		/// "Tool", version 1.2, configuration "Debug" gives "Tool 1.2 Debug".
		/// </summary>
		public string TitleLong
		{
			get
			{
				StringBuilder sb = new StringBuilder(128);
				sb.Append(_Title);
				sb.Append(" ");
				sb.Append(VersionText);
				if (!String.IsNullOrEmpty(Configuration))
				{
					sb.Append(" ");
					sb.Append(Configuration);
				}
				return sb.ToString();
			}
		}


		internal string Copyright
		{
			get { return _Copyright; }
		}



		/// <summary>
		/// Returns the first attribute of type T on the assembly, inherited ones included, or null
		/// when the assembly is null or carries none.
		/// </summary>
		T GetCustomAttribute<T>()
			where T : Attribute
		{
			Assembly asm = _Assembly;
			if (asm == null)
			{
				Logging.Fail("Assembly");
				return default(T);
			}

			// 属性を取得
			object[] attrs = asm.GetCustomAttributes(typeof(T), true);
			if (attrs == null || attrs.Length == 0)
			{
				return default(T);
			}
			Logging.Assert(attrs[0] is T, "attributes[0]={0}", attrs[0]);
			return attrs[0] as T;
		}



		/// <summary>
		/// Writes a Product element with name, version and config, then a User element only when a
		/// mail address is set. Each finally block closes its element even if writing an attribute
		/// throws.
		/// </summary>
		internal void WriteTo(XmlWriter writer)
		{
			Logging.ValidateArgumentIsNotNull(writer, "writer");

			// Product 属性
			writer.WriteStartElement("Product");
			try
			{
				writer.WriteAttributeString("Name", ProductName);
				writer.WriteAttributeString("Version", VersionText);
				writer.WriteAttributeString("Config", Configuration);
			}
			finally
			{
				writer.WriteEndElement();
			}

			// User 属性
			string email = MailAddress;
			if (!String.IsNullOrEmpty(email))
			{
				writer.WriteStartElement("User");
				try
				{
					writer.WriteAttributeString("Email", email);
					if (this.IsRegistered)
					{
						writer.WriteAttributeString("IsRegistered", "true");
					}
				}
				finally
				{
					writer.WriteEndElement();
				}
			}
		}



		/// <summary>
		/// Static event raised by OnStateChanged with the instance as sender.
		/// </summary>
		public static event EventHandler StateChanged;



		internal string MailAddress
		{
			get { return _MailAddress; }
		}



		public bool IsRegistered
		{
			get
			{
                return _PhysicalAddresses != null && _PhysicalAddresses.Length > 0;
			}
		}



		/// <summary>
		/// Only a negative remaining span counts as expired here; exactly zero does not, while
		/// RegistrationStateText treats zero as expired.
		/// </summary>
		public bool IsTrialExpired
		{
			get { return TrialSpanLeft < TimeSpan.Zero; }
		}



		/// <summary>
		/// Expiry is the first-run time plus the trial length, minus now. For example, a first run
		/// 3 days ago leaves 11 days. If the first-run time was never set, it is set to now and
		/// saved, giving the full 14 days.
		/// </summary>
		TimeSpan TrialSpanLeft
		{
			get
			{
				// 基点日時
				DateTime utcNow = DateTime.UtcNow;

				// インストール時刻記録
				DateTime firstRunDateTime = _FirstRunDateTimeUtc;
				if (firstRunDateTime <= DateTime.MinValue)
				{
					Logging.Fail("FirstRunDateTimeUtc");
					_FirstRunDateTimeUtc = utcNow;
					Save();
					firstRunDateTime = utcNow;
				}

				// 試用期限
				DateTime expiredDateTime = firstRunDateTime.Add(_TrialTimeSpan);

				// 残り時間
				TimeSpan spanLeft = expiredDateTime.Subtract(utcNow);

				// 計算
				var res = spanLeft;
				return res;
			}
		}



		/// <summary>
		/// 登録の状態を示すメッセージを取得する。
		/// </summary>
		internal string RegistrationStateText
		{
			// Registration wins over trial state. Otherwise both the days left and the total are
			// rounded up, so 10.2 days left of 14 shows as 11 of 14.
			get
			{
				if (this.IsRegistered)
				{
					return Resources.RegisterStateRegistered;
				}

				TimeSpan spanLeft = TrialSpanLeft;
				if (spanLeft <= TimeSpan.Zero)
				{
					return Resources.RegisterStateTrialExpired;
				}
				return String.Format(Resources.RegisterStateTrial,
					(Int32)Math.Ceiling(spanLeft.TotalDays), (Int32)Math.Ceiling(_TrialTimeSpan.TotalDays));
			}
		}

		#region IsTrialExpired

		/// <summary> 未登録の場合は AboutForm.ShowAboutForm を表示する。 </summary>
		/// <param name="owner"></param>
		/// <returns> 登録されているか、試用期間内の時は true </returns>
		public bool GetIsRegistered(IWin32Window owner)
		{
			Logging.ValidateArgumentIsNotNull(owner, "owner");
			// Returns true at once when registered, so the form appears only for unregistered use.
			// Afterwards false comes only when the product is still unregistered and the trial
			// span is negative.
			if (this.IsRegistered)
			{
				return true;
			}

			// 登録していないので、フォームを表示
			AboutForm.ShowAboutForm(owner);
			// Read again because registration can be completed while the about form is open.
			if (IsRegistered) // 今登録した
			{
				return true;
			}

			// 終わり
			if (IsTrialExpired) // 試用期間終了
			{
				return false;
			}
			// まだ使っていい

			return true;
		}

		#region Register

		/// <summary>
		/// With no subscribers, nothing is raised.
		/// </summary>
		void OnStateChanged()
		{
			if (StateChanged != null)
			{
				StateChanged(this, EventArgs.Empty);
			}
		}



		/// <summary>
		/// All three arguments must be non-null. The offline key "**DELETED**" clears registration
		/// instead of validating. The product key plays no part in the check; it is only stored and
		/// quoted in the error message.
		/// </summary>
		public void ValidateRegistration(string email, string prodkey, string offlineKey)
		{
			Logging.ValidateArgumentIsNotNull(email, "email");
			Logging.ValidateArgumentIsNotNull(prodkey, "prodkey");
			Logging.ValidateArgumentIsNotNull(offlineKey, "offlineKey");

			// 登録解除
			if (offlineKey == "**DELETED**")
			{
				ClearRegistrations();
				return;
			}

			// 本当は 1 つのマシンでのみ認証された場合で正常に認証されないとかのチェックをするが
			// めんどいので出来たという結果だけチェックする
			List<String> list = new List<String>();
			bool result = false;
			// Every non-empty address is collected for storing, but scrambling stops after the
			// first match, e.g. with three addresses and a match on the first, the other two are
			// only added to the list.
			foreach (String macid in GetPhysicalAddresses())
			{
				if (String.IsNullOrEmpty(macid))
				{
					Logging.Fail("MacID");
					continue;
				}
				list.Add(macid);

				// 結果をチェック
				if (!result)
				{
					String chk = Scrambler.Scramble(ProductName, email, macid);
					result = chk == offlineKey;
					Logging.Verbose("Validate: macid={0} result={1}", macid, result);
				}
			}
			String[] strList = list.ToArray();
			// With no usable address nothing was compared, and SetValidated would also reject an
			// empty list, so this forces the failure path.
			if (strList.Length == 0)
			{
				Logging.Fail("list.Count={0}", list.Count);
				result = false;
			}
			if (!result)
			{
				// The message is built from RegisterBadMacAddress with the email, both keys and
				// every collected address joined by ", ".
				throw new ArgumentException(String.Format(Resources.RegisterBadMacAddress, email, prodkey, offlineKey, String.Join(", ", strList)));
			}

			// 認証されました
			SetValidated(email, prodkey, offlineKey, strList);
		}

		/// <summary>
		/// Requires a non-empty email and a non-empty list; null keys are stored as empty strings.
		/// The whole address list is stored, not just the matching address, so IsRegistered becomes
		/// true. It then saves and raises StateChanged even when already registered.
		/// </summary>
		private void SetValidated(String email, String prodkey, String offlineKey, String[] list)
		{
			if (String.IsNullOrEmpty(email))
			{
				throw new ArgumentNullException("mail");
			}
			if (list == null || list.Length == 0)
			{
				Logging.Fail("empty list");
				throw new ArgumentNullException("list");
			}

			bool isRegistered = this.IsRegistered;

			_MailAddress = email;
			_ProductKey = prodkey ?? String.Empty;

			// オフラインキーは固定値
			_OfflineKey = offlineKey ?? String.Empty;

			// オフラインキーを生成したマシンを記録
			_PhysicalAddresses = list;
			Logging.Assert(IsRegistered, "!IsRegistered");

			Save();

			// 2回目以降もやるので一応呼び出す
			OnStateChanged();
		}



		/// <summary>
		/// Empties the registration fields but keeps the first-run time, so the trial does not
		/// restart. StateChanged fires only if the product was registered before.
		/// </summary>
		internal void ClearRegistrations()
		{
			bool isRegistered = this.IsRegistered;
			_MailAddress = String.Empty;
			_ProductKey = String.Empty;
			_OfflineKey = String.Empty;
			_PhysicalAddresses = new String[0];
			Logging.Assert(!IsRegistered, "Still Registered?");
			Save();

			if (isRegistered)
			{
				OnStateChanged();
			}
		}

		#endregion Register
		#endregion IsTrialExpired

		/// <summary>
		/// Reads the result page's fields by element id; a mismatched event URL or any missing
		/// value ends the handler silently. Exceptions, including the ArgumentException from a
		/// failed key check, are shown as an error on the browser's form.
		/// </summary>
		internal void OnWebBrowserDocumentCompleted(WebBrowser wb, WebBrowserDocumentCompletedEventArgs e)
		{
			try
			{
				HtmlDocument doc = wb.Document;
				if (doc == null)
				{
					Logging.Fail("No Document");
					return;
				}

				// urls
				Uri eUrl = e.Url;
				Logging.Verbose("OnWebBrowserDocumentCompleted: event={0}, doc={1}", eUrl, doc.Url);

				// check
				if (eUrl == null || !eUrl.Equals(doc.Url))
				{
					Logging.Fail("Urls differ: event={0}, doc={1}", eUrl, doc.Url);
					return;
				}

				// check body
				String key = HtmlHelper.GetValueById(doc, "SolvetoKeyResult");
				if (String.IsNullOrEmpty(key))
				{
					return;
				}

				// get email and product key
				String email = HtmlHelper.GetValueById(doc, "email");
				if (String.IsNullOrEmpty(email))
				{
					return;
				}
				String prodkey = HtmlHelper.GetValueById(doc, "prodkey");
				if (String.IsNullOrEmpty(prodkey))
				{
					return;
				}

				// update
				ValidateRegistration(email, prodkey, key);
			}
			catch (Exception ex)
			{
				ApplicationHelper.ShowError(wb.FindForm(), ex);
			}
		}



		internal void OnWebBrowserNavigating(WebBrowser wb, WebBrowserNavigatingEventArgs e)
		{
		}



		#region Registry

		/// <summary>
		/// First tries the value for this exact version. If that fails, values from other versions
		/// are tried. On a match the first-run time is reset to now and saved under the current
		/// version's name, so that version starts a fresh trial while keeping registration. If
		/// nothing loads, fresh state is saved.
		/// </summary>
		void Load()
		{
			// 現状態を読み込む
			using (RegistryKey regKey = OpenRegistryKey())
			{
				// ちゃんと現状態が保存されているか
				if (TryLoad(regKey, GetVersionValueName()))
				{
					return;
				}

				// ない場合は保存されてる最新のものを読み込む
				String[] valnames = regKey.GetValueNames();
				// The arguments are swapped for a descending sort. Since names are fixed-width
				// hex, "0001000200000000" is tried before "0001000100000000".
				Array.Sort(valnames, delegate(String s1, String s2)
				{
					return String.Compare(s2, s1);
				});
				foreach (String valname in valnames)
				{
					if (TryLoad(regKey, valname))
					{
						// 保存しなおす
						_FirstRunDateTimeUtc = DateTime.UtcNow;
						Save();
						return;
					}
				}
			}

			// 一度も保存されていない
			_FirstRunDateTimeUtc = DateTime.UtcNow;
			Save();
		}



		/// <summary> 名前が指定された値の読み込みを御行う </summary>
		/// <param name="key"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		bool TryLoad(RegistryKey key, string name)
		{
			// Only 16-character names, the format GetVersionValueName produces, are unscrambled
			// and read; 8- or 9-character names are skipped and any other length is logged. Values
			// are read in the order Save writes them. Any exception returns false, but fields
			// assigned before the failure keep their new values.
			Logging.ValidateArgumentIsNotNull(key, "key");
			Logging.ValidateArgumentIsNotNullNorEmpty(name, "name");

			try
			{
				// A value of another registry type makes this cast throw, which the catch turns
				// into false.
				byte[] buffer = (byte[])key.GetValue(name);
				int len = buffer != null ? buffer.Length : 0;
				if (len == 0)
				{
					return false;
				}

				// スクランブルのバージョンで判別
				switch (name.Length)
				{
					case 16:
						buffer = Scrambler.UnscrambleByUser(buffer);
						break;
					case 8:
					case 9:
						return false;
					default:
						Logging.Fail("Unknown name format: \"{0}\"", name);
						return false;
				}

				// バイナリを展開する
				BinaryFormatter formatter = new BinaryFormatter();
				using (MemoryStream mst = new MemoryStream(buffer))
				{
					// 初回日時
					_FirstRunDateTimeUtc = (DateTime)formatter.Deserialize(mst);

					// ソフトを入手したメールアドレス
					_MailAddress = (string)formatter.Deserialize(mst);

					// 認証・試用の状態
					_ProductKey = (string)formatter.Deserialize(mst);
					_OfflineKey = (string)formatter.Deserialize(mst);

					// PhysicalAddress の割り当てられているものを記録しておく
					_PhysicalAddresses = (string[])formatter.Deserialize(mst);
				}
			}
			catch (Exception ex)
			{
                Logging.Fail(ex, "Name={0}", name);
				return false;
			}

			return true;
		}



		/// <summary>
		/// Serializes the five fields in the fixed order TryLoad reads them, scrambles the bytes,
		/// and overwrites the value named for the current version.
		/// </summary>
		void Save()
		{
			Logging.Verbose("ProductAssembly.Save");

			// バイナリにしてみる
			byte[] buffer;
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream mst = new MemoryStream())
			{
				// 初回日時
				formatter.Serialize(mst, _FirstRunDateTimeUtc);

				// ソフトを入手したメールアドレス
				formatter.Serialize(mst, _MailAddress);

				// 認証
				formatter.Serialize(mst, _ProductKey);
				formatter.Serialize(mst, _OfflineKey);

				// PhysicalAddress の割り当てられているものを記録しておく
				formatter.Serialize(mst, _PhysicalAddresses);

				buffer = mst.ToArray();
			}

			// スクランブル
			buffer = Scrambler.ScrambleByUser(buffer);

			// 保存
			using (RegistryKey regKey = OpenRegistryKey())
			{
				String valName = GetVersionValueName();
				regKey.SetValue(valName, buffer);
			}
		}



		/// <summary>
		/// The subkey name is the base64 of the product name's UTF-7 bytes under a fixed parent.
		/// CreateSubKey opens or creates the key, so Load and Save get a key even on first run.
		/// </summary>
		RegistryKey OpenRegistryKey()
		{
			String path = ProductName;

			// base64 に変換
			byte[] buffer = Encoding.UTF7.GetBytes(path);
			path = Convert.ToBase64String(buffer);

			// レジストリの記録場所
			String regName = @"Software\GSFR\" + path;
			return Registry.CurrentUser.CreateSubKey(regName);
		}



		String GetVersionValueName()
		{
			Version ver = Version;
			StringBuilder sb = new StringBuilder(16);
			sb.AppendFormat("{0:X4}", ver.Major);
			sb.AppendFormat("{0:X4}", ver.Minor);
			sb.AppendFormat("{0:X4}", ver.Build);
			sb.AppendFormat("{0:X4}", ver.Revision);
			Logging.Assert(sb.Length == 16, "Length={0}", sb.Length);
			return sb.ToString();
		}



		#region v1



		/// <summary>
		/// Reads the "Reg2" value from the first subkey that has one and converts it. A subkey
		/// whose conversion throws is logged, and the next one is tried.
		/// </summary>
		Boolean TryLoadV1()
		{
			// 昔のバージョンの展開を行う
			String regName = @"Software\Contoso Works\" + ProductName;
			using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regName))
			{
				if (regKey == null)
				{
					return false;
				}

				foreach (String subKeyName in regKey.GetSubKeyNames())
				{
					Logging.Verbose("{0}\\{1}", regName, subKeyName);
					using (RegistryKey subKey = regKey.OpenSubKey(subKeyName))
					{
						try
						{
							byte[] buffer = (byte[])subKey.GetValue("Reg2");
							if (buffer == null)
							{
								continue;
							}
							ConvertFromV1(buffer);
							return true;
						}
						catch (Exception ex)
						{
							Logging.Fail(ex, "{0}\\{1}", regName, subKeyName);
						}
					}
				}
			}
			return false;
		}



		/// <summary>
		/// Unscrambles the buffer in place, then reads eight serialized values in sequence and
		/// keeps only the 4th (email), 5th (product key) and 8th (registered flag). A non-zero flag
		/// registers the product with the current machine's addresses and an empty offline key.
		/// </summary>
		void ConvertFromV1(byte[] buffer)
		{
			Scrambler.ReversibleScrambleSimple(buffer);
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream mst = new MemoryStream(buffer))
			{
				formatter.Deserialize(mst);
				string empty = (string)formatter.Deserialize(mst);
				formatter.Deserialize(mst);
				String email = (string)formatter.Deserialize(mst);
				String prodkey = (string)formatter.Deserialize(mst);
				formatter.Deserialize(mst);
				formatter.Deserialize(mst);
				int reg = (Int32)formatter.Deserialize(mst);

				if (reg != 0)
				{
					// 認証済みのマシンを取得
					List<String> addresses = new List<string>();
					foreach (string addr in GetPhysicalAddresses())
					{
						addresses.Add(addr);
					}
					if (addresses.Count == 0)
					{
						// Keeps the list non-empty, which SetValidated requires for registration.
						addresses.Add("-"); // arbitrary
					}

					SetValidated(email, prodkey, null, addresses.ToArray());
					return;
				}
			}
		}

		#endregion v1
		#endregion Registry

		/// <summary>
		/// Keeps the redirect base's scheme and host, replaces the path with the error page, and
		/// passes only the UI culture, e.g. "lang=ja-JP".
		/// </summary>
		internal static Uri SendErrorUri
		{
			get
			{
				// uri を準備する
				UriBuilder ub = new UriBuilder(_WebRedirUri);
				ub.Path = @"/Help/Error.aspx";
				StringBuilder queries = new StringBuilder();
				System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
				if (cultureInfo != null)
				{
					queries.AppendFormat("lang={0}", cultureInfo.Name);
				}
				ub.Query = queries.ToString();
				return ub.Uri;
			}
		}



		/// <summary>
		/// Builds the address with GetRedirUri and opens it in the application's browser window.
		/// </summary>
		public void GoToRedir(string productNameCategory, params string[] additionalQueries)
		{
			// リダイレクト管理情報を指定
			Uri uri = GetRedirUri(productNameCategory, additionalQueries);

			// 現アプリケーションのアドレスへ移動する
			WebBrowserWindow.GoToWeb(uri);
		}

		/// <summary>
		///	リダイレクターの Uri を組み立てて返す。
		///	</summary>
		/// <param name="productNameCategory">
		///	製品名かカテゴリ。
		///	null または空文字列の場合、現在の製品名となる。
		///	最初の文字が '/' の場合は、製品なしのカテゴリまたはページ ID とする。
		///	それ以外の場合は、製品名にこの文字列をつなげる。
		///	</param>
		/// <param name="additionalQueries">
		///	追加のクエリ。
		///	'?' 及び '&' で開始してはならない。
		///	</param>
		/// <returns></returns>
		public Uri GetRedirUri(string productNameCategory, params string[] additionalQueries)
		{
			// Uri
			StringBuilder queries = new StringBuilder(256);

			// 製品名
			queries.Append("p=");
			// For product "Tool": null or empty gives "p=Tool", "/faq" gives "p=faq" with the
			// slash removed, and "Help" gives "p=Tool/Help".
			if (String.IsNullOrEmpty(productNameCategory))
			{
				queries.Append(ProductName);
			}
			else if (productNameCategory.StartsWith("/"))
			{
				queries.Append(productNameCategory, 1, productNameCategory.Length - 1);
			}
			else
			{
				queries.Append(ProductName);
				queries.Append("/");
				queries.Append(productNameCategory);
			}

			// 追加クエリ
			if (additionalQueries != null)
			{
				foreach (string q in additionalQueries)
				{
					// A leading '?' or '&' is asserted against and then trimmed anyway, so each
					// query is joined with exactly one '&'.
					Logging.Assert(q[0] != '?' && q[0] != '&', "additionalQueries should not include leading '?' or '&'");
					string query = q.TrimStart('?', '&');
					queries.Append("&");
					queries.Append(query);
				}
			}

			// ユーザー情報
			if (Version != null)
			{
				// Version.ToString prints all four parts here, unlike the shortened VersionText.
				queries.Append("&appver=");
				queries.Append(Version);
			}
			{
				System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
				if (cultureInfo == null)
				{
					Logging.Fail("CultureInfo.CurrentUICulture");
				}
				else
				{
					queries.Append("&lang=");
					queries.Append(cultureInfo.Name);
				}
			}
			Logging.Assert(_WebRedirUri != null, "WebRedirUri");
			{
				// UriBuilder keeps the base's scheme, host and path and replaces any query it had.
				UriBuilder ub = new UriBuilder(_WebRedirUri);
				ub.Query = queries.ToString();
				return ub.Uri;
			}
		}



		/// <summary>
		/// Returns the first non-empty address that GetPhysicalAddresses yields, or null when there
		/// is none.
		/// </summary>
		internal static string GetPhysicalAddress()
		{
			foreach (String mac in GetPhysicalAddresses())
			{
				if (!String.IsNullOrEmpty(mac))
				{
					return mac;
				}
			}
			return null;
		}



		/// <summary>
		/// Lazily yields each interface's address as twelve hex digits without separators.
		/// Loopback, SLIP, PPP and tunnel interfaces are skipped; Ethernet and unexpected types
		/// continue. An address is yielded only if it is six bytes long and not made solely of 0x00
		/// and 0xFF bytes.
		/// </summary>
		static IEnumerable<String> GetPhysicalAddresses()
		{
			NetworkInterface[] netifs = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface netif in netifs)
			{
				Logging.Verbose("NetworkInterface: Id={0}, Name={1}, Desc={2}, Type={3}, Op={4}, Speed={5:#,0}"
					, netif.Id, netif.Name, netif.Description, netif.NetworkInterfaceType, netif.OperationalStatus, netif.Speed);

				// 調べるインターフェース種類
				switch (netif.NetworkInterfaceType)
				{
					case NetworkInterfaceType.Ethernet:
						break;
					case NetworkInterfaceType.Loopback:
					case NetworkInterfaceType.Slip:
					case NetworkInterfaceType.Ppp:
					case NetworkInterfaceType.Tunnel:
						Logging.Verbose("Type={0} ignored", netif.NetworkInterfaceType);
						continue;
					default:
						Logging.Fail("Unexpected NetworkInterfaceType.{0} for {1} ({2})", netif.NetworkInterfaceType, netif.Name, netif.Description);
						break;
				}

				// 物理アドレスを取得
				PhysicalAddress pa = netif.GetPhysicalAddress();
				if (pa == null)
				{
					Logging.Fail("GetPhysicalAddress=null");
					continue;
				}
				byte[] paBytes = pa.GetAddressBytes();
				if (paBytes == null)
				{
					Logging.Fail("GetPhysicalAddress.GetAddressBytes=null");
					continue;
				}
				if (paBytes.Length != 6)
				{
					Logging.Verbose("GetPhysicalAddress.GetAddressBytes=[{0}] {1}", paBytes.Length, pa);
					continue;
				}
				// Finds a byte other than 0x00 and 0xFF; for example, 00-00-00-00-00-00 and
				// FF-FF-FF-FF-FF-FF both give -1 and are skipped.
				int index = Array.FindIndex(paBytes, delegate(byte b)
				{
					return b != 0 && b != 0xff;
				});
				if (index < 0)
				{
					Logging.Verbose("GetPhysicalAddress.GetAddressBytes=all 0x00 or 0xff {0}", pa);
					continue;
				}
				string physicalAddress = pa.ToString();
				Logging.Verbose("GetPhysicalAddress={0}", physicalAddress);
				if (String.IsNullOrEmpty(physicalAddress))
				{
					Logging.Fail("ToString()");
					continue;
				}

				// 記録
				yield return physicalAddress;
			}
		}



		/// <summary>
		///	ヘルプメニューを右に追加。
		///	KeyDown ハンドラは ToolStripManager.ProcessMnemonic より優先されるのでニーモニクスは機能する。
		///	</summary>
		/// <param name="toolStrip"></param>
		public void AddHelpMenu(ToolStrip toolStrip)
		{
			// A MenuStrip gets a menu item and any other strip gets a drop-down button. The Help,
			// web and support items carry "Help", null and "Support" in Tag for OnGoToWeb, and F1
			// opens Help.
			Logging.ValidateArgumentIsNotNull(toolStrip, "ToolStrip");

			// ヘルプ生成
			ToolStripDropDownItem ddi;
			if (toolStrip is MenuStrip)
			{
				ddi = new ToolStripMenuItem(Resources.HelpMenuText);
			}
			else
			{
				ddi = new ToolStripDropDownButton(Resources.HelpMenuText);
			}
			ddi.DropDownOpening += OnHelpMenuOpening;

			// ヘルプ各メニュー
			ddi.DropDownItems.AddRange(new ToolStripItem[] {
				CreateMenuItem(Resources.HelpMenuItemHelp, "Help", Keys.F1),
				new ToolStripSeparator(),
				CreateMenuItem(Resources.HelpMenuItemWeb, null, Keys.None),
				CreateMenuItem(Resources.HelpMenuitemSupport, "Support", Keys.None),
				new ToolStripSeparator(),
				new ToolStripMenuItem(Resources.HelpMenuItemRegister, null, OnShowRegisterDialog),
			});

			// ヘルプをポン
			toolStrip.Items.Add(ddi);
		}

		/// <summary>
		///	WinForms プロジェクトで Assert でダイアログが出ないデバッグビルドだと、アサーションでテストできないのでこうする
		///	</summary>
		void OnHelpMenuOpening(object sender, EventArgs e)
		{
			// Has an effect only when a direct child named "EnableAssertUI" exists; its check mark
			// is synced with the logging setting each time the menu opens.
			ToolStripDropDownItem ddi = sender as ToolStripDropDownItem;
			if (ddi != null)
			{
				ToolStripItem[] array = ddi.DropDownItems.Find("EnableAssertUI", false);
				if (array != null && array.Length > 0)
				{
					ToolStripMenuItem mi = (ToolStripMenuItem)array[0];
					mi.Checked = Logging.IsAssertUIEnabled;
				}
			}
			else
			{
				Logging.Fail("Sender={0}", sender);
			}
		}

		/// <summary>
		/// The category goes in Tag, which OnGoToWeb reads on click.
		/// </summary>
		ToolStripMenuItem CreateMenuItem(string text, string productNameCategory, Keys shortcutKeys)
		{
			ToolStripMenuItem mi = new ToolStripMenuItem(text);
			mi.ShortcutKeys = shortcutKeys;
			mi.Tag = productNameCategory;
			mi.Click += OnGoToWeb;
			return mi;
		}



		/// <summary>
		/// A null Tag leads GoToRedir to the plain product page.
		/// </summary>
		void OnGoToWeb(object sender, EventArgs e)
		{
			ToolStripItem tsi = sender as ToolStripItem;
			Logging.Assert(tsi != null, "sender={0}", sender);
			Logging.Assert(tsi.Tag == null || tsi.Tag is string, "{0}.Tag={1}", tsi, tsi.Tag);
			string productNameCategory = tsi.Tag as string;
			GoToRedir(productNameCategory);
		}



		/// <summary>
		/// The dialog is modal and owned by the form found from the clicked item; the owner is null
		/// if none is found.
		/// </summary>
		void OnShowRegisterDialog(object sender, EventArgs e)
		{
			using (var form = new AboutForm())
			{
				form.ShowDialog(FindForm(sender));
			}
		}



		/// <summary>
		/// Climbs the OwnerItem chain, e.g. from a nested drop-down item to its parent menu item,
		/// asking each owning strip for its form and returning the first one found.
		/// </summary>
		static Form FindForm(object sender)
		{
			// toolstrip?
			ToolStripItem tsi = sender as ToolStripItem;
			if (tsi != null)
			{
				while (tsi != null)
				{
					ToolStrip ts = tsi.Owner;
					if (ts != null)
					{
						Form form = ts.FindForm();
						if (form != null)
						{
							return form;
						}
					}
					tsi = tsi.OwnerItem;
				}
			}

			Logging.Fail("Owner form of {0} not found", sender);
			return null;
		}



	}
}
