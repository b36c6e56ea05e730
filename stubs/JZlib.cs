// Stand-in for ComponentAce's zlib constants: the one that StoredProcedures uses.
namespace ComponentAce.Compression.Libs.zlib
{
	public sealed class JZlib
	{
		public const int Z_BEST_COMPRESSION = 9;
	}
}
