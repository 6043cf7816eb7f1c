/*
 * A fixed dialog whose constructor builds the controls. Both the title-bar help button and a help
 * request open the composite help page, and setting Cancel or Handled stops the default help
 * behaviour from also running.
 */
namespace Solveto.ClickRecorder
{
	using System.Windows.Forms;
	using Properties;

	public partial class CompositeForm : Form
	{
		public CompositeForm( )
		{
			InitializeComponent( );
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
				components.Dispose( );
			base.Dispose( disposing );
		}
		#region implementation
		protected override void OnHelpButtonClicked( System.ComponentModel.CancelEventArgs e )
		{
			base.OnHelpButtonClicked( e );
			ShowHelp( );
			e.Cancel = true;
		}
		protected override void OnHelpRequested( HelpEventArgs e )
		{
			base.OnHelpRequested( e );
			ShowHelp( );
			e.Handled = true;
		}
		#endregion
	}
}
