/*
 * Holds the block-size limits for uz2Lib; the compressed limit is 33024 plus 72 bytes.
 */
namespace uzLib {
	public partial class uz2Lib : UCompressBase
	{
		private static long UNCOMPR_BLOCK_SIZE = 32768L;
		private static long COMPR_BLOCK_SIZE = 33024L + 72L;

		public uz2Lib() { }
	}
}
