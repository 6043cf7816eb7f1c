/*
 * Holds the user's persisted preferences. Each property reads and writes a named entry through the
 * ApplicationSettingsBase indexer, starting from its attribute default. On top of these entries it
 * adds derived helpers: a capture sound loaded on first use, the image subfolder pattern, a cached
 * file-name format, numbered file names and resized image sizes. The cached format depends on
 * ImagePrefix and ImageNumberDigits, so OnPropertyChanged drops it when either changes. In
 * Increment mode each GetImageFileName call consumes and advances the persisted ImageNumber, so
 * calling it twice for one image skips a number.
 */
namespace Solveto.Properties
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Linq;
	using System.Media;
	using System.Windows.Forms;
	using Solveto.ClickRecorder;
	using Solveto.Win32;
	using Math = System.Math;

	// This class allows you to handle specific events on the settings class:
	//  The SettingChanging event is raised before a setting's value is changed.
	//  The PropertyChanged event is raised after a setting's value is changed.
	//  The SettingsLoaded event is raised after the setting values are loaded.
	//  The SettingsSaving event is raised before the setting values are saved.
	[global::System.CodeDom.Compiler.GeneratedCode( "Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0" )]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// Upper bound for the image counter. It caps the wrap limit when ImageNumberDigits would
		/// allow more: 9 digits alone would wrap after 999,999,999, but the cap makes it wrap after
		/// 99,999,999.
		/// </summary>
		public const int		ImageNumberMax		= 99_999_999;

		/// <summary>
		/// The one shared instance, wrapped by Synchronized so that access through the base indexer
		/// is serialized across threads. Callers reach it through Default.
		/// </summary>
		static Settings			defaultInstance		= (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized( new Settings( ) );
		/// <summary>
		/// Loaded on the first CaptureSound read while sound is enabled, then reused by later
		/// reads.
		/// </summary>
		private SoundPlayer		_CaptureSound;
		/// <summary>
		/// Backing cache for ImageStringFormat. Null means the format must be rebuilt on the next
		/// read.
		/// </summary>
		private string			_ImageStringFormat;


		public Settings( )
		{
		}
		/// <summary>
		/// The base call raises PropertyChanged. After that, only a change to the prefix or the
		/// digit count clears the cached format, so the next ImageStringFormat read rebuilds it;
		/// other settings leave the cache intact.
		/// </summary>
		protected override void OnPropertyChanged	( object sender, PropertyChangedEventArgs e )
		{
			base.OnPropertyChanged( sender, e );
			switch( e.PropertyName )
			{
			case nameof( ImageNumberDigits ):
			case nameof( ImagePrefix ):
				_ImageStringFormat = null;
				break;
			}
		}

		/// <summary>
		/// Returns null when capture sounds are off. Otherwise it loads Capture.wav from the
		/// resources next to MainForm once and keeps the player for later reads. If the resource is
		/// missing, it turns PlaySoundOnCapture off, so later reads return null at once instead of
		/// searching again.
		/// </summary>
		public SoundPlayer				CaptureSound
		{
			get
			{
				if( !PlaySoundOnCapture ) return null;

				var sound = _CaptureSound;
				if( sound == null )
				using( var s = ResourceHelper.TryOpenResource( typeof( MainForm ), "Capture.wav" ) )
				{
					if( s == null )
					{
						Logging.Fail( "Capture.wav not found" );
						PlaySoundOnCapture = false;
						return null;
					}
					sound = new SoundPlayer( s );
					// Load reads the stream synchronously, before the using block disposes it.
					sound.Load( );
					_CaptureSound = sound;
				}
				return sound;
			}
		}
		/// <summary>
		/// Maps ImageDirectory to a folder pattern: null for no subfolder, "." for the document's
		/// own folder, the user's ImageDirectoryName, or a composite format with one placeholder
		/// for the caller to fill. An unknown value is logged and treated like None.
		/// </summary>
		public string					ImageSubDirFormat
		{
			get
			{
				switch( ImageDirectory )
				{
				case ImageDirectoryMethod.None:			return null;
				case ImageDirectoryMethod.Document:		return ".";
				case ImageDirectoryMethod.User:			return ImageDirectoryName;
				case ImageDirectoryMethod.Windows:		return "{0}.files";
				default:
					Logging.Fail( "Unknown ImageDirectoryMethod: " + ImageDirectory );
					return null;
				}
			}
		}
		/// <summary>
		/// Built on first read. For example, prefix "image" with 3 digits gives "image{0:000}", so
		/// step 7 becomes "image007". A number wider than the digit count still prints in full, so
		/// 1234 becomes "image1234".
		/// </summary>
		public string					ImageStringFormat	=> _ImageStringFormat ?? (
									   _ImageStringFormat =  ImagePrefix + "{0:" + new string( '0', ImageNumberDigits ) + "}" );

		/// <summary>
		/// In Increment mode the step argument is replaced by the stored ImageNumber, and the
		/// setting advances by one. It wraps to 1 once it passes the largest value that fits in
		/// ImageNumberDigits, capped at ImageNumberMax. Example with 3 digits and ImageNumber 999:
		/// the file gets 999, the counter becomes 1000, which exceeds 999, so it resets to 1. Other
		/// rules format the caller's step unchanged.
		/// </summary>
		public string			GetImageFileName		( int step, string ext )
		{
			// do image number numbering
			if( ImageNumberingRule == ImageNumberingRule.Increment )
			{
				ImageNumber = (step = ImageNumber) + 1;

				// Computes ten to the power of the digit count by repeated multiplication. With 3
				// digits, count reaches 1000 and then 999 after the Min.
				var count = 1;
				for( var i = 0; i < ImageNumberDigits; i++ )
					count *= 10;
				count = Math.Min( count - 1, ImageNumberMax );

				if( ImageNumber > count )
					ImageNumber = 1;
			}

			// format with specified leader (prefix)
			Logging.Assert( ext[ 0 ] == '.', "Ext={0}", ext );
			// Only the extension is lower-cased; the prefix keeps its case.
			if( ImageExtLowerCase )
				ext = ext.ToLower();
			return string.Format( ImageStringFormat, step ) + ext;
		}
		/// <summary>
		/// Returns Size.Empty to mean "do not resize". That happens when ResizeImage is 0, when the
		/// image is narrower than ResizeImageMinWidth, or when the target width equals the current
		/// width. A positive ResizeImage is a percentage and a negative one is a target width in
		/// pixels. Height is scaled by the same ratio.
		/// </summary>
		public Size				GetResizedImageSize		( Image img )
		{
			var r = ResizeImage;
			if( r == 0 )
				return Size.Empty;

			var width = img.Width;
			if( width < ResizeImageMinWidth )
				return Size.Empty;

			double ratio;
			if( r < 0 )
			{
				// Example: -800 on a 1600x900 image gives ratio 0.5, width 800 and height 450.
				ratio	= (1.0 * -r) / width;
				width	= -r;
			} else
			{
				// Integer division truncates the width: 50 on 1000x600 gives 500x300, while 33 on
				// a width of 1001 gives 330.
				ratio	= r / 100.0;
				width	= width * r / 100;
			}

			// don't need to resize when image already has the desired width
			if( width == img.Width )
				return Size.Empty;

			// The cast truncates, so a fractional height is rounded down.
			var height = (int) (img.Height * ratio);
			return new Size( width, height );
		}

		public static Settings			Default => defaultInstance;

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool DrawMouseCursor
		{
			get { return (bool)this[ "DrawMouseCursor" ]; }
			set { this[ "DrawMouseCursor" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool HilightControl
		{
			get { return (bool)this[ "HilightControl" ]; }
			set { this[ "HilightControl" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "False" )]
		public bool ShrinkToFit
		{
			get { return (bool)this[ "ShrinkToFit" ]; }
			set { this[ "ShrinkToFit" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool ShowControls
		{
			get { return (bool)this[ "ShowControls" ]; }
			set { this[ "ShowControls" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool OpenAfterSave
		{
			get { return (bool)this[ "OpenAfterSave" ]; }
			set { this[ "OpenAfterSave" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "Minimize" )]
		public CaptureStartAction CaptureStartAction
		{
			get { return (CaptureStartAction)this[ "CaptureStartAction" ]; }
			set { this[ "CaptureStartAction" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool TextAutoNumber
		{
			get { return (bool)this[ "TextAutoNumber" ]; }
			set { this[ "TextAutoNumber" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "1" )]
		public int TextAutoNumberStart
		{
			get { return (int)this[ "TextAutoNumberStart" ]; }
			set { this[ "TextAutoNumberStart" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "0" )]
		public int ResizeImage
		{
			// Zero disables resizing, a positive value is a percentage and a negative value is an
			// absolute pixel width, as read by GetResizedImageSize.
			get { return (int)this[ "ResizeImage" ]; }
			set { this[ "ResizeImage" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "0" )]
		public int ResizeImageMinWidth
		{
			// Images narrower than this width are never resized. The default of 0 sets no floor.
			get { return (int)this[ "ResizeImageMinWidth" ]; }
			set { this[ "ResizeImageMinWidth" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool ForcePhotoshopCompatible
		{
			get { return (bool)this[ "ForcePhotoshopCompatible" ]; }
			set { this[ "ForcePhotoshopCompatible" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "image" )]
		public string ImagePrefix
		{
			get { return (string)this[ "ImagePrefix" ]; }
			set { this[ "ImagePrefix" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "3" )]
		public int ImageNumberDigits
		{
			// Setting this raises PropertyChanged, which clears the cached ImageStringFormat.
			get { return (int)this[ "ImageNumberDigits" ]; }
			set { this[ "ImageNumberDigits" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "AutoReset" )]
		public ImageNumberingRule ImageNumberingRule
		{
			// Increment makes GetImageFileName take its numbers from ImageNumber. Any other value
			// uses the step the caller passes.
			get { return (ImageNumberingRule)this[ "ImageNumberingRule" ]; }
			set { this[ "ImageNumberingRule" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "1" )]
		public int ImageNumber
		{
			// Next number used in Increment mode. GetImageFileName writes it back on every call,
			// so it persists between sessions once settings are saved.
			get { return (int)this[ "ImageNumber" ]; }
			set { this[ "ImageNumber" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "Windows" )]
		public ImageDirectoryMethod ImageDirectory
		{
			get { return (ImageDirectoryMethod)this[ "ImageDirectory" ]; }
			set { this[ "ImageDirectory" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "images" )]
		public string ImageDirectoryName
		{
			// Read by ImageSubDirFormat when ImageDirectory is User.
			get { return (string)this[ "ImageDirectoryName" ]; }
			set { this[ "ImageDirectoryName" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "" )]
		public string HtmlTemplate
		{
			get { return (string)this[ "HtmlTemplate" ]; }
			set { this[ "HtmlTemplate" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "" )]
		public string WordTemplate
		{
			get { return (string)this[ "WordTemplate" ]; }
			set { this[ "WordTemplate" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "" )]
		public string WordDocTemplate
		{
			get { return (string)this[ "WordDocTemplate" ]; }
			set { this[ "WordDocTemplate" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool PlaySoundOnCapture
		{
			// CaptureSound sets this to false when the sound resource cannot be found.
			get { return (bool)this[ "PlaySoundOnCapture" ]; }
			set { this[ "PlaySoundOnCapture" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool ImageExtLowerCase
		{
			get { return (bool)this[ "ImageExtLowerCase" ]; }
			set { this[ "ImageExtLowerCase" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "PNG" )]
		public string ExportImageCodecName
		{
			get { return (string)this[ "ExportImageCodecName" ]; }
			set { this[ "ExportImageCodecName" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "Html" )]
		public string ExportMethod
		{
			get { return (string)this[ "ExportMethod" ]; }
			set { this[ "ExportMethod" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "White" )]
		public Color ImageBackgroundColor
		{
			get { return (Color)this[ "ImageBackgroundColor" ]; }
			set { this[ "ImageBackgroundColor" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool IsImageBackgroundTransparent
		{
			get { return (bool)this[ "IsImageBackgroundTransparent" ]; }
			set { this[ "IsImageBackgroundTransparent" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "False" )]
		public bool IsImageResizeByPropertyHtml
		{
			get { return (bool)this[ "IsImageResizeByPropertyHtml" ]; }
			set { this[ "IsImageResizeByPropertyHtml" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		[global::System.Configuration.DefaultSettingValue( "True" )]
		public bool IsImageResizeByPropertyWord
		{
			get { return (bool)this[ "IsImageResizeByPropertyWord" ]; }
			set { this[ "IsImageResizeByPropertyWord" ] = value; }
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.Configuration.UserScopedSetting]
		public WindowPlacement MainFormWindowPlacement
		{
			get { return (WindowPlacement)this[ "MainFormWindowPlacement" ]; }
			set { this[ "MainFormWindowPlacement" ] = value; }
		}
	}


}
