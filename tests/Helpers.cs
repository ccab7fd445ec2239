/*
 * Shared plumbing for the tests: fresh temp folders, a builder of minimal Unreal packages, one
 * long-lived STA thread that runs all form code, reflection accessors for the forms' private
 * controls and handlers, and starters for local python3 servers. RunUI hands work to that thread
 * and blocks until it is done. WaitFinished is called from inside such work and keeps the thread's
 * message loop turning until the run ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// IniConfiguration, the working folder and the shared UZ instances are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
    public static string TempDir()
    {
        // A new GUID per call keeps tests from seeing each other's files.
        string dir = Path.Combine(Path.GetTempPath(), "uut-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>An Unreal package (version 128) whose import table holds the given top-level packages.</summary>
    public static byte[] Package(params string[] imports)
    {
        // Names 0 to 2 are fixed, and import i gets name 3 + i. Every index stays below 64, so
        // each fits a one-byte compact index and is written as a plain byte.
        List<string> names = new List<string> { "Core", "Package", "SomeGroup" };
        names.AddRange(imports);
        MemoryStream names_ = new MemoryStream(), table = new MemoryStream();
        BinaryWriter n = new BinaryWriter(names_), t = new BinaryWriter(table);
        foreach (string name in names)
        {
            // A name entry is a length byte that counts the trailing NUL, the ASCII text with that
            // NUL, then a zero 32-bit value.
            n.Write((byte)(name.Length + 1));
            n.Write(Encoding.ASCII.GetBytes(name + "\0"));
            n.Write(0u);
        }
        // A group inside the package is of class Package too, but not at the top level.
        t.Write((byte)0); t.Write((byte)1); t.Write(-1); t.Write((byte)2);
        for (int i = 0; i < imports.Length; i++)
        {
            // Each import has class package name 0, class name 1, outer 0 (the top level) and its
            // own name.
            t.Write((byte)0); t.Write((byte)1); t.Write(0); t.Write((byte)(3 + i));
        }
        MemoryStream file = new MemoryStream();
        BinaryWriter w = new BinaryWriter(file);
        // The 36-byte header holds the Unreal package tag, version 128, a zero 16-bit and a zero
        // 32-bit field, then the name count and offset (36, right after the header) and an empty
        // export table. It ends with the import count, one more than the imports to cover the
        // group, and the import offset just after the names.
        w.Write(0x9E2A83C1); w.Write((ushort)128); w.Write((ushort)0); w.Write(0u);
        w.Write(names.Count); w.Write(36); w.Write(0); w.Write(0);
        w.Write(imports.Length + 1); w.Write(36 + (int)names_.Length);
        w.Write(names_.ToArray()); w.Write(table.ToArray());
        // The padding is seeded with the import count, so equal arguments give byte-equal
        // packages.
        byte[] padding = new byte[2000];
        new Random(imports.Length).NextBytes(padding);
        w.Write(padding);
        return file.ToArray();
    }

    private static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

    /// <summary>
    /// One UI thread for all tests: under Mono, BackgroundWorker events come back to the thread
    /// that first made a WindowsFormsSynchronizationContext, as they come back to Main's thread.
    /// </summary>
    static Helpers()
    {
        Thread thread = new Thread(() =>
        {
            // The context is installed before any work runs, so every form and BackgroundWorker
            // made here posts back to this thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (Action work in uiWork.GetConsumingEnumerable())
                work();
        });
        // The thread is a background thread, so its endless consume loop never keeps the test
        // process alive; it is STA because Windows Forms needs that.
        thread.IsBackground = true;
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public static void RunUI(Action body)
    {
        Exception error = null;
        ManualResetEvent done = new ManualResetEvent(false);
        uiWork.Add(() =>
        {
            // Exceptions, failed assertions among them, are caught here and rethrown on the
            // calling thread wrapped in "UI thread failed".
            try { body(); }
            catch (Exception e) { error = e; }
            done.Set();
        });
        done.WaitOne();
        if (error != null)
            throw new Exception("UI thread failed", error);
    }

    public static T Field<T>(object o, string name)
    {
        // Both public and non-public instance fields are found. An unknown name makes GetField
        // return null and so ends in a NullReferenceException.
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    public static void SetField(object o, string name, object value)
    {
        // Unlike Field, this finds non-public fields only.
        o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
    }

    public static void Click(object o, string handler)
    {
        // The handler is called directly with a null sender and empty EventArgs, as if the button
        // had been clicked.
        o.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, new object[] { null, EventArgs.Empty });
    }

    public static List<string> Messages(Form form)
    {
        List<string> lines = new List<string>();
        foreach (object line in Field<ListBox>(Field<Form>(form, "prog"), "Messages").Items)
            lines.Add(line.ToString());
        return lines;
    }

    /// <summary>Pumps the UI thread until the progress window shows its closing line.</summary>
    public static List<string> WaitFinished(Form form)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!Messages(form).Contains("Finished."))
        {
            Assert.True(watch.Elapsed.TotalSeconds < 90, "run did not finish: " + string.Join(" | ", Messages(form)));
            // This loop runs on the UI thread itself, so DoEvents is what lets the posted
            // AddMessage calls and the progress window's timer run.
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return Messages(form);
    }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port, which is released again for the server
        // to take.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts Debian's python3 with the arguments and waits until port answers.</summary>
    public static Process Server(int port, string arguments)
    {
        Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
        // Both output streams are read asynchronously so the child process never stalls on a full
        // pipe.
        server.BeginErrorReadLine();
        server.BeginOutputReadLine();
        for (int i = 0; ; i++)
        {
            // It makes up to 100 tries, 100 ms apart (about ten seconds), before the start is
            // reported as failed.
            try { new TcpClient("127.0.0.1", port).Close(); return server; }
            catch (SocketException) { Assert.True(i < 100, "server did not start: " + arguments); Thread.Sleep(100); }
        }
    }
}
