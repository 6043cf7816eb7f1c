/*
 * Points recorder tracing at the default trace source, reports any failure, then runs the main
 * form either way.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Resources;

using Solveto.Windows.Forms;

namespace ClickRecorder
{
	public class Program
	{
		[STAThread]
		static void Main()
		{
			try
			{
				RecorderBase.TraceSource = Logging.DefaultTraceSource;
			}
			catch (Exception ex)
			{
				Logging.Fail(ex);
			}

			ApplicationHelper.Run(typeof(MainForm));
		}
	}
}
