using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms share one X display and the viewer's log file, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Reaches into the forms the way Windows Forms does: raising their events and reading their
	/// fields.
	/// </summary>
	static class Forms
	{
		public static void Raise(Control control, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
		}

		public static object Field(object form, string name)
		{
			return form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "imagedither-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
