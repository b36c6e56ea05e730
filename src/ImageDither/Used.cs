namespace ImageDither
{
	/// <summary>
	/// One run of a scanline: the palette id, the id after ranking by frequency, and its length.
	/// </summary>
	public class Used
	{
		public int index;
		public int indexneu;
		public int cnt;
	}
}
