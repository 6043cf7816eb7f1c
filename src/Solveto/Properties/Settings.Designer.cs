namespace Solveto.Properties
{
	[System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
	{
		[global::System.Configuration.DefaultSettingValue("http://www.redirect-vendor.example/Redir.aspx")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		public string WebRedirUrl
		{
			get { return ((string)(this["WebRedirUrl"])); }
		}
	}
}
