// Stand-in for ComponentAce's zlib ZOutputStream, which no registry here serves: the members that
// StoredProcedures and ImageDither call. The zlib format itself is SharpZipLib's Deflater and
// Inflater.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
	/// <summary>
	/// Deflates (with a level) or inflates (without) what is written to it; buf holds what came
	/// out and TotalOut its length. Flush ends the deflate stream.
	/// </summary>
	public class ZOutputStream : Stream
	{
		public byte[] buf = new byte[512];
		private Deflater deflater;
		private Inflater inflater;

		public ZOutputStream(int level)
		{
			deflater = new Deflater(level);
		}

		public ZOutputStream()
		{
			inflater = new Inflater();
		}

		public long TotalOut
		{
			get { return deflater != null ? deflater.TotalOut : inflater.TotalOut; }
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (deflater != null)
			{
				deflater.SetInput(buffer, offset, count);
			}
			else
			{
				inflater.SetInput(buffer, offset, count);
			}
			Drain();
		}

		public override void Flush()
		{
			if (deflater != null && !deflater.IsFinished)
			{
				deflater.Finish();
				Drain();
			}
		}

		// Takes all output the codec has, growing buf as it fills.
		private void Drain()
		{
			int n;
			do
			{
				if (TotalOut == buf.Length)
				{
					Array.Resize(ref buf, buf.Length * 2);
				}
				int at = (int)TotalOut;
				n = deflater != null ? deflater.Deflate(buf, at, buf.Length - at) : inflater.Inflate(buf, at, buf.Length - at);
			}
			while (n > 0);
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return TotalOut; } }
		public override long Position { get { return TotalOut; } set { throw new NotSupportedException(); } }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
