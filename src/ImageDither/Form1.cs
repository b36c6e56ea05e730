/*
 * Reduces each .png or .xxx image in a folder to 5 bits per colour channel while keeping the
 * source alpha, then writes a palette-plus-run-length byte file and overwrites the image with the
 * reduced version. The folder path reaches txtPfad from the constructor argument or a dropped
 * directory, and the Go button does all the work in button1_Click. For each image, GetIndex builds
 * a palette in ColorIndexes and each run of equal pixels becomes an entry in UsedColors.
 * IDAustauschen then renumbers the runs by palette frequency, and AddInt writes variable-length
 * numbers. Both dictionaries are form fields shared by all files and are cleared before each image
 * is encoded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ImageDither
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Palette keyed by the string "a-r-g-b". Ids are handed out from nextindex in order of
		/// first appearance, so the first colour after a reset is always 0.
		/// </summary>
		Dictionary<String, Colors> ColorIndexes = new Dictionary<string,Colors>();
		int nextindex = 0;
		/// <summary>
		/// Pixel runs keyed by their sequence number, which nextuindex supplies. Each entry holds
		/// the run's palette id, its length and its renumbered id.
		/// </summary>
		Dictionary<int, Used> UsedColors = new Dictionary<int, Used>();
		int nextuindex = 0;

		[DllImport("msvcrt.dll", EntryPoint = "memcpy")]
		public static extern IntPtr memcpy(IntPtr dest, IntPtr src, int count);

		/// <summary>
		/// DirectoryInfo.FullName turns a relative argument into an absolute path against the
		/// current directory.
		/// </summary>
		public Form1(string filename)
		{
			InitializeComponent();

			if (filename != "")
			{
				DirectoryInfo di = new DirectoryInfo(filename);
				txtPfad.Text = di.FullName;
			}
		}

		/// <summary>
		/// A colour seen before increments its count and returns its existing id. A new colour is
		/// stored without touching count, so count only records repeats.
		/// </summary>
		int GetIndex(int a, int r, int g, int b)
		{
			Colors c = null;
			String str = a.ToString() + "-" + r.ToString() + "-" + g.ToString() + "-" + b.ToString();

			if (ColorIndexes.TryGetValue(str, out c))
			{
				c.count++;
				return c.id;
			}
			else
			{
				c = new Colors();
				c.id = nextindex;
				c.a = a; c.r = r; c.g = g; c.b = b;
				c.name = str;

				ColorIndexes.Add(str, c);
				return nextindex++;
			}
		}

		private void Form1_Load(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Scans every run for each call, so renumbering the whole palette costs colours × runs.
		/// Only indexneu changes, and index stays the original id.
		/// </summary>
		private void IDAustauschen(int id1, int id2)
		{
			foreach (KeyValuePair<int, Used> pair in UsedColors)
			{
				if (pair.Value.index == id1)
				{
					pair.Value.indexneu = id2;
				}
			}
		}

		public void GetRGB(int indexneu, ref int a, ref int r, ref int g, ref int b)
		{
		}

		private void button1_Click(object sender, EventArgs e)
		{
			String sDir = "";
			if (txtPfad.Text != "")
			{
				sDir = txtPfad.Text;
			}
			else
			{
				// No folder chosen yet, nothing to convert
				return;
			}

			DirectoryInfo di = new DirectoryInfo(sDir);
			foreach (FileInfo fi in di.GetFiles())
			{
				string pfad = fi.FullName;

				// Only these two extensions are processed. All other files in the folder are
				// skipped.
				if (fi.Extension.ToLower() == ".xxx"  || fi.Extension.ToLower() == ".png")
				{
					Bitmap bs = new Bitmap(pfad);

					Rectangle BoundsRect = new Rectangle(0, 0, bs.Width, bs.Height);
					// Locking as Format32bppArgb gives 4 bytes per pixel whatever the file's own
					// format is.
					BitmapData bmpData = bs.LockBits(BoundsRect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

					IntPtr Pointer = bmpData.Scan0;
					int byteCount = bmpData.Stride * bs.Height;
					byte[] pixels = new byte[byteCount];

					System.Runtime.InteropServices.Marshal.Copy(Pointer, pixels, 0, byteCount);
					System.Runtime.InteropServices.Marshal.Copy(pixels, 0, Pointer, byteCount);

					// RGB555 keeps 5 bits per channel and has no alpha. Drawing into it therefore
					// blends transparent source pixels into the new bitmap's contents, and the
					// source and destination rectangles are equal, so nothing is scaled.
					Bitmap obitmap = new Bitmap(bmpData.Width, bmpData.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
					Graphics gr = Graphics.FromImage(obitmap);
					gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
					// The bits must be unlocked before bs is drawn or read with GetPixel below.
					// BitmapData keeps its Width and Height after that.
					bs.UnlockBits(bmpData);

					gr.DrawImage(bs, new Rectangle(0, 0, bmpData.Width, bmpData.Height), new Rectangle(0, 0, bmpData.Width, bmpData.Height), GraphicsUnit.Pixel);

					// Copying back to 32-bit makes every pixel opaque with quantized colour, so
					// the loop below only needs to repair pixels that were not fully opaque in the
					// source.
					Bitmap obitmap2 = new Bitmap(bmpData.Width, bmpData.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					Graphics gr2 = Graphics.FromImage(obitmap2);
					gr2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					gr2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					gr2.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
					gr2.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

					gr2.DrawImage(obitmap, new Rectangle(0, 0, bmpData.Width, bmpData.Height), new Rectangle(0, 0, bmpData.Width, bmpData.Height), GraphicsUnit.Pixel);
					for (int w = 0; w < bmpData.Width; w++)
					{
						for (int h = 0; h < bmpData.Height; h++)
						{
							Color pixel = obitmap2.GetPixel(w, h);
							Color spixel = bs.GetPixel(w, h);
							int s_alpha = spixel.A;
							// Worked example for alpha 128 and red 200 in both images: ratio ≈
							// 0.502, (int)(200×0.502) = 100, int_red = −100, and d_red = 200 +
							// (int)(−50.2) = 150. The pixel is stored as (128, 150, …) with the
							// source alpha restored.
							if (s_alpha != 255)
							{
								int d_red = pixel.R;
								int d_green = pixel.G;
								int d_blue = pixel.B;
								int s_red = spixel.R;
								int s_green = spixel.G;
								int s_blue = spixel.B;
								double s_alpha_r = s_alpha / 255.0;
								int int_red = (int)(s_red * s_alpha_r) - d_red;
								int int_green = (int)(s_green * s_alpha_r) - d_green;
								int int_blue = (int)(s_blue * s_alpha_r) - d_blue;

								// At alpha 0 the quantized colour is kept unchanged and only the
								// alpha becomes 0.
								if (s_alpha_r != 0)
								{
									d_red = s_red + (int)(int_red * s_alpha_r);
									d_green = s_green + (int)(int_green * s_alpha_r);
									d_blue = s_blue + (int)(int_blue * s_alpha_r);
								}

								if (d_red > 255)
									d_red = 255;

								if (d_green > 255)
									d_green = 255;

								if (d_blue > 255)
									d_blue = 255;


								if (d_red < 0)
									d_red = 0;

								if (d_green < 0)
									d_green = 0;

								if (d_blue < 0)
									d_blue = 0;

								obitmap2.SetPixel(w, h, Color.FromArgb(s_alpha, d_red, d_green, d_blue));
							}
						}
					}

					ColorIndexes.Clear();
					nextindex = 0;

					UsedColors.Clear();
					nextuindex = 0;

					// Runs are collected row by row. The first pixel always gets id 0, so it
					// extends the initial empty run instead of emitting a zero-length one, and
					// every stored run has length 1 or more.
					int last_id = 0;
					int last_id_count = 0;

					for (int h = 0; h < bmpData.Height; h++)
					{
						for (int w = 0; w < bmpData.Width; w++)
						{
							Color pixel = obitmap2.GetPixel(w, h);
							int id = GetIndex(pixel.A, pixel.R, pixel.G, pixel.B);

							if (id == last_id)
							{
								last_id_count++;
							}
							else
							{
								Used u = new Used();
								u.index = last_id;
								u.cnt = last_id_count;

								UsedColors.Add(nextuindex++, u);

								last_id = id;
								last_id_count = 1;
							}
						}
					}
					// Flushes the last run, which the loop never emits. For an empty image the
					// count is still 0 and nothing is added.
					if (last_id_count > 0)
					{
						Used u = new Used();
						u.index = last_id;
						u.cnt = last_id_count;

						UsedColors.Add(nextuindex++, u);

						last_id_count = 1;
					}

					// These counters feed only the Debug output. siarg_sum adds up groups of
					// consecutive runs with equal length.
					int comm_over128 = 0;
					int comm_under128 = 0;
					int comm_under32 = 0;
					int siarg = 1;
					int siarg_sum = 0;
					int lastcount = 0;
					foreach (KeyValuePair<int, Used> pair in UsedColors)
					{
						int cnt = pair.Value.cnt;
						if (cnt == lastcount)
						{
							siarg++;
						}
						else
						{
							if (siarg > 1)
							{
								siarg_sum += siarg;
								siarg = 1;
							}
						}
						lastcount = cnt;
						if (cnt > 128) comm_over128++;
						if (cnt <= 128) comm_under128++;
						if (cnt <= 32) comm_under32++;
					}

					// Sort by "count"
					var pairs = from pair in ColorIndexes
							 orderby pair.Value.count descending
							 select pair;

					// pairs is a deferred query that is enumerated again at the palette write.
					// Both passes sort the same unchanged dictionary, so rank k here is palette
					// entry k there.
					int i_indsort = 0;
					foreach (KeyValuePair<String, Colors> pair2 in pairs)
					{
						IDAustauschen(pair2.Value.id, i_indsort);
						i_indsort++;
					}

					
							// Size is an upper bound: in the int range a run's length takes at most 7
							// bytes and its index 5. The array is trimmed to i before writing.
							int imalloc = 10 + ColorIndexes.Count * 4 + UsedColors.Count * 12;
							byte[] arr = new byte[imalloc];




							// Values are split into base-255 digit pairs. For width 640: 640/255 →
							// 2 and 640 % 255 = 130, giving 2×255 + 130. A pair can hold up to
							// 65279.
							arr[0] = (byte)Math.Floor((double)bs.Width / 255.0);
							arr[1] = (byte)(bs.Width % 255);
							arr[2] = (byte)Math.Floor((double)bs.Height / 255.0);
							arr[3] = (byte)(bs.Height % 255);
							arr[4] = (byte)Math.Floor((double)ColorIndexes.Count / 255.0);
							arr[5] = (byte)(ColorIndexes.Count % 255);


							// The run count uses four base-255 digits. For 70000 runs: 0, then 1
							// (65025), then 19 (4845), then 130.
							int used2 = UsedColors.Count;
							arr[6] = (byte)Math.Floor((double)used2 / 16581375.0);
							used2 = used2 % 16581375;

							arr[7] = (byte)Math.Floor((double)used2 / 65025.0);
							used2 = used2 % 65025;

							arr[8] = (byte)Math.Floor((double)used2 / 255.0);
							arr[9] = (byte)(used2 % 255);

							int i = 10;
							foreach (KeyValuePair<String, Colors> pair2 in pairs)
							{
								arr[i] = (byte)pair2.Value.a;
								i++;
								arr[i] = (byte)pair2.Value.r;
								i++;
								arr[i] = (byte)pair2.Value.g;
								i++;
								arr[i] = (byte)pair2.Value.b;
								i++;
							}

							int c_last = 0;
							int c_cnt = 0;
							int c_pos = 0;
							int c_sign = 0;
							int gespart = 0;
							foreach (KeyValuePair<int, Used> pair2 in UsedColors)
							{
								// Runs of length 1 or 2 share one marker byte: 0x40, plus 0x20
								// when the length is 2, plus a count of 1–31 in the low bits. The
								// marker is updated in place at c_pos while consecutive runs have
								// the same short length, and each run's index still follows.
								if (pair2.Value.cnt == 1 || pair2.Value.cnt == 2)
								{
									// A new marker starts when the length changes or the count has
									// reached 31.
									if (pair2.Value.cnt != c_last || c_cnt == 0b11111)
									{
										c_cnt = 1;
										c_last = pair2.Value.cnt;
										c_sign = 0b01000000;
										if (pair2.Value.cnt == 2) { c_sign |= 0b00100000; }
										int iinfo = c_sign | c_cnt;
										c_pos = i;
										arr[i++] = (byte)iinfo;
									}
									else
									{
										c_cnt++;
										gespart++;
										int iinfo = c_sign | c_cnt;
										arr[c_pos] = (byte)iinfo;
									}
								}
								else
								{
									// Longer lengths use base 31 with maxi 32. A one-byte length
									// of 3–31 has bits 5–7 clear, which keeps it apart from a
									// marker byte. Resetting c_last forces the next short run to
									// open a new marker.
									AddInt(ref arr, ref i, pair2.Value.cnt, 0b00100000);
									c_last = 0;
								}
								// Palette ranks use maxi 128, so a one-byte index is 0–127.
								AddInt(ref arr, ref i, pair2.Value.indexneu, 0b10000000);
							}

							Debug.WriteLine("> 128: " + comm_over128.ToString() + "  < 128: " + comm_under128.ToString() + "  < 32: " + comm_under32.ToString() + "  siarg: " + siarg_sum.ToString() + " gesp: " + gespart.ToString());

							byte[] arr2 = new byte[i];
							System.Buffer.BlockCopy(arr, 0, arr2, 0, i);

							byte[] arr_comp = LZ4Compress(arr2);


							Stream output2 = new ComponentAce.Compression.Libs.zlib.ZOutputStream(ComponentAce.Compression.Libs.zlib.JZlib.Z_BEST_COMPRESSION);
							CopyStreamMem(arr2, output2);

						// COMPRESS
						if (chkComp.CheckState == System.Windows.Forms.CheckState.Checked)
						{
							// File.OpenWrite does not truncate, so an older, longer file would
							// keep its trailing bytes. Deleting the file first prevents that.
							if (File.Exists(Path.ChangeExtension(pfad, ".ipn")))
							{
								File.Delete(Path.ChangeExtension(pfad, ".ipn"));
							}
							BinaryWriter bw = new BinaryWriter(File.OpenWrite(Path.ChangeExtension(pfad, ".ipn")));
							bw.Write(arr_comp, 0, arr_comp.Length);
							bw.Flush();
							bw.Close();
						} else
						{
							if (File.Exists(Path.ChangeExtension(pfad, ".ipu")))
							{
								File.Delete(Path.ChangeExtension(pfad, ".ipu"));
							}
							BinaryWriter bw = new BinaryWriter(File.OpenWrite(Path.ChangeExtension(pfad, ".ipu")));
							bw.Write(arr2, 0, arr2.Length);
							bw.Flush();
							bw.Close();

						}


						// A Bitmap loaded from a file keeps that file locked, so it must be
						// disposed before Save overwrites the same path.
						bs.Dispose();

						string ext = fi.Extension.ToLower();
						if (ext == ".xxx" || ext == ".png")
							obitmap2.Save(pfad, System.Drawing.Imaging.ImageFormat.Png);

						if (ext == ".bmp")
							obitmap2.Save(pfad, System.Drawing.Imaging.ImageFormat.Bmp);

						gr.Dispose();
						gr2.Dispose();
						obitmap2.Dispose();

						// Shows the 16-bit image; DoEvents and the pause let it paint before the
						// next file. The previous file's image is released first.
						if (this.BackgroundImage != null)
						{
							this.BackgroundImage.Dispose();
						}
						this.BackgroundImage = obitmap;

						Application.DoEvents();

						System.Threading.Thread.Sleep(500);
					}
				}
			this.BackgroundImage = null;
			Application.DoEvents();
			System.Threading.Thread.Sleep(500);
			this.Close();
		}



		/// <summary>
		/// Writes the whole buffer in one call and then flushes. GetLength(0) equals Length for a
		/// one-dimensional array.
		/// </summary>
		public static void CopyStreamMem(byte[] buffer, Stream output)
		{
			int len = buffer.GetLength(0);
			output.Write(buffer, 0, len);
			output.Flush();
			
		}

		/// <summary>
		/// Values below maxi are written as one byte. Larger values are written as base (maxi−1)
		/// digits, most significant first, and each digit can range from 0 to maxi−1.
		/// </summary>
		public void AddInt(ref byte[] bts, ref int t, int zahl, int maxi)
		{

			if (zahl < maxi)
			{
				bts[t++] = (byte)zahl;
			}
			else
			{
				byte[] b = new byte[32];

				int k = 0;
				int r = -1;
				// Power of the digit written last; the powers skipped below it get zero digits.
				int le = 0;
				// Each pass finds the leading digit p and its power e by repeated division, then
				// subtracts p×(maxi−1)^e. Example with maxi 32 and value 1000: p = 1 at e = 2
				// leaves 39, then p = 1 at e = 1 leaves 8, giving digits 1, 1, 8.
				while (zahl > maxi - 1)
				{
					int e = 1;
					int p = (int)Math.Floor((double)zahl / (double)(maxi - 1));
					while (p > maxi - 1)
					{
						p = (int)Math.Floor((double)p / (double)(maxi - 1));
						e++;
					}
					for (; le > e + 1; le--)
					{
						b[k++] = 0;
						r++;
					}
					le = e;
					b[k++] = (byte)p;
					r++;

					int q = (int)Math.Pow((maxi-1), e);

					zahl -= p * q;
				}
				// Pads zeros down to exponent 1. Example with maxi 128 and value 32259: digit 2 at
				// e = 2 leaves 1, so the digits are 2, 0, 1.
				for (; le > 1; le--)
				{
					b[k++] = 0;
					r++;
				}
				b[k] = (byte)zahl;
				r++;


				// Every digit except the last gets 128 added as a continuation flag. The bytes for
				// 1000 are therefore 129, 129, 8.
				for (int z = 0; z <= r; z++)
				{
					if (z == r)
					{
						bts[t++] = b[z];
					}
					else
					{
						bts[t++] = (byte)(128 + b[z]);
					}
				}
			}
		}

		/// <summary>
		/// Prepends 4 bytes to the codec output that hold the uncompressed length as base-255
		/// digits, most significant first, each plus 1 so that no length byte is ever 0.
		/// </summary>
		public static byte[] LZ4Compress(byte[] buf)
		{
			byte[] comp = LZ4s.LZ4Codec.Encode64(buf, 0, buf.Length);
			byte[] arr_comp = new byte[comp.Length + 4];

			comp.CopyTo(arr_comp, 4);
			// Length 70000 gives digits 1, 1, 19, 130 from least to most significant, stored as 1,
			// 2, 20, 131.
			int pw = buf.Length;
			int ow = pw % 255;
			arr_comp[3] = (byte)(ow + 1);
			pw = (pw - ow) / 255;
			ow = pw % 255;
			arr_comp[2] = (byte)(ow + 1);
			pw = (pw - ow) / 255;
			ow = pw % 255;
			arr_comp[1] = (byte)(ow + 1);
			pw = (pw - ow) / 255;
			ow = pw % 255;
			arr_comp[0] = (byte)(ow + 1);

			return arr_comp;
		}




		/// <summary>
		/// Accepts only a single dropped path that is an existing directory. DragEnter has already
		/// cleared the box, so dropping a file leaves it empty and Go does nothing.
		/// </summary>
		private void Form1_DragDrop(object sender, DragEventArgs e)
		{
			String source = "";
			Array data = e.Data.GetData("FileName") as Array;
			if (data != null)
			{
				if ((data.Length == 1) && (data.GetValue(0) is String))
				{
					source = ((string[])data)[0];
					if (Directory.Exists(source))
					{
						DirectoryInfo di = new DirectoryInfo(source);
						txtPfad.Text = di.FullName;
					}
				}
			}
		}

		/// <summary>
		/// Clears the path as soon as a drag enters, before the drop is known to be valid.
		/// </summary>
		private void Form1_DragEnter(object sender, DragEventArgs e)
		{
			Debug.WriteLine("DE");
			e.Effect = DragDropEffects.All;
			txtPfad.Text = "";
		}

		private void Form1_DragLeave(object sender, EventArgs e)
		{
			Debug.WriteLine("DL");
		}

		private void Form1_DragOver(object sender, DragEventArgs e)
		{
		}

	}
}
