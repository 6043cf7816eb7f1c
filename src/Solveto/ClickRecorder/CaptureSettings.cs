using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Solveto.Win32;

namespace Solveto.ClickRecorder
{

	[CompilerGenerated()]
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
	public sealed class CaptureSettings : ApplicationSettingsBase
	{
		public static void ApplyCaptureSettings(CaptureSettings s)
		{
			if (Dwm.IsApiAvailable)
			{
				if (s != null && s.DisableDwm)
				{
					// disable
					if (Dwm.IsCompositionEnabled)
					{
						try
						{
							Dwm.EnableComposition(false);
							_IsDisabledDwm = true;
						}
						catch (Exception ex)
						{
							Logging.Fail(ex, "EnableComposition(false)");
						}
					}
				}
				else if (_IsDisabledDwm)
				{
					try
					{
						Dwm.EnableComposition(true);
						_IsDisabledDwm = false;
					}
					catch (Exception ex)
					{
						Logging.Fail(ex, "EnableComposition(true)");
					}
				}
			}

			if (s != null)
			{
				var mintimeout = s.LowLevelHooksTimeoutMin;
				if (mintimeout > 0)
				{
					using (var hkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
					{
						var obj = hkey.GetValue("LowLevelHooksTimeout");
						if (obj is int == false || (int)obj < mintimeout)
						{
							hkey.SetValue("LowLevelHooksTimeout", mintimeout);
						}
					}
				}
			}
		}

		/// <summary>
		/// Determine whether the user is running Windows Vista or later. Windows Vista or later is Win NT >= 6.0.
		/// </summary>
		public static bool IsWinVistaOrLater
		{
			get
			{
				var osver = Environment.OSVersion;
				return osver.Platform == PlatformID.Win32NT && osver.Version >= VersionWinVista;
			}
		}
		private static readonly Version VersionWinVista = new Version(6, 0);

		public static bool IsWin7OrLater
		{
			get
			{
				var osver = Environment.OSVersion;
				return osver.Platform == PlatformID.Win32NT && osver.Version >= VersionWin7;
			}
		}
		private static readonly Version VersionWin7 = new Version(6, 1);

		private static CaptureSettings defaultInstance = ((CaptureSettings)(Synchronized(new CaptureSettings())));

		public static CaptureSettings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[UserScopedSetting()]
		[DebuggerNonUserCode()]
		[DefaultSettingValue("False")]
		public bool DisableDwm
		{
			get
			{
				return ((bool)(this["DisableDwm"]));
			}
			set
			{
				this["DisableDwm"] = value;
			}
		}

		[UserScopedSetting()]
		[DebuggerNonUserCode()]
		[DefaultSettingValue("True")]
		public bool DisableDropShadow
		{
			get
			{
				return ((bool)(this["DisableDropShadow"]));
			}
			set
			{
				this["DisableDropShadow"] = value;
			}
		}

		[UserScopedSetting()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool DisableFontSmoothing
		{
			get
			{
				return ((bool)(this["DisableFontSmoothing"]));
			}
			set
			{
				this["DisableFontSmoothing"] = value;
			}
		}

		private static bool _IsDisabledDwm;
		
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LowLevelHooksTimeoutMin {
            get {
                return ((int)(this["LowLevelHooksTimeoutMin"]));
            }
        }

		[UserScopedSetting()]
		[DebuggerNonUserCode()]
		[DefaultSettingValue("True")]
		public bool IsUINameBoldHtml
		{
			get
			{
				return ((bool)(this["IsUINameBoldHtml"]));
			}
			set
			{
				this["IsUINameBoldHtml"] = value;
			}
		}

		[UserScopedSetting()]
		[DebuggerNonUserCode()]
		[DefaultSettingValue("True")]
		public bool IsUIValueBoldHtml
		{
			get
			{
				return ((bool)(this["IsUIValueBoldHtml"]));
			}
			set
			{
				this["IsUIValueBoldHtml"] = value;
			}
		}
	}
}
