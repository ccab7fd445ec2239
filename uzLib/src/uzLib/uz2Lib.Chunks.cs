/*
 * Compresses a file into a run of chunks and turns such a file back into the original bytes. Each
 * chunk is written as the compressed length, then the source byte count, both as 4-byte uints,
 * then the compressed bytes. Both methods read the source, write the target, and raise a progress
 * event after every chunk; the handler can set bCancel to stop. On cancel or on any exception the
 * partly written target goes to Abort, exceptions are rethrown, and the source is always closed in
 * finally.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace uzLib {
	/// <summary>
	/// .uz2: chunks of at most UNCOMPR_BLOCK_SIZE source bytes, each behind its compressed and
	/// uncompressed sizes.
	/// </summary>
	public partial class uz2Lib
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool CompressFile(String SourceFilename, String TargetFilename)
		{
			// Target starts null so the catch can still hand it to Abort if the failure comes
			// before OpenTarget.
			FileStream Source = File.OpenRead(SourceFilename), Target = null;
			try
			{
				// CheckPackage runs before OpenTarget, so a rejected source never reaches the
				// point where the target is opened.
				CheckPackage(Source);
				Target = OpenTarget(TargetFilename);
				BinaryWriter Writer = new BinaryWriter(Target);
				byte[] In = new byte[UNCOMPR_BLOCK_SIZE], Out = new byte[COMPR_BLOCK_SIZE];
				uint Done = 0, Total = (uint)Source.Length;
				bool bCancel = false;
				int Read;
				while ((Read = Source.Read(In, 0, In.Length)) > 0)
				{
					int Len = Zlib(true, Out, Out.Length, In, Read);
					// Example: a 10-byte read that compresses to 18 bytes writes 18, then 10, then
					// the 18 bytes.
					Writer.Write((uint)Len);
					Writer.Write((uint)Read);
					Writer.Write(Out, 0, Len);
					Done += (uint)Read;
					raise_CompressionUpdateEvent(Done, Total, "Compressing " + SourceFilename, ref bCancel);
					if (bCancel)
						return Abort(Target, TargetFilename);
				}
				Target.Close();
				return true;
			}
			catch
			{
				Abort(Target, TargetFilename);
				throw;
			}
			finally
			{
				Source.Close();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool DecompressFile(String SourceFilename, String TargetFilename)
		{
			FileStream Source = File.OpenRead(SourceFilename), Target = null;
			try
			{
				Target = OpenTarget(TargetFilename);
				BinaryReader Reader = new BinaryReader(Source);
				byte[] In = new byte[COMPR_BLOCK_SIZE], Out = new byte[UNCOMPR_BLOCK_SIZE];
				uint Total = (uint)Source.Length;
				bool bCancel = false;
				// The loop ends cleanly only when the last chunk ends exactly at the end of the
				// file.
				while (Source.Position < Source.Length)
				{
					// The header is two 4-byte uints, so fewer than 8 remaining bytes cannot hold
					// one.
					if (Source.Length - Source.Position < 8)
						throw new CompressionException(SourceFilename + " is damaged: short chunk header");
					uint CompressedSize = Reader.ReadUInt32(), UncompressedSize = Reader.ReadUInt32();
					// Zero sizes are refused because compression writes a chunk only when Read
					// returned more than zero bytes. The upper bounds keep both sizes within the
					// In and Out buffers.
					if (CompressedSize == 0 || CompressedSize > COMPR_BLOCK_SIZE || UncompressedSize == 0 || UncompressedSize > UNCOMPR_BLOCK_SIZE)
						throw new CompressionException(SourceFilename + " is damaged: bad chunk sizes");
					if (Reader.Read(In, 0, (int)CompressedSize) != CompressedSize)
						throw new CompressionException(SourceFilename + " is damaged: short chunk");
					if (Zlib(false, Out, (int)UncompressedSize, In, (int)CompressedSize) != UncompressedSize)
						throw new CompressionException(SourceFilename + " is damaged: chunk of another length");
					Target.Write(Out, 0, (int)UncompressedSize);
					// Progress here counts compressed bytes consumed, while compression counts
					// source bytes read.
					raise_DecompressionUpdateEvent((uint)Source.Position, Total, "Decompressing " + SourceFilename, ref bCancel);
					if (bCancel)
						return Abort(Target, TargetFilename);
				}
				Target.Close();
				return true;
			}
			catch
			{
				Abort(Target, TargetFilename);
				throw;
			}
			finally
			{
				Source.Close();
			}
		}
	}
}
