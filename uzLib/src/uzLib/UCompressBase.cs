/*
 * Defines the shared base for the compression libraries and the two exception types they use.
 * Subclasses implement CompressFile and DecompressFile and report progress through the protected
 * raise helpers. Those helpers fire the public events that callers subscribe to. The handlers can
 * ask to stop the work through the by-ref cancel flag.
 */
using System;
using System.Runtime.InteropServices;

namespace uzLib {

	public class CompressionException : Exception
	{
		/// <summary>
		/// These values mirror zlib's return codes, so a raw zlib result can be named in messages.
		/// </summary>
		private const int Z_VERSION_ERROR = -6;
		private const int Z_BUF_ERROR = -5;
		private const int Z_MEM_ERROR = -4;
		private const int Z_DATA_ERROR = -3;
		private const int Z_STREAM_ERROR = -2;
		private const int Z_ERRNO = -1;
		private const int Z_OK = 0;
		private const int Z_STREAM_END = 1;
		private const int Z_NEED_DICT = 2;

		public CompressionException(String Message)
			: base(Message)
		{ }
		/// <summary>
		/// Turns a zlib return code into a message, so that -3 becomes "zlib error code:
		/// Z_DATA_ERROR".
		/// </summary>
		public CompressionException(int zlibError)
			: base("zlib error code: " + GetZlibErrorDesc(zlibError))
		{ }

		private static String GetZlibErrorDesc(int Error)
		{
			switch(Error)
			{
			case Z_VERSION_ERROR:
				return "Z_VERSION_ERROR";
			case Z_BUF_ERROR:
				return "Z_BUF_ERROR";
			case Z_MEM_ERROR:
				return "Z_MEM_ERROR";
			case Z_DATA_ERROR:
				return "Z_DATA_ERROR";
			case Z_STREAM_ERROR:
				return "Z_STREAM_ERROR";
			case Z_ERRNO:
				return "Z_ERRNO";
			case Z_OK:
				return "Z_OK";
			case Z_STREAM_END:
				return "Z_STREAM_END";
			case Z_NEED_DICT:
				return "Z_NEED_DICT";
			default:
				// Codes outside the known set keep their number, so -7 gives "zlib error code:
				// -7".
				return Error.ToString();
			}
		}
	}

	public class LoadLibraryException : Exception
	{
		public LoadLibraryException(String Message)
			: base(Message)
		{ }
	}

	/// <summary>
	/// bCancel is passed by ref, so a handler can set it to true and the raising code reads the
	/// change after the call returns.
	/// </summary>
	public delegate void uzUpdateEventHandler(uint ReadBytes, uint TotalByteCount, string Message, ref bool bCancel);

	public abstract partial class UCompressBase
	{
		public event uzUpdateEventHandler CompressionUpdateEvent;
		public event uzUpdateEventHandler DecompressionUpdateEvent;

		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool CompressFile(String SourceFilename, String TargetFilename);
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool DecompressFile(String SourceFilename, String TargetFilename);

		/// <summary>
		/// Copying the event into a local before the null check keeps the call from hitting null if
		/// the last subscriber leaves between the check and the call.
		/// </summary>
		protected void raise_CompressionUpdateEvent(uint ReadBytes, uint TotalByteCount, String Message, ref bool bCancel)
		{ uzUpdateEventHandler handler = CompressionUpdateEvent; if (handler != null) handler(ReadBytes, TotalByteCount, Message, ref bCancel); }
		protected void raise_DecompressionUpdateEvent(uint ReadBytes, uint TotalByteCount, String Message, ref bool bCancel)
		{ uzUpdateEventHandler handler = DecompressionUpdateEvent; if (handler != null) handler(ReadBytes, TotalByteCount, Message, ref bCancel); }

		private static uint U_PKG_MAGIC_NUMBER = 0x9E2A83C1;

		private IntPtr m_hZlibDLL;

		/// <summary>
		/// The native library handle and both function pointers start as IntPtr.Zero.
		/// </summary>
		public UCompressBase()
		{
			m_CompressFunc = IntPtr.Zero;
			m_DecompressFunc = IntPtr.Zero;
			m_hZlibDLL = IntPtr.Zero;
		}
	}

}
