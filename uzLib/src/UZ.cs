/*
 * Exposes a flat static API that compresses or decompresses a file from a source path to a
 * destination path for each of three format generations. Each method forwards to one of four
 * shared static library instances and returns its success flag. The UZ1 pair is split across two
 * objects: compression goes through the UT99-signature subclass, and decompression goes through a
 * plain uz1Lib instance.
 */
using System.Runtime.InteropServices;
using uzLib;

public class UZ
{
        #region Data
	/// <summary>
	/// Compresses with the UMSIG_UT99 signature, because its override supplies that value to the
	/// three-argument CompressFile.
	/// </summary>
	public static readonly uz1Lib_UT99 UT99 = new uz1Lib_UT99();
	/// <summary>
	/// A plain uz1Lib; its two-argument CompressFile always throws, so this instance serves only
	/// DecompressUZ1 here.
	/// </summary>
	public static readonly uz1Lib UT99D = new uz1Lib();
	public static readonly uz2Lib UE2 = new uz2Lib();
        public static readonly uz3Lib UE3 = new uz3Lib();
        #endregion
        #region Public functions

        /// <summary>
        /// U1 marshals the bool as a single byte when unmanaged callers use these methods; the same
        /// attribute is on every method below.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CompressUZ1(string src, string dst)
        {
            return(UT99.CompressFile(src, dst));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DecompressUZ1(string src, string dst)
        {
            return(UT99D.DecompressFile(src, dst));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CompressUZ2(string src, string dst)
        {
            return(UE2.CompressFile(src, dst));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DecompressUZ2(string src, string dst)
        {
            return(UE2.DecompressFile(src, dst));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CompressUZ3(string src, string dst)
        {
            return(UE3.CompressFile(src, dst));
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DecompressUZ3(string src, string dst)
        {
            return(UE3.DecompressFile(src, dst));
        }
        #endregion
}
