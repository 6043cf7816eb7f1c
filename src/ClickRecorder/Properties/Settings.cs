using System;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Windows.Forms;

using Logging = System.Logging;

namespace ClickRecorder.Properties
{
	// This class allows you to handle specific events on the settings class:
	//  The SettingChanging event is raised before a setting's value is changed.
	//  The PropertyChanged event is raised after a setting's value is changed.
	//  The SettingsLoaded event is raised after the setting values are loaded.
	//  The SettingsSaving event is raised before the setting values are saved.
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		public const int ImageNumberMax = 99999999;

		private static Settings defaultInstance = ((Settings)System.Configuration.ApplicationSettingsBase.Synchronized(new Settings()));

		private SoundPlayer _CaptureSound;

		private string _ImageStringFormat;

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool DrawMouseCursor
		{
			get
			{
				return ((bool)(this["DrawMouseCursor"]));
			}
			set
			{
				this["DrawMouseCursor"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool HilightControl
		{
			get
			{
				return ((bool)(this["HilightControl"]));
			}
			set
			{
				this["HilightControl"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("All")]
		public ScreenCaptureMode ScreenCaptureMode
		{
			get
			{
				return ((ScreenCaptureMode)(this["ScreenCaptureMode"]));
			}
			set
			{
				this["ScreenCaptureMode"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("False")]
		public bool ShrinkToFit
		{
			get
			{
				return ((bool)(this["ShrinkToFit"]));
			}
			set
			{
				this["ShrinkToFit"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool ShowControls
		{
			get
			{
				return ((bool)(this["ShowControls"]));
			}
			set
			{
				this["ShowControls"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool OpenAfterSave
		{
			get
			{
				return ((bool)(this["OpenAfterSave"]));
			}
			set
			{
				this["OpenAfterSave"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("Minimize")]
		public CaptureStartAction CaptureStartAction
		{
			get
			{
				return ((CaptureStartAction)(this["CaptureStartAction"]));
			}
			set
			{
				this["CaptureStartAction"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool TextAutoNumber
		{
			get
			{
				return ((bool)(this["TextAutoNumber"]));
			}
			set
			{
				this["TextAutoNumber"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("1")]
		public int TextAutoNumberStart
		{
			get
			{
				return ((int)(this["TextAutoNumberStart"]));
			}
			set
			{
				this["TextAutoNumberStart"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("0")]
		public int ResizeImage
		{
			get
			{
				return ((int)(this["ResizeImage"]));
			}
			set
			{
				this["ResizeImage"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("0")]
		public int ResizeImageMinWidth
		{
			get
			{
				return ((int)(this["ResizeImageMinWidth"]));
			}
			set
			{
				this["ResizeImageMinWidth"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool ForcePhotoshopCompatible
		{
			get
			{
				return ((bool)(this["ForcePhotoshopCompatible"]));
			}
			set
			{
				this["ForcePhotoshopCompatible"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("image")]
		public string ImagePrefix
		{
			get
			{
				return ((string)(this["ImagePrefix"]));
			}
			set
			{
				this["ImagePrefix"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("3")]
		public int ImageNumberDigits
		{
			get
			{
				return ((int)(this["ImageNumberDigits"]));
			}
			set
			{
				this["ImageNumberDigits"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("AutoReset")]
		public ImageNumberingRule ImageNumberingRule
		{
			get
			{
				return ((ImageNumberingRule)(this["ImageNumberingRule"]));
			}
			set
			{
				this["ImageNumberingRule"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("1")]
		public int ImageNumber
		{
			get
			{
				return ((int)(this["ImageNumber"]));
			}
			set
			{
				this["ImageNumber"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("Windows")]
		public ImageDirectoryMethod ImageDirectory
		{
			get
			{
				return ((ImageDirectoryMethod)(this["ImageDirectory"]));
			}
			set
			{
				this["ImageDirectory"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("images")]
		public string ImageDirectoryName
		{
			get
			{
				return ((string)(this["ImageDirectoryName"]));
			}
			set
			{
				this["ImageDirectoryName"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("")]
		public string HtmlTemplate
		{
			get
			{
				return ((string)(this["HtmlTemplate"]));
			}
			set
			{
				this["HtmlTemplate"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("")]
		public string WordTemplate
		{
			get
			{
				return ((string)(this["WordTemplate"]));
			}
			set
			{
				this["WordTemplate"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("")]
		public string WordDocTemplate
		{
			get
			{
				return ((string)(this["WordDocTemplate"]));
			}
			set
			{
				this["WordDocTemplate"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool PlaySoundOnCapture
		{
			get
			{
				return ((bool)(this["PlaySoundOnCapture"]));
			}
			set
			{
				this["PlaySoundOnCapture"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www." +
"w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r" +
"\n  <string>Word</string>\r\n</ArrayOfString>")]
		public System.Collections.Specialized.StringCollection ResizeByPropertyFormats
		{
			get
			{
				return ((System.Collections.Specialized.StringCollection)(this["ResizeByPropertyFormats"]));
			}
			set
			{
				this["ResizeByPropertyFormats"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool ImageExtLowerCase
		{
			get
			{
				return ((bool)(this["ImageExtLowerCase"]));
			}
			set
			{
				this["ImageExtLowerCase"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("PNG")]
		public string ExportImageCodecName
		{
			get
			{
				return ((string)(this["ExportImageCodecName"]));
			}
			set
			{
				this["ExportImageCodecName"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("Html")]
		public string ExportMethod
		{
			get
			{
				return ((string)(this["ExportMethod"]));
			}
			set
			{
				this["ExportMethod"] = value;
			}
		}

		[UserScopedSetting(), DebuggerNonUserCode(), DefaultSettingValue("True")]
		public bool CaptureDisableDwm
		{
			get
			{
				return ((bool)(this["CaptureDisableDwm"]));
			}
			set
			{
				this["CaptureDisableDwm"] = value;
			}
		}

		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(sender, e);

			switch (e.PropertyName) {
				case "ImageNumberDigits":
				case "ImagePrefix":
					_ImageStringFormat = null;
					break;
			}
		}

		public SoundPlayer CaptureSound
		{
			get
			{
				if (!this.PlaySoundOnCapture) {
					return null;
				}
				SoundPlayer sound = _CaptureSound;
				if (sound == null) {
					using (Stream stream = Solveto.ResourceLoader.OpenStream(
						typeof(MainForm), "Capture.wav", false)) {
						if (stream == null) {
							Logging.Fail("Capture.wav not found");
							this.PlaySoundOnCapture = false;
							return null;
						}
						sound = new SoundPlayer(stream);
						sound.Load();
						_CaptureSound = sound;
					}
				}
				return sound;
			}
		}

		public string ImageSubDirFormat
		{
			get
			{
				switch (this.ImageDirectory) {
					case ImageDirectoryMethod.None:
						return null;
					case ImageDirectoryMethod.Document:
						return ".";
					case ImageDirectoryMethod.User:
						return this.ImageDirectoryName;
					case ImageDirectoryMethod.Windows:
						return "{0}.files";
					default:
						Logging.Fail("Unknown ImageDirectoryMethod: " + this.ImageDirectory);
						return null;
				}
			}
		}

		public string ImageStringFormat
		{
			get
			{
				string format = _ImageStringFormat;
				if (format == null) {
					format = this.ImagePrefix + "{0:" + new string('0', this.ImageNumberDigits) + "}";
					_ImageStringFormat = format;
				}
				return format;
			}
		}

		public string GetImageFileName(int step, string ext)
		{
			switch (this.ImageNumberingRule) {
				case ImageNumberingRule.Increment:
					step = this.ImageNumber;
					this.ImageNumber = step + 1;
					int digits = 1;
					for (int i = 0; i < this.ImageNumberDigits; i++) {
						digits *= 10;
					}
					digits = Math.Min(digits - 1, Settings.ImageNumberMax);
					if (this.ImageNumber > digits) {
						this.ImageNumber = 1;
					}
					break;
			}

			Logging.Assert(ext[0] == '.', "Ext={0}", ext);
			if (this.ImageExtLowerCase) {
				ext = ext.ToLower();
			}

			return string.Format(this.ImageStringFormat, step) + ext;
		}

		public Size GetResizedImageSize(Image img)
		{
			int resizeImage = this.ResizeImage;
			if (resizeImage == 0) {
				return Size.Empty;
			}
			int w = img.Width;
			if (w < this.ResizeImageMinWidth) {
				return Size.Empty;
			}

			double dFactor;
			if (resizeImage < 0) {
				dFactor = (double)(-resizeImage) / w;
				w = -resizeImage;
			} else {
				dFactor = resizeImage / 100.0;
				w = (w * resizeImage) / 100;
			}
		
			if (w == img.Width)
				return Size.Empty;

			int h = (int)(img.Height * dFactor);

			return new Size(w, h);
		}

		public bool IsResizeByProperty(string value)
		{
			var c = this.ResizeByPropertyFormats;
			return (c != null) && c.Contains(value);
		}
	}
}
