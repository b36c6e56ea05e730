using System;

namespace ImageDither
{
	/// <summary>
	/// One palette entry: its first-seen id, its channels, how often it was seen again and its key.
	/// </summary>
	public class Colors
	{
		public int id;
		public int a;
		public int r;
		public int g;
		public int b;
		public int count;
		public String name;
	}
}
