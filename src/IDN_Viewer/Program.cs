using System;
using System.Windows.Forms;

namespace IDN_Viewer
{
	static class Program
	{
		/// <summary>
		/// Starts the viewer on the file given as the first argument.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new Form1(args[0]));
		}
	}
}
