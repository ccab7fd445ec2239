/*
 * Compresses and restores .uz files entirely in memory. The whole source is read and passed
 * through a fixed list of byte-array codecs chosen by the signature, and only then written after
 * the header. Encoding runs RLE, a block-wise Burrows-Wheeler transform built on a prefix-doubling
 * suffix sort, move-to-front, an optional second RLE, and a Huffman coder that stores its own
 * tree; decoding runs the inverses in reverse order. RunChain reports each step through
 * CallUzUpdateEvent, lets a handler cancel between steps, and passes every failure or cancel to
 * Abort with the open target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace uzLib {

	/// <summary>
	/// .uz: the signature, the original file name, then the data through the codec chain
	/// RLE, BWT, MTF, [RLE for 5678,] Huffman.
	/// </summary>
	public partial class uz1Lib
	{
		/// <summary>
		/// Each stage takes a whole buffer and returns a new one, so the stages chain in whatever
		/// order the signature asks for.
		/// </summary>
		private delegate byte[] Codec(byte[] Data);

		/// <summary>
		/// A run of at least 5 equal bytes is written as 5 copies followed by its length byte.
		/// </summary>
		private const int RLE_LEAD = 5;
		/// <summary>
		/// Each BWT block holds 0x40000 (262144) bytes and is sorted on its own.
		/// </summary>
		private const int BWT_BLOCK_SIZE = 0x40000;

		[return: MarshalAs(UnmanagedType.U1)]
		public bool CompressFile(String SourceFilename, String TargetFilename, EMUz1Signature Signature)
		{
			m_bInCompressionMode = true;
			byte[] Data = File.ReadAllBytes(SourceFilename);
			MemoryStream Header = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(Header);
			Writer.Write((int)Signature);
			WriteName(Writer, Path.GetFileName(SourceFilename));
			// Only signature 5678 adds a second RLE after MTF.
			Codec[] Chain = Signature == EMUz1Signature.UMSIG_5678
				? new Codec[] { EncodeRLE, EncodeBWT, EncodeMTF, EncodeRLE, EncodeHuffman }
				: new Codec[] { EncodeRLE, EncodeBWT, EncodeMTF, EncodeHuffman };
			// The header is held back and written only after the last codec.
			return RunChain(Header.ToArray(), Data, Chain, TargetFilename);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool DecompressFile(String SourceFilename, String TargetFilename)
		{
			m_bInCompressionMode = false;
			BinaryReader Reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(SourceFilename)));
			int Signature = Reader.ReadInt32();
			if (Signature != (int)EMUz1Signature.UMSIG_UT99 && Signature != (int)EMUz1Signature.UMSIG_5678)
				throw new CompressionException(SourceFilename + " has an unknown signature: " + Signature);
			// The stored name is skipped: the caller names the target.
			int NameCount = ReadCompactIndex(Reader);
			// A negative count means UTF-16 text, two bytes per character. For example, 11 skips
			// the 11 bytes of "DM-Foo.unr" and its NUL.
			Reader.ReadBytes(NameCount < 0 ? -NameCount * 2 : NameCount);
			byte[] Data = Reader.ReadBytes((int)(Reader.BaseStream.Length - Reader.BaseStream.Position));
			// The decoders undo the encoders in reverse order.
			Codec[] Chain = Signature == (int)EMUz1Signature.UMSIG_5678
				? new Codec[] { DecodeHuffman, DecodeRLE, DecodeMTF, DecodeBWT, DecodeRLE }
				: new Codec[] { DecodeHuffman, DecodeMTF, DecodeBWT, DecodeRLE };
			return RunChain(new byte[0], Data, Chain, TargetFilename);
		}

		/// <summary>
		/// Reports each step before it runs; the target gets the header and the chain's output.
		/// </summary>
		private bool RunChain(byte[] Header, byte[] Data, Codec[] Chain, String TargetFilename)
		{
			FileStream Target = null;
			try
			{
				// The target is opened before any work, so a path that cannot be opened fails
				// before the codecs run.
				Target = OpenTarget(TargetFilename);
				bool bCancel = false;
				for (int i = 0; i < Chain.Length; i++)
				{
					// Reports i steps done out of Chain.Length, with a message such as "(2/4)
					// EncodeBWT" built from the codec's method name.
					CallUzUpdateEvent((uint)i, (uint)Chain.Length, "(" + (i + 1) + "/" + Chain.Length + ") " + Chain[i].Method.Name, ref bCancel);
					// A handler that sets bCancel stops the chain before the announced step runs,
					// and Abort's result is returned.
					if (bCancel)
						return Abort(Target, TargetFilename);
					Data = Chain[i](Data);
				}
				// Nothing reaches the target until every step has succeeded.
				Target.Write(Header, 0, Header.Length);
				Target.Write(Data, 0, Data.Length);
				Target.Close();
				return true;
			}
			catch
			{
				// Any exception from opening, a codec or writing goes through Abort and is
				// rethrown unchanged.
				Abort(Target, TargetFilename);
				throw;
			}
		}

		/// <summary>
		/// Reads an Unreal compact index: sign and 6 bits in the first byte, then 7 bits a byte.
		/// </summary>
		public static int ReadCompactIndex(BinaryReader Reader)
		{
			byte B = Reader.ReadByte();
			int Value = B & 0x3F;
			bool bNegative = (B & 0x80) != 0;
			// The first byte's continue flag is 0x40, and later bytes use 0x80. Keeping Shift
			// below 32 caps the read at five bytes. Example: bytes 0x64 0x01 give 0x24 | 1 << 6 =
			// 100.
			for (int Shift = 6; (B & (Shift == 6 ? 0x40 : 0x80)) != 0 && Shift < 32; Shift += 7)
			{
				B = Reader.ReadByte();
				Value |= (B & 0x7F) << Shift;
			}
			return bNegative ? -Value : Value;
		}

		private static void WriteCompactIndex(BinaryWriter Writer, int Value)
		{
			int Magnitude = Math.Abs(Value);
			// The first byte holds the sign in 0x80, sets 0x40 if more bytes follow, and keeps the
			// low 6 bits of the magnitude. For example, 100 writes 0x64 then 0x01.
			byte B = (byte)((Value < 0 ? 0x80 : 0) | (Magnitude >= 0x40 ? 0x40 : 0) | (Magnitude & 0x3F));
			Writer.Write(B);
			for (Magnitude >>= 6; Magnitude != 0; Magnitude >>= 7)
				Writer.Write((byte)((Magnitude >= 0x80 ? 0x80 : 0) | (Magnitude & 0x7F)));
		}

		/// <summary>
		/// Plain ASCII names are written as ANSI; others as UTF-16, with a negative count.
		/// </summary>
		private static void WriteName(BinaryWriter Writer, String Name)
		{
			bool bAnsi = true;
			// A single character of 128 or above switches the whole name to UTF-16.
			foreach (char C in Name)
				bAnsi &= C < 128;
			WriteCompactIndex(Writer, bAnsi ? Name.Length + 1 : -(Name.Length + 1));
			Writer.Write((bAnsi ? Encoding.ASCII : Encoding.Unicode).GetBytes(Name + "\0"));
		}

		private static byte[] EncodeRLE(byte[] Data)
		{
			MemoryStream Out = new MemoryStream();
			byte Value = 0;
			int Count = 0;
			foreach (byte B in Data)
			{
				// Value and Count start at 0, so a leading zero byte extends the empty run, and a
				// leading other byte flushes a run of 0, which writes nothing. Runs stop at 255 so
				// the length fits in one byte.
				if (B != Value || Count == 255)
				{
					EmitRun(Out, Value, Count);
					Value = B;
					Count = 0;
				}
				Count++;
			}
			EmitRun(Out, Value, Count);
			return Out.ToArray();
		}

		private static void EmitRun(MemoryStream Out, byte Value, int Count)
		{
			// Writes up to five copies, then the length only when the run reached five: 7 'A's
			// become AAAAA 07, 3 become AAA, exactly 5 become AAAAA 05.
			for (int i = Math.Min(Count, RLE_LEAD); i > 0; i--)
				Out.WriteByte(Value);
			if (Count >= RLE_LEAD)
				Out.WriteByte((byte)Count);
		}

		private static byte[] DecodeRLE(byte[] Data)
		{
			MemoryStream Out = new MemoryStream();
			byte Value = 0;
			int Count = 0;
			for (int i = 0; i < Data.Length; i++)
			{
				byte B = Data[i];
				Out.WriteByte(B);
				// Counts the equal bytes written in a row; the fifth one means the next byte is
				// the run's total length.
				Count = B == Value ? Count + 1 : 1;
				Value = B;
				if (Count == RLE_LEAD)
				{
					// The length byte is consumed by ++i so it is never taken as data, and total
					// minus 5 more copies are added.
					for (int More = Data[++i] - RLE_LEAD; More > 0; More--)
						Out.WriteByte(B);
					// Resetting the count lets a following equal byte start a new run, which
					// matches the encoder's split at 255.
					Count = 0;
				}
			}
			return Out.ToArray();
		}

		private static byte[] EncodeMTF(byte[] Data)
		{
			return MoveToFront(Data, true);
		}

		private static byte[] DecodeMTF(byte[] Data)
		{
			return MoveToFront(Data, false);
		}

		private static byte[] MoveToFront(byte[] Data, bool bEncode)
		{
			byte[] List = new byte[256], Out = new byte[Data.Length];
			for (int i = 0; i < 256; i++)
				List[i] = (byte)i;
			for (int i = 0; i < Data.Length; i++)
			{
				// Encoding emits the byte's current position, and decoding reads a position and
				// emits the byte found there. Both then move that byte to the front, so "bbb"
				// encodes to 98, 0, 0.
				int Index = bEncode ? Array.IndexOf(List, Data[i]) : Data[i];
				byte Value = List[Index];
				Out[i] = bEncode ? (byte)Index : Value;
				Array.Copy(List, 0, List, 1, Index);
				List[0] = Value;
			}
			return Out;
		}

		private static byte[] EncodeBWT(byte[] Data)
		{
			MemoryStream Out = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(Out);
			for (int Start = 0; Start < Data.Length; Start += BWT_BLOCK_SIZE)
			{
				int Length = Math.Min(BWT_BLOCK_SIZE, Data.Length - Start);
				int[] Rows = SortSuffixes(Data, Start, Length);
				int First = 0, Last = 0;
				// First is the row of the suffix starting at 1: its last-column byte is the
				// block's first byte, and decoding starts there. Last is the row of the whole
				// block, whose last column stands for the end marker.
				for (int i = 0; i <= Length; i++)
				{
					if (Rows[i] == 1)
						First = i;
					else if (Rows[i] == 0)
						Last = i;
				}
				// Each block is written as three int32s followed by Length + 1 last-column bytes.
				// Example "aa": rows 0, 1, 2, First 1, Last 0, bytes 'a' 'a' 'a'.
				Writer.Write(Length);
				Writer.Write(First);
				Writer.Write(Last);
				// The row of suffix 0 has no previous byte, so Data[Start] fills its slot, and
				// Last tells the decoder to treat that slot as the marker.
				for (int i = 0; i <= Length; i++)
					Writer.Write(Data[Start + (Rows[i] > 0 ? Rows[i] - 1 : 0)]);
			}
			return Out.ToArray();
		}

		/// <summary>
		/// Sorts the positions 0..Length of a block by prefix doubling with counting sorts; the end
		/// of the block is a symbol above every byte, so a shorter suffix sorts after a longer one.
		/// </summary>
		private static int[] SortSuffixes(byte[] Data, int Start, int Length)
		{
			int N = Length + 1;
			int[] Rows = new int[N], Rank = new int[N], NewRank = new int[N], Order = new int[N];
			// After the first pass, ranks run up to N - 1, so the counts need max(257, N) slots.
			int[] Count = new int[Math.Max(257, N)];
			for (int i = 0; i < N; i++)
				Rank[i] = i < Length ? Data[Start + i] : 256;
			int Classes = 257;
			for (int Step = 0; ; Step = Step == 0 ? 1 : Step * 2)
			{
				// Order the positions by their second key (the rank Step bytes on), then stable-sort
				// that order by the first key.
				int k = 0;
				// Positions within Step of the end have no second key, which counts as the
				// smallest, so they go first.
				for (int i = N - Step; i < N && Step > 0; i++)
					Order[k++] = i;
				if (Step == 0)
					for (int i = 0; i < N; i++)
						Order[k++] = i;
				else
					for (int i = 0; i < N; i++)
						if (Rows[i] >= Step)
							Order[k++] = Rows[i] - Step;
				Array.Clear(Count, 0, Classes);
				for (int i = 0; i < N; i++)
					Count[Rank[i]]++;
				for (int i = 1; i < Classes; i++)
					Count[i] += Count[i - 1];
				// Walking Order backwards with decremented counts keeps the sort stable.
				for (int i = N - 1; i >= 0; i--)
					Rows[--Count[Rank[Order[i]]]] = Order[i];
				NewRank[Rows[0]] = 0;
				Classes = 1;
				for (int i = 1; i < N; i++)
				{
					int A = Rows[i - 1], B = Rows[i];
					// A new class starts when either the first rank or the rank Step further on
					// differs, with -1 standing for a position past the end.
					if (Rank[A] != Rank[B] || (Step > 0 && (A + Step < N ? Rank[A + Step] : -1) != (B + Step < N ? Rank[B + Step] : -1)))
						Classes++;
					NewRank[B] = Classes - 1;
				}
				int[] Swap = Rank;
				Rank = NewRank;
				NewRank = Swap;
				// The end symbol is unique, so all suffixes differ and the classes reach N after
				// about log2 N doublings. For "aa", the first pass leaves classes {0,1} and {2}.
				// Step 1 splits 0 from 1 because Rank[1] differs from Rank[2], giving rows 0, 1,
				// 2.
				if (Classes == N)
					return Rows;
			}
		}

		private static byte[] DecodeBWT(byte[] Data)
		{
			BinaryReader Reader = new BinaryReader(new MemoryStream(Data));
			MemoryStream Out = new MemoryStream();
			while (Reader.BaseStream.Position < Data.Length)
			{
				int Length = Reader.ReadInt32(), First = Reader.ReadInt32(), Last = Reader.ReadInt32();
				byte[] Column = Reader.ReadBytes(Length + 1);
				int[] Count = new int[257], Next = new int[Length + 1];
				// The Last row counts as symbol 256, so it sorts after every byte, as the end
				// position did.
				for (int i = 0; i <= Length; i++)
					Count[i == Last ? 256 : Column[i]]++;
				for (int i = 0, Sum = 0; i < 257; i++)
				{
					int C = Count[i];
					Count[i] = Sum;
					Sum += C;
				}
				// Next links each row to the row of the following suffix, because equal symbols
				// keep the same order in both columns.
				for (int i = 0; i <= Length; i++)
					Next[Count[i == Last ? 256 : Column[i]]++] = i;
				// Starting at First emits the block's bytes in order: for "aa", row 1 and then row
				// 2.
				for (int i = First, j = 0; j < Length; i = Next[i], j++)
					Out.WriteByte(Column[i]);
			}
			return Out.ToArray();
		}

		private class HuffmanNode
		{
			public int Count;
			public byte Value;
			public HuffmanNode Child0, Child1;
		}

		private static byte[] EncodeHuffman(byte[] Data)
		{
			int[] Counts = new int[256];
			foreach (byte B in Data)
				Counts[B]++;
			List<HuffmanNode> Nodes = new List<HuffmanNode>();
			for (int i = 0; i < 256; i++)
				if (Counts[i] > 0)
					Nodes.Add(new HuffmanNode { Count = Counts[i], Value = (byte)i });
			// Empty input still gets a one-leaf tree.
			if (Nodes.Count == 0)
				Nodes.Add(new HuffmanNode());
			while (Nodes.Count > 1)
			{
				// Sorting by falling count leaves the two rarest nodes last, and those are merged.
				// The tree is stored in the output, so the unstable order of equal counts cannot
				// break decoding.
				Nodes.Sort((A, B) => B.Count.CompareTo(A.Count));
				HuffmanNode Node = new HuffmanNode { Child0 = Nodes[Nodes.Count - 2], Child1 = Nodes[Nodes.Count - 1] };
				Node.Count = Node.Child0.Count + Node.Child1.Count;
				Nodes.RemoveRange(Nodes.Count - 2, 2);
				Nodes.Add(Node);
			}
			List<bool> Bits = new List<bool>();
			bool[][] Codes = new bool[256][];
			WriteTree(Nodes[0], Bits, new List<bool>(), Codes);
			foreach (byte B in Data)
				Bits.AddRange(Codes[B]);
			// The output is four bytes of original length, then the tree and the codes packed
			// least significant bit first. With one distinct byte, the root is a leaf with an
			// empty code, so an input of 1000 zeros takes only the 9 tree bits: 4 + 2 bytes.
			byte[] Out = new byte[4 + (Bits.Count + 7) / 8];
			BitConverter.GetBytes(Data.Length).CopyTo(Out, 0);
			for (int i = 0; i < Bits.Count; i++)
				if (Bits[i])
					Out[4 + (i >> 3)] |= (byte)(1 << (i & 7));
			return Out;
		}

		/// <summary>
		/// Writes the tree depth first and notes each leaf's path from the root.
		/// </summary>
		private static void WriteTree(HuffmanNode Node, List<bool> Bits, List<bool> Path, bool[][] Codes)
		{
			// Writes 1 for an inner node, or 0 for a leaf followed by its 8 value bits, low bit
			// first.
			Bits.Add(Node.Child0 != null);
			if (Node.Child0 == null)
			{
				for (int i = 0; i < 8; i++)
					Bits.Add((Node.Value & (1 << i)) != 0);
				Codes[Node.Value] = Path.ToArray();
				return;
			}
			Path.Add(false);
			WriteTree(Node.Child0, Bits, Path, Codes);
			// Child0 paths end in false and Child1 paths in true; the path is restored before
			// returning.
			Path[Path.Count - 1] = true;
			WriteTree(Node.Child1, Bits, Path, Codes);
			Path.RemoveAt(Path.Count - 1);
		}

		private static byte[] DecodeHuffman(byte[] Data)
		{
			byte[] Out = new byte[BitConverter.ToInt32(Data, 0)];
			// Starting at bit 32 skips the four length bytes.
			int Bit = 32;
			HuffmanNode Root = ReadTree(Data, ref Bit);
			for (int i = 0; i < Out.Length; i++)
			{
				HuffmanNode Node = Root;
				// A one-leaf tree reads no bits, so every output byte is that leaf's value.
				while (Node.Child0 != null)
					Node = ReadBit(Data, ref Bit) ? Node.Child1 : Node.Child0;
				Out[i] = Node.Value;
			}
			return Out;
		}

		private static HuffmanNode ReadTree(byte[] Data, ref int Bit)
		{
			HuffmanNode Node = new HuffmanNode();
			if (ReadBit(Data, ref Bit))
			{
				Node.Child0 = ReadTree(Data, ref Bit);
				Node.Child1 = ReadTree(Data, ref Bit);
			}
			else
				for (int i = 0; i < 8; i++)
					if (ReadBit(Data, ref Bit))
						Node.Value |= (byte)(1 << i);
			return Node;
		}

		private static bool ReadBit(byte[] Data, ref int Bit)
		{
			// Bit i sits in byte i >> 3 at position i & 7, the same order EncodeHuffman writes.
			bool bSet = (Data[Bit >> 3] & (1 << (Bit & 7))) != 0;
			Bit++;
			return bSet;
		}
	}
}
