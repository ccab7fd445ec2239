/*
 * Converts a file to and from one whole block: the 4-byte UZ3_MAGIC_NUMBER, the 4-byte original
 * length, then all the data compressed by Zlib in a single call. Both directions hold the whole
 * file in memory. They raise one progress event after the work is done and before the target is
 * opened, so a cancel returns false without any target being written. Failures send the target to
 * Abort and rethrow the exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace uzLib {
	/// <summary>
	/// .uz3: UZ3_MAGIC_NUMBER, the original size, then the whole file through zlib at once.
	/// </summary>
	public partial class uz3Lib
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool CompressFile(String SourceFilename, String TargetFilename)
		{
			FileStream Target = null;
			try
			{
				byte[] In;
				using (FileStream Source = File.OpenRead(SourceFilename))
				{
					CheckPackage(Source);
					In = new byte[Source.Length];
					Source.Read(In, 0, In.Length);
				}
				// Out gets headroom above the input size; for example, 100000 input bytes give a
				// 100164-byte buffer.
				byte[] Out = new byte[In.Length + In.Length / 1000 + 64];
				int Len = Zlib(true, Out, Out.Length, In, In.Length);
				bool bCancel = false;
				raise_CompressionUpdateEvent((uint)In.Length, (uint)In.Length, "Compressing " + SourceFilename, ref bCancel);
				if (bCancel)
					return false;
				Target = OpenTarget(TargetFilename);
				BinaryWriter Writer = new BinaryWriter(Target);
				Writer.Write(UZ3_MAGIC_NUMBER);
				Writer.Write((uint)In.Length);
				Writer.Write(Out, 0, Len);
				Target.Close();
				return true;
			}
			catch
			{
				Abort(Target, TargetFilename);
				throw;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool DecompressFile(String SourceFilename, String TargetFilename)
		{
			FileStream Target = null;
			try
			{
				byte[] In = File.ReadAllBytes(SourceFilename);
				// The file must hold at least the 8 header bytes, start with the magic number and
				// record a nonzero size.
				if (In.Length < 8 || BitConverter.ToUInt32(In, 0) != UZ3_MAGIC_NUMBER || BitConverter.ToUInt32(In, 4) == 0)
					throw new CompressionException(SourceFilename + " is not a valid .uz3 file");
				byte[] Out = new byte[BitConverter.ToUInt32(In, 4)];
				// Data is the file with the 8-byte header removed.
				byte[] Data = new byte[In.Length - 8];
				Array.Copy(In, 8, Data, 0, Data.Length);
				// The decompressed length must equal the stored size exactly, or the file is
				// rejected.
				if (Zlib(false, Out, Out.Length, Data, Data.Length) != Out.Length)
					throw new CompressionException(SourceFilename + " is not a valid .uz3 file: wrong size");
				bool bCancel = false;
				raise_DecompressionUpdateEvent((uint)In.Length, (uint)In.Length, "Decompressing " + SourceFilename, ref bCancel);
				if (bCancel)
					return false;
				Target = OpenTarget(TargetFilename);
				Target.Write(Out, 0, Out.Length);
				Target.Close();
				return true;
			}
			catch
			{
				Abort(Target, TargetFilename);
				throw;
			}
		}
	}
}
