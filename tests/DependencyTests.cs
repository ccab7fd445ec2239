/*
 * Drives the Dependency window end to end. Each test lays out a small game folder of synthetic
 * packages, sets the form's private controls by reflection on the shared UI thread, presses Go and
 * checks the lines the progress window collected. The one map imports Engine, XGame and Local, and
 * only Local exists. That lets the tests assert exactly the missing list, the remote fetch of
 * missing and damaged packages, and the three ways of handling corrupted files.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using UltimateUnrealServertool;
using Xunit;
using static Helpers;

public class DependencyTests
{
    private readonly string root = TempDir();

    public DependencyTests()
    {
        // The working folder gets its own empty directory because IniConfiguration reads and
        // writes config.ini there. Clearing Sections keeps settings from an earlier test from
        // carrying over.
        Directory.SetCurrentDirectory(TempDir());
        IniConfiguration.Sections.Clear();
        foreach (string sub in new[] { "Maps", "System", "Textures", "Sounds", "Music" })
            Directory.CreateDirectory(Path.Combine(root, sub));
        File.WriteAllBytes(Path.Combine(root, "Maps", "DM-Foo.ut2"), Package("Engine", "XGame", "Local"));
        File.WriteAllBytes(Path.Combine(root, "System", "Local.u"), Package());
    }

    /// <summary>Fills the window as a user would after Browse, presses Go and waits for the closing line.</summary>
    private List<string> Go(string host = "", int corrupted = 0, bool replace = false)
    {
        List<string> messages = null;
        RunUI(() =>
        {
            Dependency form = new Dependency();
            Field<Label>(form, "Directory").Text = root;
            SetField(form, "bHasPath", true);
            Field<ComboBox>(form, "Game").SelectedIndex = 1;
            Field<TextBox>(form, "Host").Text = host;
            Field<ComboBox>(form, "Corrupted").SelectedIndex = corrupted;
            Field<CheckBox>(form, "Replace").Checked = replace;
            Click(form, "button1_Click");
            // WaitFinished pumps this same UI thread, so the run's worker events can come back
            // while the test waits.
            messages = WaitFinished(form);
            form.prog.Close();
            form.Dispose();
        });
        return messages;
    }

    [Fact]
    public void ReportsExactlyTheMissingTopLevelPackages()
    {
        List<string> messages = Go();
        // Two packages are read, the map and Local.u. Their three distinct imports are Engine,
        // XGame and Local, and only Local is found in System.
        Assert.Contains("Packages read: 2, dependencies found: 3", messages);
        Assert.Contains("Missing: Engine, XGame", messages);
        Assert.Contains("Corrupted: ", messages);
    }

    [Fact]
    public void FetchesMissingAndCorruptedPackagesFromTheRemoteLocation()
    {
        string served = TempDir(), work = TempDir();
        File.WriteAllText(Path.Combine(root, "System", "Broken.u"), "garbage");
        // The served files form a chain: XGame needs Engine and Engine needs Core. Core is
        // therefore only discovered after Engine has been downloaded.
        foreach (KeyValuePair<string, byte[]> package in new Dictionary<string, byte[]> {
            { "Engine.u", Package("Core") }, { "Core.u", Package() }, { "XGame.u", Package("Engine") }, { "Broken.u", Package() } })
        {
            File.WriteAllBytes(Path.Combine(work, package.Key), package.Value);
            UZ.CompressUZ2(Path.Combine(work, package.Key), Path.Combine(served, package.Key + ".uz2"));
        }
        int port = FreePort();
        Process http = Server(port, "-m http.server " + port + " --bind 127.0.0.1 --directory " + served);
        try
        {
            List<string> messages = Go("127.0.0.1:" + port, replace: true);
            Assert.Contains("Missing: ", messages);
            // Broken.u holds text, so it is fetched again along with the missing packages.
            Assert.Contains("Downloaded: Broken, Engine, XGame, Core", messages);
            foreach (string name in new[] { "Engine.u", "Core.u", "XGame.u", "Broken.u" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(work, name)), File.ReadAllBytes(Path.Combine(root, "System", name)));

            messages = Go("127.0.0.1:" + port, replace: true);
            // The second run reads six packages and finds the four names Engine, XGame, Local and
            // Core. Nothing is missing or damaged, so nothing is downloaded.
            Assert.Contains("Packages read: 6, dependencies found: 4", messages);
            Assert.Contains("Downloaded: ", messages);
            Assert.Contains("Missing: ", messages);
        }
        finally
        {
            http.Kill();
        }
    }

    [Fact]
    public void CorruptedFilesAreLeftDeletedOrQuarantined()
    {
        string junk = Path.Combine(root, "System", "Junk.u");
        File.WriteAllText(junk, "garbage");
        // Corrupted index 0 leaves the file in place, 1 deletes it, and 2 moves it under
        // root/Quarantine with its content unchanged.
        Assert.Contains("Corrupted: Junk.u", Go(corrupted: 0));
        Assert.True(File.Exists(junk));
        Go(corrupted: 1);
        Assert.False(File.Exists(junk));
        File.WriteAllText(junk, "garbage");
        Go(corrupted: 2);
        Assert.False(File.Exists(junk));
        Assert.Equal("garbage", File.ReadAllText(Path.Combine(root, "Quarantine", "Junk.u")));
    }
}
