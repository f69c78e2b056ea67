/*
 * Starts the program by running Form1 as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace test_HuExploer4
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
