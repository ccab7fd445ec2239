using System;
using System.IO;
using System.Runtime.InteropServices;

namespace uzLib {

	public abstract partial class UCompressBase
	{
		/// <summary>
		/// zlib's compress() and uncompress() share this form. uLong is 32 bits in zlib1.dll and
		/// pointer-sized on 64-bit Linux; a UIntPtr holds either, as the low bytes come first.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int ZlibFunc(byte[] Dest, ref UIntPtr DestLen, byte[] Source, UIntPtr SourceLen);

		private IntPtr m_CompressFunc;
		private IntPtr m_DecompressFunc;

		[DllImport("kernel32", SetLastError = true)]
		private static extern IntPtr LoadLibrary(String FileName);
		[DllImport("kernel32", CharSet = CharSet.Ansi)]
		private static extern IntPtr GetProcAddress(IntPtr Module, String ProcName);
		[DllImport("libdl.so.2")]
		private static extern IntPtr dlopen(String FileName, int Flags);
		[DllImport("libdl.so.2")]
		private static extern IntPtr dlsym(IntPtr Handle, String Symbol);

		private static bool IsWindows
		{ get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

		/// <summary>
		/// Loads zlib the first time it is needed; the handle and both functions are kept.
		/// </summary>
		private void LoadZlib()
		{
			if (m_hZlibDLL != IntPtr.Zero)
				return;
			String Library = IsWindows ? "zlib1.dll" : "libz.so.1";
			IntPtr Handle = IsWindows ? LoadLibrary(Library) : dlopen(Library, 2 /* RTLD_NOW */);
			if (Handle == IntPtr.Zero)
				throw new LoadLibraryException("Cannot load " + Library);
			m_CompressFunc = IsWindows ? GetProcAddress(Handle, "compress") : dlsym(Handle, "compress");
			m_DecompressFunc = IsWindows ? GetProcAddress(Handle, "uncompress") : dlsym(Handle, "uncompress");
			if (m_CompressFunc == IntPtr.Zero || m_DecompressFunc == IntPtr.Zero)
				throw new LoadLibraryException(Library + " lacks compress or uncompress");
			m_hZlibDLL = Handle;
		}

		/// <summary>
		/// Runs compress (or uncompress) on SourceLen bytes into Dest and returns the length written.
		/// </summary>
		protected int Zlib(bool bCompress, byte[] Dest, int DestLen, byte[] Source, int SourceLen)
		{
			LoadZlib();
			ZlibFunc Func = (ZlibFunc)Marshal.GetDelegateForFunctionPointer(bCompress ? m_CompressFunc : m_DecompressFunc, typeof(ZlibFunc));
			UIntPtr Len = (UIntPtr)(uint)DestLen;
			int Result = Func(Dest, ref Len, Source, (UIntPtr)(uint)SourceLen);
			if (Result != 0)
				throw new CompressionException(Result);
			return (int)Len.ToUInt32();
		}

		/// <summary>
		/// .uz2 and .uz3 only pack Unreal packages.
		/// </summary>
		protected static void CheckPackage(FileStream Source)
		{
			byte[] Tag = new byte[4];
			if (Source.Read(Tag, 0, 4) != 4 || BitConverter.ToUInt32(Tag, 0) != U_PKG_MAGIC_NUMBER)
				throw new CompressionException(Source.Name + " is not an Unreal package");
			Source.Position = 0;
		}

		/// <summary>
		/// Creates the target's folder, then the target itself.
		/// </summary>
		protected static FileStream OpenTarget(String TargetFilename)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(TargetFilename)));
			return new FileStream(TargetFilename, FileMode.Create, FileAccess.Write);
		}

		/// <summary>
		/// Closes and deletes a half-written target; false is what a cancelled call returns.
		/// </summary>
		protected static bool Abort(FileStream Target, String TargetFilename)
		{
			if (Target != null)
			{
				Target.Close();
				File.Delete(TargetFilename);
			}
			return false;
		}
	}

}
