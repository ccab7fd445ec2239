/*
 * Round-trips files through the UZ helpers and the uz1Lib codecs. The tests check the file
 * headers, the refusal of bad input, cancellation through the update events, and that no target is
 * left behind when a run fails or is cancelled. Samples are deterministic: a fixed random seed, a
 * repetitive first half, and the first 40 bytes of a synthetic package so the .uz2 and .uz3 paths
 * accept them.
 */
using System;
using System.Diagnostics;
using System.IO;
using uzLib;
using Xunit;

public class UzTests
{
    private readonly string dir = Helpers.TempDir();

    /// <summary>Over one BWT block, with long runs (the BWT sort's worst case) and random parts.</summary>
    private string Sample(string name, int size)
    {
        byte[] data = new byte[size];
        // Seed 7 makes every sample of a given size identical across runs.
        new Random(7).NextBytes(data);
        for (int i = 0; i < size / 2; i++)
            data[i] = (byte)(i % 3 == 0 ? 'A' : 0);
        // Copies the first 40 bytes of a built package over the start, so the data begins like a
        // package.
        Array.Copy(Helpers.Package(), data, 40);
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, data);
        return path;
    }

    [Fact]
    public void Uz1RoundTripsBothSignaturesQuickly()
    {
        // 1 MiB spans four BWT blocks of 0x40000 bytes.
        string src = Sample("DM-Foo.unr", 1 << 20);
        Stopwatch watch = Stopwatch.StartNew();
        Assert.True(UZ.CompressUZ1(src, Path.Combine(dir, "a.uz")));
        Assert.True(watch.Elapsed.TotalSeconds < 30);
        Assert.True(new uz1Lib_5678().CompressFile(src, Path.Combine(dir, "b.uz")));
        byte[] a = File.ReadAllBytes(Path.Combine(dir, "a.uz")), b = File.ReadAllBytes(Path.Combine(dir, "b.uz"));
        // UZ.CompressUZ1 writes signature 1234, and uz1Lib_5678 writes 5678.
        Assert.Equal(1234, BitConverter.ToInt32(a, 0));
        Assert.Equal(5678, BitConverter.ToInt32(b, 0));
        // 11 is the one-byte compact index for the name length: ten characters plus the NUL.
        Assert.Equal(11, a[4]);
        Assert.Equal("DM-Foo.unr\0", System.Text.Encoding.ASCII.GetString(a, 5, 11));
        // The 5678 chain has an extra RLE step, so the bytes differ, yet both decode to the
        // source.
        Assert.NotEqual(a, b);
        foreach (string uz in new[] { "a.uz", "b.uz" })
        {
            Assert.True(UZ.DecompressUZ1(Path.Combine(dir, uz), Path.Combine(dir, uz + ".out")));
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(Path.Combine(dir, uz + ".out")));
        }
    }

    [Fact]
    public void Uz1RoundTripsEmptyAndOneValueFiles()
    {
        // The inputs are an empty file and 1000 equal zero bytes, which RLE splits into runs of at
        // most 255.
        foreach (byte[] data in new[] { new byte[0], new byte[1000] })
        {
            File.WriteAllBytes(Path.Combine(dir, "x"), data);
            Assert.True(UZ.CompressUZ1(Path.Combine(dir, "x"), Path.Combine(dir, "x.uz")));
            Assert.True(UZ.DecompressUZ1(Path.Combine(dir, "x.uz"), Path.Combine(dir, "x.out")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "x.out")));
        }
    }

    [Fact]
    public void Uz1RefusesAnotherSignatureAndLeavesNoTarget()
    {
        string src = Sample("DM-Foo.unr", 5000);
        UZ.CompressUZ1(src, Path.Combine(dir, "a.uz"));
        byte[] uz = File.ReadAllBytes(Path.Combine(dir, "a.uz"));
        // 4321 is neither accepted signature, so decompression throws before a target is opened.
        BitConverter.GetBytes(4321).CopyTo(uz, 0);
        File.WriteAllBytes(Path.Combine(dir, "bad.uz"), uz);
        Assert.Throws<CompressionException>(() => UZ.DecompressUZ1(Path.Combine(dir, "bad.uz"), Path.Combine(dir, "out")));
        Assert.False(File.Exists(Path.Combine(dir, "out")));
    }

    [Fact]
    public void CancellingFromTheEventReturnsFalseAndLeavesNoTarget()
    {
        string src = Sample("DM-Foo.unr", 100000);
        string steps = "";
        // Cancels when the second step, the BWT, is announced; the first step's message must
        // already have been seen.
        uzUpdateEventHandler cancelAtBwt = (uint done, uint total, string message, ref bool bCancel) => { steps += message; bCancel = message.StartsWith("(2/4)"); };
        // UE2 compression is cancelled at its very first event.
        uzUpdateEventHandler cancelAll = (uint done, uint total, string message, ref bool bCancel) => bCancel = true;
        UZ.UT99.CompressionUpdateEvent += cancelAtBwt;
        try { Assert.False(UZ.CompressUZ1(src, Path.Combine(dir, "a.uz"))); }
        finally { UZ.UT99.CompressionUpdateEvent -= cancelAtBwt; }
        Assert.Contains("(1/4)", steps);
        Assert.False(File.Exists(Path.Combine(dir, "a.uz")));

        UZ.UE2.CompressionUpdateEvent += cancelAll;
        try { Assert.False(UZ.CompressUZ2(src, Path.Combine(dir, "a.uz2"))); }
        finally { UZ.UE2.CompressionUpdateEvent -= cancelAll; }
        Assert.False(File.Exists(Path.Combine(dir, "a.uz2")));
    }

    [Fact]
    public void Uz2AndUz3RoundTripPackagesOfSeveralChunks()
    {
        string src = Sample("DM-Foo.ut2", 100000);
        uint last = 0, total = 0;
        uzUpdateEventHandler progress = (uint done, uint all, string message, ref bool cancel) => { last = done; total = all; };
        UZ.UE2.CompressionUpdateEvent += progress;
        // The folder sub does not exist yet, and the call still succeeds.
        try { Assert.True(UZ.CompressUZ2(src, Path.Combine(dir, "sub", "a.uz2"))); }
        finally { UZ.UE2.CompressionUpdateEvent -= progress; }
        // The last event reports all 100000 bytes done out of 100000.
        Assert.Equal(100000u, last);
        Assert.Equal(100000u, total);
        Assert.True(UZ.DecompressUZ2(Path.Combine(dir, "sub", "a.uz2"), Path.Combine(dir, "a.out")));
        Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(Path.Combine(dir, "a.out")));

        Assert.True(UZ.CompressUZ3(src, Path.Combine(dir, "a.uz3")));
        // A .uz3 file starts with 5678.
        Assert.Equal(5678u, BitConverter.ToUInt32(File.ReadAllBytes(Path.Combine(dir, "a.uz3")), 0));
        Assert.True(UZ.DecompressUZ3(Path.Combine(dir, "a.uz3"), Path.Combine(dir, "b.out")));
        Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(Path.Combine(dir, "b.out")));
    }

    [Fact]
    public void Uz2AndUz3RefuseNonPackagesDamagedFilesAndNonUz3()
    {
        string text = Path.Combine(dir, "readme.txt");
        File.WriteAllText(text, "not a package");
        // A text file is refused as input to .uz2 and .uz3 compression and as .uz3 input to
        // decompression.
        Assert.Throws<CompressionException>(() => UZ.CompressUZ2(text, Path.Combine(dir, "t.uz2")));
        Assert.Throws<CompressionException>(() => UZ.CompressUZ3(text, Path.Combine(dir, "t.uz3")));
        Assert.Throws<CompressionException>(() => UZ.DecompressUZ3(text, Path.Combine(dir, "t3.out")));

        string src = Sample("DM-Foo.ut2", 70000);
        UZ.CompressUZ2(src, Path.Combine(dir, "a.uz2"));
        byte[] good = File.ReadAllBytes(Path.Combine(dir, "a.uz2"));
        // Three damaged copies are made: the last 10 bytes cut off, the first 32-bit field set to
        // 40000, and the second set to 1000.
        byte[] shortChunk = new byte[good.Length - 10], badSize = (byte[])good.Clone(), longerChunk = (byte[])good.Clone();
        Array.Copy(good, shortChunk, shortChunk.Length);
        BitConverter.GetBytes(40000u).CopyTo(badSize, 0);
        BitConverter.GetBytes(1000u).CopyTo(longerChunk, 4);
        foreach (byte[] damaged in new[] { shortChunk, badSize, longerChunk })
        {
            File.WriteAllBytes(Path.Combine(dir, "d.uz2"), damaged);
            Assert.Throws<CompressionException>(() => UZ.DecompressUZ2(Path.Combine(dir, "d.uz2"), Path.Combine(dir, "d.out")));
        }
        // No failing call leaves its target behind.
        foreach (string target in new[] { "t.uz2", "t.uz3", "t3.out", "d.out" })
            Assert.False(File.Exists(Path.Combine(dir, target)));
    }
}
