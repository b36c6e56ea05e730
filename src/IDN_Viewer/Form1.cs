/*
 * Shows one image in a window that can be zoomed with the mouse wheel and panned by dragging. On
 * load, the file named at construction is read whole. If its extension is .ipn it is LZ4-unpacked
 * first. The bytes are then either handed to GDI+ as a PNG or decoded from a palette plus
 * run-length stream into a 32-bit bitmap. Paint draws that bitmap centred in the client area,
 * scaled by zoom and shifted by the pan offsets that the mouse handlers keep in shared fields.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using LZ4s;

namespace IDN_Viewer
{
	public class Form1 : System.Windows.Forms.Form
	{
		private string _filename;
		private Bitmap _bmp;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.ClientSize = new System.Drawing.Size(867, 709);
			this.Name = "Form1";
			this.Text = "IPN-Viewer";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
			this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseClick);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseUp);
			this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseWheel);
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components = null;
		#endregion

		public Form1()
		{
			InitializeComponent();
		}
		
		private int _width = 0;
		private int _height = 0;
		
		private double zoom = 1.0;
		
		private int diffx = 0;
		private int diffy = 0;
		
		private int diffxs = 0;
		private int diffys = 0;
		
		private int startx = 0;
		private int starty = 0;
		
		public Form1(string filename)
		{
			InitializeComponent();
			
			_filename = filename;
		}
		
		public static byte[] LZ4Uncompress(byte[] buf)
		{
			// The first four bytes hold the unpacked size as base-255 digits, each stored plus
			// one, so 1,1,2,5 gives 0+0+255+4 = 259; the LZ4 block starts after them.
			int size = (buf[0] - 1) * 16581375;
			size += (buf[1] - 1) * 65025;
			size += (buf[2] - 1) * 255;
			size += buf[3] - 1;
			byte[] bufuncompressed = new byte[size];
			LZ4Codec.Decode64(buf, 4, buf.Length - 4, bufuncompressed, 0, size, true);
			return bufuncompressed;
		}

		void Form1_Load(object sender, EventArgs e)
		{
			// Double buffering avoids flicker from the Refresh calls during drag and zoom, and
			// ResizeRedraw keeps the image centred when the window changes size.
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			
			StreamWriter swr;
			try
			{
				swr = new StreamWriter("c:\\Read.txt", false);
			}
			catch (UnauthorizedAccessException)
			{
				// Without write rights there the log goes nowhere; the picture still loads
				swr = new StreamWriter(Stream.Null);
			}
			
			// Counts the decoded runs so that each log line is numbered.
			int cc = 0;
			
			FileStream f = System.IO.File.OpenRead(_filename);
			BinaryReader br = new BinaryReader(f);
			byte[] buf = br.ReadBytes((int)br.BaseStream.Length);
			
			br.Close();
			f.Close();
			f.Dispose();

			// .ipn files hold the stream LZ4-compressed behind a length prefix
			if (Path.GetExtension(_filename).ToLower() == ".ipn")
			{
				buf = LZ4Uncompress(buf);
			}

			// PNG start
			if (buf[0] == 137 && buf[1] == 80 && buf[2] == 78 && buf[3] == 71)
			{
				Stream si = new MemoryStream(buf);
				_bmp = new Bitmap(si);
				_width = _bmp.Width;
				_height = _bmp.Height;

				swr.Close();
			}
			else
			{
				// Info about bitmap (1-10 byte)
				int width = buf[0] * 255 + buf[1];
				// Sizes are read as two base-255 digits, so bytes 1,44 give a height of 299.
				int height = buf[2] * 255 + buf[3];
				
				_width = width;
				_height = height;
				
				// Number of colors in the palette
				int cnumber = buf[4] * 255 + buf[5];
				// Number of runs
				int runcount = buf[6] * 255 * 255 * 255 + buf[7] * 255 * 255 + buf[8] * 255 + buf[9];
				
				Bitmap bmp = new Bitmap(width, height);
				System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(new Rectangle( 0, 0, width, height ), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				
				unsafe
				{
					// Pixels are written in order from the start of the locked buffer, four bytes
					// each, as blue, green, red, alpha, which is how Format32bppArgb lays them out
					// in memory.
					byte* pPixel = ( byte* )bitmapData.Scan0.ToPointer();
					
					// Start of the pixel data, right after the color table
					int i = 10 + cnumber  * 4;
					
					// Status flag and what type of compression
					int fl = 1;
					
					// The number of repetitions and color
					int repeats = 0;
					int color  = 0;
					
					int repeatsMore = 0;
					
					int offset = 0;
					
					int n;
					int bt;
					
					int b;
					int g;
					int r;
					int a;
					
					// State 1 reads a repeat count and state 2 reads a palette index. Bytes with
					// the top bit set extend the current number, and a byte without it ends the
					// number.
					while (i < buf.Length)
					{
						bt = buf[i];

						if (fl == 1)
						{
							repeatsMore = 1;
							
							// Continuation byte of the repeat count
							if ((bt & 128) == 128)
							{
								// Each continuation adds its low seven bits and scales by 31, so
								// 130 then 5 gives (0+2)*31+5 = 67 repeats.
								repeats = (repeats + (bt - 128)) * 31;
							}
							else
							{
								if ((bt & 64) == 0)
								{
									repeats += bt;
									
									color = 0;
									
									fl = 2;
								}
								else
								{
									// Line compression on the repetition of one color + the number of repetitions (1-31)
									fl = 2;
									
									// In the short form the low bits say how many colors follow,
									// each painted once, or twice when bit 32 is set; 67 means
									// three single-pixel colors.
									repeatsMore = bt - 64;
									
									repeats = 1;
									
									if ((bt & 32) == 32)
									{
										repeatsMore -= 32;
										
										repeats = 2;
									}
								}
							}
						}
						else if (fl == 2)
						{
							// Continuation byte of the color index
							if ((bt & 128) == 128)
							{
								// Color continuation bytes scale by 127 instead of 31, so 129 then
								// 2 selects entry (0+1)*127+2 = 129.
								color = (color + (bt - 128)) * 127;
							}
							else
							{
								// Color,Print
								color += bt;
								
								// Palette entries are four bytes (alpha, red, green, blue)
								// starting at byte 10, so index 3 reads bytes 22 to 25.
								a = buf[10 + color * 4];
								
								r = buf[10 + color * 4 + 1];
								
								g = buf[10 + color * 4 + 2];
								
								b = buf[10 + color * 4 + 3];

								for (n = 0; n < repeats; n++)
								{
									// Writing stops once width times height pixels are filled, so
									// any further runs are dropped.
									if (offset + 4 > width * height * 4)
									{
										break;
									}
									
									pPixel[offset++] = (byte)b;
									pPixel[offset++] = (byte)g;
									pPixel[offset++] = (byte)r;
									pPixel[offset++] = (byte)a;
								}

								cc++;
								
								swr.WriteLine(cc.ToString() + "  " + repeats.ToString() + " " + color.ToString());
								
								color = 0;
								
								// repeatsMore counts the colors left in the current run; after the
								// last one, decoding returns to reading a count. The long form
								// sets it to 1, so it returns after one color.
								if (repeatsMore == 1)
								{
									fl = 1;
									repeats = 0;
								}
								
								repeatsMore--;
							}
						}
						
						i++;
					}
				}

				swr.Close();
				swr.Dispose();
				
				// Unlocking commits the written pixels to bmp, so it has to come before the copy.
				bmp.UnlockBits(bitmapData);
				
				// Convert Bitmap to Image
				_bmp = new Bitmap(bmp);
				bmp.Dispose();
			}
		}

		void Form1_Paint(object sender, PaintEventArgs e)
		{
			Rectangle rc = this.ClientRectangle;
			Graphics gr = e.Graphics;
			
			// The image is centred, then shifted up and left by the pan offset; with a client
			// width of 867, a 400-pixel image at zoom 1.5 starts at (867-600)/2 = 133 minus diffx.
			Rectangle zoomrc = new Rectangle((int)(rc.Right-rc.Left-_bmp.Width*zoom)/2-diffx, (int)(rc.Bottom-rc.Top-_bmp.Height*zoom)/2-diffy, (int)(_bmp.Width*zoom), (int)(_bmp.Height*zoom));
			Rectangle bmprc = new Rectangle(0,0,_bmp.Width,_bmp.Height);
			
			gr.DrawImage(_bmp,zoomrc,bmprc,GraphicsUnit.Pixel);
			
			using (Font font = new Font("Arial", 10F))
			using (SolidBrush brush = new SolidBrush(Color.Black))
			{
				gr.DrawString(_width.ToString() + " x " + _height.ToString() + " pixel", font, brush, new PointF(10, 10F));
			}
		}
		

		void Form1_MouseClick(object sender, MouseEventArgs e)
		{
		}
		
		void Form1_MouseWheel(object sender, MouseEventArgs e)
		{
			double delta = 0.2;
			// The step grows with magnification: 0.2 up to 4, 1.0 above 4, and 4.0 above 8. Only
			// zooming out is clamped, at 0.25.
			if (zoom > 4.0) delta = 1.0;
			if (zoom > 8.0) delta = 4.0;
			
			if (e.Delta > 0) zoom += delta;
			if (e.Delta < 0) 
			{
				zoom -= delta;
				if (zoom < 0.25) zoom = 0.25;
			}
			
			this.Refresh();
		}

		void Form1_MouseDown(object sender, MouseEventArgs e)
		{
			startx = e.X;
			starty = e.Y;
		}
		
		void Form1_MouseUp(object sender, MouseEventArgs e)
		{
			// Zeroing the start point ends the drag for MouseMove, and the current offset becomes
			// the base for the next drag.
			startx = 0;
			starty = 0;
			diffxs = diffx;
			diffys = diffy;
		}
		
		void Form1_MouseMove(object sender, MouseEventArgs e)
		{
			if (startx!=0 && starty!=0)
			{
				// Dragging right by 50 pixels lowers diffx by 50, which Paint subtracts, so the
				// image follows the pointer.
				diffx = startx-e.X+diffxs;
				diffy = starty-e.Y+diffys;
				
				this.Refresh();
			}
		}
	}
}
