/*
 * Converts a Win32 RECT's edges into a System.Drawing Rectangle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Solveto.Win32 {
	public class GdiHelper {
		public static unsafe Rectangle ToRectangle(tagRECT* prc) {
			return Rectangle.FromLTRB(
				prc->left,
				prc->top,
				prc->right,
				prc->bottom);
		}
	}
}
