namespace Solveto.ClickRecorder
{
	using Properties;
	using System; 
	using System.Windows.Forms;
	using Win32;

	public partial class CompositeForm
	{
		private Button					bOK;
		private Label					label1;
		private Button					bClear;
		private TableLayoutPanel		tableLayoutPanel1;
		private FlowLayoutPanel			flowLayoutPanel1;
		private Label					label2;
		private NumericUpDown			_NumItems;
		private Label					label3;
		private NumericUpDown			_NumHilights;
		private FlowLayoutPanel			flowLayoutPanel2;
		private System.ComponentModel.Container components = null;


		#region Windows Form Designer generated code
		private void InitializeComponent( )
		{
			var resources = new System.ComponentModel.ComponentResourceManager( typeof( CompositeForm ) );
			this.bOK = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.bClear = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.label2 = new System.Windows.Forms.Label();
			this._NumItems = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this._NumHilights = new System.Windows.Forms.NumericUpDown();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._NumItems)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._NumHilights)).BeginInit();
			this.flowLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// bOK
			// 
			resources.ApplyResources(this.bOK, "bOK");
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Name = "bOK";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.tableLayoutPanel1.SetColumnSpan(this.label1, 2);
			this.label1.Name = "label1";
			// 
			// bClear
			// 
			resources.ApplyResources(this.bClear, "bClear");
			this.bClear.Name = "bClear";
			this.bClear.Click += new System.EventHandler(this.bClear_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this._NumItems, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.label3, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this._NumHilights, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 3);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 2);
			this.flowLayoutPanel1.Controls.Add(this.bOK);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _NumItems
			// 
			resources.ApplyResources(this._NumItems, "_NumItems");
			this._NumItems.Name = "_NumItems";
			this._NumItems.ValueChanged += new System.EventHandler(this.OnNumItemsChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _NumHilights
			// 
			resources.ApplyResources(this._NumHilights, "_NumHilights");
			this._NumHilights.Name = "_NumHilights";
			this._NumHilights.ValueChanged += new System.EventHandler(this.OnNumHilightsChanged);
			// 
			// flowLayoutPanel2
			// 
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel2, 2);
			this.flowLayoutPanel2.Controls.Add(this.bClear);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// $this
			// 
			this.AcceptButton = this.bOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.bOK;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CompositeForm";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.CompositeForm_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._NumItems)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._NumHilights)).EndInit();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion


		#region implementation
		public static void ShowCompositeForm( IWin32Window owner )
		{
			var f = new CompositeForm( );
			f.ShowDialog( owner );
			f.Dispose( );
		}

		private MainForm				MainForm	=> (MainForm) Owner;

		private CaptureTargetItem		SelectedItem
		{
			get
			{
				var item = MainForm.SelectedItem as CaptureItem;
				if( item == null ) return null;
				return item.PrimaryChildRecursiveOrSelf as CaptureTargetItem;
			}
		}

		private void OnSelectedItemChanged( object sender, EventArgs e )
		{
			// propagate
			MainForm.OnSelectedItemChanged( );

			// update us
			var item = SelectedItem;
			_NumItems.Enabled = _NumHilights.Enabled = bClear.Enabled = item != null;
			if( item == null ) return;

			var numItems = item.GetCompositionItemsCount( CaptureItemCompositionFlags.Items );
			var numRect  = item.GetCompositionItemsCount( CaptureItemCompositionFlags.Highlights );
			_NumItems.Value			= numItems;
			_NumHilights.Value		= numRect;
			bClear.Enabled			= numItems > 0 || numRect > 0;
		}
		private void CompositeForm_Load( object sender, EventArgs e )
		{
			var item = this.SelectedItem;
			if( item != null )
			{
				var targ = item.PrimaryChild;
				if( targ != null )
					targ.MakeVisible( );
				else
					item.MakeVisible( );
			}
			OnSelectedItemChanged( sender, e );
		}
		private void bClear_Click( object sender, EventArgs e )
		{
			var item = this.SelectedItem;
			if( item == null ) return;
			item.SetCompositionItemsCount( CaptureItemCompositionFlags.All, 0 );
			OnSelectedItemChanged( sender, e );
		}
		private void OnNumItemsChanged( object sender, EventArgs e )
		{
			var item = this.SelectedItem;
			if( item == null ) return;
			item.SetCompositionItemsCount( CaptureItemCompositionFlags.Items, (int) _NumItems.Value );
			OnSelectedItemChanged( sender, e );
		}
		private void OnNumHilightsChanged(object sender, EventArgs e)
		{
			var item = this.SelectedItem;
			if( item == null ) return;
			item.SetCompositionItemsCount( CaptureItemCompositionFlags.Highlights, (int) _NumHilights.Value );
			OnSelectedItemChanged( sender, e );
		}
		private void ShowHelp( )
		{
			var t = Properties.ProductAssembly.Default;
			t.GoToRedir( "Help/Composite" );
		}
		#endregion
	}
}
