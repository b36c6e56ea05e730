using System;
using System.Windows.Forms;

namespace ImageDither
{
	static class Program
	{
		/// <summary>
		/// Starts the form on the folder given as the first argument, or with an empty field.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string filename = "";
			if (args.Length > 0)
			{
				filename = args[0];
			}
			Application.Run(new Form1(filename));
		}
	}
}
