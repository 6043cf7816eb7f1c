using System.Windows.Forms;
using System.Drawing;

namespace Solveto.ClickRecorder
{
	/// <summary>
	/// Panel with no childcontrol scrolling to control.
	/// </summary>
	public class ImagePanel : Panel
	{
		protected override Point ScrollToControl(Control activeControl)
		{
			return AutoScrollPosition;
		}
	}
}
