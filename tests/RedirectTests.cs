/*
 * Drives RedirectForm end to end over a game folder holding a map, a System package, a .txt file,
 * a texture package, and one package in an extra folder. Each test sets the private controls by
 * reflection on the shared UI thread and presses Go one or more times. It then checks what lands
 * in root/Redirect, the messages and, for uploads, the files a local pyftpdlib server received.
 * Operations 2 and 3 are exercised as compress-all and compress-new, 0 as compress then upload, 4
 * as upload of the whole folder, and 1 as compress and upload of only new files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using UltimateUnrealServertool;
using Xunit;
using static Helpers;

public class RedirectTests
{
    /// <summary>
    /// extra is added to the form's Directories list, so packages outside the game folder are
    /// included too.
    /// </summary>
    private readonly string root = TempDir(), extra = TempDir();

    public RedirectTests()
    {
        Directory.SetCurrentDirectory(TempDir());
        IniConfiguration.Sections.Clear();
        foreach (string sub in new[] { "Maps", "System", "Textures" })
            Directory.CreateDirectory(Path.Combine(root, sub));
        File.WriteAllBytes(Path.Combine(root, "Maps", "DM-Foo.unr"), Package("Engine"));
        File.WriteAllBytes(Path.Combine(root, "System", "Botpack.u"), Package("Core"));
        // Readme.txt holds package bytes, but it never shows up among the outputs.
        File.WriteAllBytes(Path.Combine(root, "System", "Readme.txt"), Package());
        File.WriteAllBytes(Path.Combine(root, "Textures", "MyTex.utx"), Package());
        File.WriteAllBytes(Path.Combine(extra, "Extra.u"), Package("Engine", "Core"));
    }

    /// <summary>Fills the window as a user would after Browse, presses Go and waits for the closing line.</summary>
    private List<string> Go(int operation, int compression = 0, bool exclude = false, int threads = 1, string host = "", bool passive = false, Action<RedirectForm> started = null, int presses = 1)
    {
        // Each press replaces messages, so only the last press's lines are returned.
        List<string> messages = null;
        RunUI(() =>
        {
            RedirectForm form = new RedirectForm();
            Field<Label>(form, "Directory").Text = root;
            SetField(form, "bHasPath", true);
            Field<ListBox>(form, "Directories").Items.Add(extra);
            Field<ComboBox>(form, "Operation").SelectedIndex = operation;
            Field<ComboBox>(form, "Compression").SelectedIndex = compression;
            Field<CheckBox>(form, "Exclude").Checked = exclude;
            Field<NumericUpDown>(form, "NThread").Value = threads;
            Field<TextBox>(form, "Host").Text = host;
            Field<TextBox>(form, "User").Text = "admin";
            Field<TextBox>(form, "Pass").Text = "secret";
            Field<CheckBox>(form, "Passive").Checked = passive;
            // started lets a test capture the form before Go is pressed.
            if (started != null)
                started(form);
            for (int i = 0; i < presses; i++)
            {
                Click(form, "button1_Click");
                messages = WaitFinished(form);
                // The progress window is closed after each press, before the next press.
                form.prog.Close();
            }
            form.Dispose();
        });
        return messages;
    }

    private string Redirect(string name) { return Path.Combine(root, "Redirect", name); }

    [Fact]
    public void CompressAllWritesEveryPackageThenMissingWritesOnlyNewOnes()
    {
        Go(2);
        foreach (string name in new[] { "DM-Foo.unr", "Botpack.u", "MyTex.utx", "Extra.u" })
        {
            Assert.True(UZ.DecompressUZ1(Redirect(name + ".uz"), Path.Combine(root, "out")));
            // Extra.u comes from the extra folder; the other files are looked up anywhere under
            // root.
            string original = name == "Extra.u" ? Path.Combine(extra, name) : Directory.GetFiles(root, name, SearchOption.AllDirectories)[0];
            Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(Path.Combine(root, "out")));
        }
        // There are four .uz files because Readme.txt is not compressed.
        Assert.Equal(4, Directory.GetFiles(Path.Combine(root, "Redirect")).Length);
        // Sounds and Music did not exist before the run.
        Assert.True(Directory.Exists(Path.Combine(root, "Sounds")) && Directory.Exists(Path.Combine(root, "Music")));

        // Overwriting a .uz shows whether the next run writes it again.
        File.WriteAllText(Redirect("DM-Foo.unr.uz"), "kept");
        File.WriteAllBytes(Path.Combine(root, "Maps", "DM-New.unr"), Package());
        List<string> messages = Go(3);
        Assert.Equal("kept", File.ReadAllText(Redirect("DM-Foo.unr.uz")));
        Assert.True(File.Exists(Redirect("DM-New.unr.uz")));
        Assert.Contains("Compressed DM-New.unr", messages);
        // Only DM-New.unr is compressed: existing .uz files are kept even when their content is
        // not valid.
        Assert.Single(messages.FindAll(m => m.StartsWith("Compressed")));
    }

    [Fact]
    public void Ut2004WritesUz2AndExcludeLeavesStockFilesOut()
    {
        File.WriteAllText(Path.Combine(root, "Maps", "Broken.unr"), "not a package");
        // Compression 1 writes .uz2. Exclude drops Botpack.u, while the map, the texture and the
        // extra package stay.
        List<string> messages = Go(2, compression: 1, exclude: true);
        string[] written = Directory.GetFiles(Path.Combine(root, "Redirect"));
        Array.Sort(written);
        Assert.Equal(new[] { Redirect("DM-Foo.unr.uz2"), Redirect("Extra.u.uz2"), Redirect("MyTex.utx.uz2") }, written);
        // Broken.unr has a map name but no package bytes, so it is reported and produces no file.
        Assert.Contains(messages, m => m.StartsWith("Failed to compress Broken.unr"));
        Assert.True(UZ.DecompressUZ2(Redirect("Extra.u.uz2"), Path.Combine(root, "out")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(extra, "Extra.u")), File.ReadAllBytes(Path.Combine(root, "out")));
    }

    [Fact]
    public void CancelStopsCompressionBeforeTheNextFile()
    {
        for (int i = 0; i < 20; i++)
            File.WriteAllBytes(Path.Combine(root, "Maps", "DM-Map" + i + ".unr"), Package());
        RedirectForm running = null;
        // Cancel is pressed while the first file is being compressed.
        uzLib.uzUpdateEventHandler cancel = (uint done, uint total, string message, ref bool bCancel) =>
        {
            if (running != null)
                Click(running.prog, "Cancel_Click");
            // Clearing running makes only the first event click Cancel; later events click
            // nothing.
            running = null;
        };
        UZ.UT99.CompressionUpdateEvent += cancel;
        try { Go(2, started: form => running = form); }
        finally { UZ.UT99.CompressionUpdateEvent -= cancel; }
        // The file under way when Cancel is pressed still finishes, and none of the other 23
        // packages is started.
        Assert.Single(Directory.GetFiles(Path.Combine(root, "Redirect")));
    }

    [Fact]
    public void UploadsReachTheFtpServerUnderTheirOwnNames()
    {
        string served = TempDir();
        int port = FreePort();
        // The server has write access and the same user and password the form is given.
        Process ftp = Server(port, "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + served + " -u admin -P secret");
        try
        {
            // Go is pressed twice on one window; the second press uploads again.
            List<string> messages = Go(0, threads: 2, host: "127.0.0.1:" + port, passive: true, presses: 2);
            Assert.Equal(4, messages.FindAll(m => m.StartsWith("Uploaded")).Count);
            string[] written = Directory.GetFiles(Path.Combine(root, "Redirect"));
            // The test expects four files in Redirect, each matched byte for byte by the served
            // file of the same name.
            Assert.Equal(4, written.Length);
            foreach (string file in written)
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(served, Path.GetFileName(file))));

            foreach (string file in Directory.GetFiles(served))
                File.Delete(file);
            File.WriteAllText(Redirect("notes.txt"), "any file of the folder");
            // Operation 4 with three threads sends every file of the Redirect folder, notes.txt
            // included: four packages plus one.
            Go(4, threads: 3, host: "127.0.0.1:" + port, passive: true);
            Assert.Equal(5, Directory.GetFiles(served).Length);
            Assert.Equal("any file of the folder", File.ReadAllText(Path.Combine(served, "notes.txt")));

            foreach (string file in Directory.GetFiles(served))
                File.Delete(file);
            File.WriteAllBytes(Path.Combine(root, "Maps", "DM-New.unr"), Package());
            // Operation 1 without passive mode uploads only the newly compressed DM-New.unr.uz.
            Go(1, host: "127.0.0.1:" + port);
            Assert.Equal(new[] { Path.Combine(served, "DM-New.unr.uz") }, Directory.GetFiles(served));
        }
        finally
        {
            ftp.Kill();
        }
    }
}
