/*
 * Entry point that hands MainForm to ApplicationHelper.Run on a single-threaded COM apartment.
 */
using System;
using Solveto.Windows.Forms;

namespace Solveto.ClickRecorder {
	public class Program {
		[STAThread]
		static void Main() {
			ApplicationHelper.Run(typeof(MainForm));
		}
	}
}
