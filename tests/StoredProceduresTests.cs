/*
 * Round-trips repeated text through ZOutputStream by way of CopyStreamMem, deflating at the best
 * level and then inflating. The unpacked bytes must equal the input.
 */
using System;
using System.Text;
using ComponentAce.Compression.Libs.zlib;
using Xunit;

namespace Tests
{
	public class StoredProceduresTests
	{
		[Fact]
		public void DeflatedColumnInflatesBackAfterCopyStreamMem()
		{
			byte[] text = Encoding.Default.GetBytes(new StringBuilder().Insert(0, "Spalte mit Text, ", 200).ToString());

			// As ZLIBDeflate: buf and TotalOut are read right after CopyStreamMem, before Close
			ZOutputStream deflate = new ZOutputStream(JZlib.Z_BEST_COMPRESSION);
			StoredProcedures.CopyStreamMem(text, deflate);
			byte[] packed = new byte[deflate.TotalOut];
			Array.Copy(deflate.buf, packed, packed.Length);
			deflate.Close();
			// 0x78 0xDA is the zlib header for best compression. 200 repeats of one phrase must
			// shrink below a tenth of their size.
			Assert.Equal(new byte[] { 0x78, 0xDA }, new byte[] { packed[0], packed[1] });
			Assert.True(packed.Length < text.Length / 10);

			// Built without a level, the stream inflates what is written to it.
			ZOutputStream inflate = new ZOutputStream();
			StoredProcedures.CopyStreamMem(packed, inflate);
			byte[] unpacked = new byte[inflate.TotalOut];
			Array.Copy(inflate.buf, unpacked, unpacked.Length);
			inflate.Close();
			Assert.Equal(text, unpacked);
		}
	}
}
