/*
 * Drives ImageDither's form end to end against IDN_Viewer. Folders of generated PNGs go through
 * the Go button, and each palette file written is opened in the viewer and compared pixel by pixel
 * with its source. Drop feeds paths through the drag events, Draw writes the test images, and
 * AddInt exposes the form's number encoder byte by byte.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class ImageDitherTests
	{
		[Fact]
		public void DroppedFolderFillsThePathAndADroppedFileIsIgnored()
		{
			string dir = Forms.NewFolder();
			string file = Path.Combine(dir, "a.txt");
			File.WriteAllText(file, "x");
			using (ImageDither.Form1 form = new ImageDither.Form1(""))
			{
				// A dropped folder fills txtPfad with its full path. A file dropped afterwards
				// empties the field rather than keeping the folder.
				Assert.Equal(new DirectoryInfo(dir).FullName, Drop(form, dir));
				Assert.Equal("", Drop(form, file));
				// Go with the field left empty does nothing
				Forms.Raise(form.Controls["button1"], "OnClick", EventArgs.Empty);
				Assert.False(form.IsDisposed);
			}
		}

		/// <summary>
		/// Runs once with chkComp ticked and once without. The extension of the written files
		/// follows that choice.
		/// </summary>
		[Theory]
		[InlineData(true, ".ipn")]
		[InlineData(false, ".ipu")]
		public void GoWritesEachPngAsAPaletteImageThatTheViewerReadsBack(bool komprimiert, string ext)
		{
			string dir = Forms.NewFolder();
			Draw(dir, "alpha.png", 80, 20, (x, y) =>
			{
				// Runs of one (more than a group of 31), of two and of five pixels
				int k = x < 40 ? x : x < 60 ? 40 + (x - 40) / 2 : 50 + (x - 60) / 5;
				// Alpha cycles through transparent, half and opaque with k plus y, so neighbouring
				// runs also differ in alpha.
				return Color.FromArgb(new int[] { 0, 128, 255 }[(k + y) % 3], k * 4, y * 10, 200);
			});
			// 160 colours in runs of 40: indexes from 128 on take two bytes
			Draw(dir, "many.png", 400, 16, (x, y) => Color.FromArgb(255, (x / 40 + 10 * y) * 8 % 256, y * 16, x / 40 * 20));
			// One run of 40000 pixels
			Draw(dir, "one.png", 200, 200, (x, y) => Color.FromArgb(255, 10, 20, 30));
			// A file that is not a PNG must stay in place and gain no output file.
			File.WriteAllText(Path.Combine(dir, "notes.txt"), "x");

			ImageDither.Form1 form = new ImageDither.Form1(dir);
			form.Show();
			((CheckBox)form.Controls["chkComp"]).Checked = komprimiert;
			((Button)form.Controls["button1"]).PerformClick();
			// Go is expected to close and dispose the form once it finishes.
			Assert.True(form.IsDisposed);

			string[] files = Array.ConvertAll(Directory.GetFiles(dir), f => Path.GetFileName(f));
			Array.Sort(files, StringComparer.Ordinal);
			Assert.Equal(new string[] { "alpha" + ext, "alpha.png", "many" + ext, "many.png", "notes.txt", "one" + ext, "one.png" }, files);
			foreach (string name in new string[] { "alpha", "many", "one" })
			{
				using (Bitmap png = new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(dir, name + ".png")))))
				using (IDN_Viewer.Form1 viewer = new IDN_Viewer.Form1(Path.Combine(dir, name + ext)))
				{
					viewer.Show();
					Bitmap shown = (Bitmap)Forms.Field(viewer, "_bmp");
					Assert.Equal(png.Size, shown.Size);
					for (int y = 0; y < png.Height; y++)
					{
						for (int x = 0; x < png.Width; x++)
						{
							Color p = png.GetPixel(x, y);
							Color s = shown.GetPixel(x, y);
							Assert.Equal(p.A, s.A);
							// libgdiplus may round a half-transparent colour by one on its way
							// through a PNG
							int tolerance = p.A == 255 ? 0 : 2;
							// Alpha must match exactly, but colour is compared only where a pixel
							// is not fully transparent.
							if (p.A != 0 && (Math.Abs(p.R - s.R) > tolerance || Math.Abs(p.G - s.G) > tolerance || Math.Abs(p.B - s.B) > tolerance))
							{
								Assert.Fail(name + ext + " at " + x + "," + y + ": " + s + " for " + p);
							}
						}
					}
				}
			}
		}

		[Fact]
		public void AddIntWritesEveryDigitWithZerosIncluded()
		{
			using (ImageDither.Form1 form = new ImageDither.Form1(""))
			{
				Assert.Equal(new byte[] { 131, 7 }, AddInt(form, 100, 32));
				Assert.Equal(new byte[] { 31 }, AddInt(form, 31, 32));
				Assert.Equal(new byte[] { 129, 128, 127 }, AddInt(form, 16256, 128));
				Assert.Equal(new byte[] { 129, 128, 31 }, AddInt(form, 992, 32));
				Assert.Equal(new byte[] { 130, 128, 3 }, AddInt(form, 1925, 32));
			}
		}

		static byte[] AddInt(ImageDither.Form1 form, int zahl, int maxi)
		{
			// Sixteen bytes leave room for every asserted case. t ends as the count of bytes
			// AddInt wrote, and the array is trimmed to it.
			byte[] bts = new byte[16];
			int t = 0;
			form.AddInt(ref bts, ref t, zahl, maxi);
			Array.Resize(ref bts, t);
			return bts;
		}

		static void Draw(string dir, string name, int width, int height, Func<int, int, Color> color)
		{
			using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
			{
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						bmp.SetPixel(x, y, color(x, y));
					}
				}
				bmp.Save(Path.Combine(dir, name), ImageFormat.Png);
			}
		}

		static string Drop(Form form, string path)
		{
			// The path travels under the FileName format, and DragEnter is raised before DragDrop
			// as in a real drop.
			DragEventArgs e = new DragEventArgs(new DataObject("FileName", new string[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
			Forms.Raise(form, "OnDragEnter", e);
			Forms.Raise(form, "OnDragDrop", e);
			return form.Controls["txtPfad"].Text;
		}
	}
}
