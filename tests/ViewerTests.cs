using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class ViewerTests
	{
		[Fact]
		public void ShowsAPngAndTheWheelZoomsDownToAQuarter()
		{
			string dir = Forms.NewFolder();
			string png = Path.Combine(dir, "a.png");
			using (Bitmap bmp = new Bitmap(64, 48))
			{
				bmp.SetPixel(3, 5, Color.Red);
				bmp.Save(png, ImageFormat.Png);
			}
			// Under Mono the log "c:\Read.txt" is a file of that name in the working folder; a folder
			// standing there keeps it from being written, as missing rights do
			Directory.CreateDirectory(Path.Combine(dir, "c:\\Read.txt"));
			string cwd = Environment.CurrentDirectory;
			using (IDN_Viewer.Form1 form = new IDN_Viewer.Form1(png))
			{
				Environment.CurrentDirectory = dir;
				form.Show();
				Environment.CurrentDirectory = cwd;
				Bitmap shown = (Bitmap)Forms.Field(form, "_bmp");
				Assert.Equal(new Size(64, 48), shown.Size);
				Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(3, 5).ToArgb());

				Forms.Raise(form, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 120));
				Assert.Equal(1.2, (double)Forms.Field(form, "zoom"), 6);
				for (int n = 0; n < 10; n++)
				{
					Forms.Raise(form, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
				}
				Assert.Equal(0.25, (double)Forms.Field(form, "zoom"), 6);
			}
		}
	}
}
