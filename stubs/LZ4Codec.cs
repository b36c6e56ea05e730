// Stand-in for lz4net's LZ4s.LZ4Codec, which no registry here serves: the two members that the
// programs call, handing the raw LZ4 block format on to K4os.Compression.LZ4.
using System;

namespace LZ4s
{
	public static class LZ4Codec
	{
		/// <summary>
		/// Compresses inputLength bytes from inputOffset into one LZ4 block of exactly its size.
		/// </summary>
		public static byte[] Encode64(byte[] input, int inputOffset, int inputLength)
		{
			byte[] output = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength)];
			int length = K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, 0, output.Length);
			Array.Resize(ref output, length);
			return output;
		}

		/// <summary>
		/// Decompresses one LZ4 block into output and returns the bytes written.
		/// </summary>
		public static int Decode64(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
		{
			int length = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
			if (length < 0 || (knownOutputLength && length != outputLength))
			{
				throw new ArgumentException("LZ4 block is corrupt");
			}
			return length;
		}
	}
}
