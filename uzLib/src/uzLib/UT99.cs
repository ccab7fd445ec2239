/*
 * Supports the first UZ format, which comes in two signature variants. The parameterless-signature
 * CompressFile on uz1Lib is marked Obsolete as an error and always throws. The two subclasses
 * override it and pass their fixed signature to the three-argument overload. Progress reports are
 * routed by a mode flag to either the compression or the decompression event.
 */
using System;
using System.Runtime.InteropServices;

namespace uzLib {

	/// <summary>
	/// Each value is handed to the three-argument CompressFile as the signature to write.
	/// </summary>
	public enum EMUz1Signature : int
	{
		UMSIG_5678 = 5678,
		UMSIG_UT99 = 1234,
	}

	public partial class uz1Lib : UCompressBase
	{
		/// <summary>
		/// Chooses which event CallUzUpdateEvent raises; while it stays false, reports go to
		/// DecompressionUpdateEvent.
		/// </summary>
		private bool m_bInCompressionMode;

		public uz1Lib()
		{
			m_bInCompressionMode = false;
		}

		/// <summary>
		/// The true argument makes any compiled call through the uz1Lib type an error. Calls
		/// through the subclass types still compile, because their overrides carry no such
		/// attribute.
		/// </summary>
		[Obsolete("Use the overloaded method (which accepts a version) or the uz1Lib_UT99/uz1Lib_5678 classes.", true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool CompressFile(String src, String dst)
		{
			throw new NotImplementedException("Use the overloaded method (which accepts a version) or the uz1Lib_UT99/uz1Lib_5678 classes.");
		}

		/// <summary>
		/// A single progress entry point that forwards the same arguments, including the cancel
		/// flag, to whichever event matches the current mode.
		/// </summary>
		internal void CallUzUpdateEvent(uint CurStatus, uint CompletedStatus, String Message, ref bool bCancel)
		{ if (m_bInCompressionMode) raise_CompressionUpdateEvent(CurStatus, CompletedStatus, Message, ref bCancel);
		else raise_DecompressionUpdateEvent(CurStatus, CompletedStatus, Message, ref bCancel); }
	}

	public class uz1Lib_UT99 : uz1Lib
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool CompressFile(String SourceFilename, String TargetFilename)
		{ return CompressFile(SourceFilename, TargetFilename, EMUz1Signature.UMSIG_UT99); }
	}

	public class uz1Lib_5678 : uz1Lib
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool CompressFile(String SourceFilename, String TargetFilename)
		{ return CompressFile(SourceFilename, TargetFilename, EMUz1Signature.UMSIG_5678); }
	}
}
