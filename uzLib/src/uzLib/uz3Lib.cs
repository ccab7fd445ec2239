/*
 * uz3Lib keeps 5678 as its magic number, the same value as UMSIG_5678.
 */
namespace uzLib {
	public partial class uz3Lib : UCompressBase
	{
		private static uint UZ3_MAGIC_NUMBER = 5678u;

		public uz3Lib() { }
	}
}
