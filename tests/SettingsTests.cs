/*
 * Checks that RedirectForm and Dependency save their controls into config.ini in the working
 * folder and restore them from it. The first test runs Init, shows and closes both windows, then
 * calls Destroy. It then clears the in-memory sections, so a second Init has to read the file
 * back. The second test seeds config.ini with keys that share a prefix, to prove that reads and
 * writes use the whole key name.
 */
using System.IO;
using System.Windows.Forms;
using UltimateUnrealServertool;
using Xunit;
using static Helpers;

public class SettingsTests
{
    [Fact]
    public void BothWindowsKeepTheirSettingsInConfigIni()
    {
        string work = TempDir();
        Directory.SetCurrentDirectory(work);
        IniConfiguration.Sections.Clear();
        RunUI(() =>
        {
            // As Main does: read config.ini, run the windows, write it.
            IniConfiguration.Init();
            RedirectForm redirect = new RedirectForm();
            // The window is shown and later closed, so the values set in between are what closing
            // saves.
            redirect.Show();
            Field<Label>(redirect, "Directory").Text = "/srv/ut99";
            Field<TextBox>(redirect, "Host").Text = "redirect.example.org/ut";
            Field<ComboBox>(redirect, "Operation").SelectedIndex = 3;
            Field<NumericUpDown>(redirect, "NThread").Value = 4;
            Field<ListBox>(redirect, "Directories").Items.Add("/srv/extra");
            redirect.Close();
            Dependency dependency = new Dependency();
            dependency.Show();
            Field<Label>(dependency, "Directory").Text = "/srv/ut2004";
            Field<ComboBox>(dependency, "Corrupted").SelectedIndex = 2;
            Field<CheckBox>(dependency, "Replace").Checked = true;
            dependency.Close();
            // Destroy writes the collected sections to config.ini.
            IniConfiguration.Destroy();
        });
        string ini = File.ReadAllText(Path.Combine(work, "config.ini"));
        // Carriage returns are dropped so the check holds with either line ending.
        Assert.Contains("[RedirectForm]\nDirectory=/srv/ut99\n", ini.Replace("\r", ""));
        Assert.Contains("[Dependency]\nDirectory=/srv/ut2004\n", ini.Replace("\r", ""));

        // Emptying Sections makes the next Init take every value from the file.
        IniConfiguration.Sections.Clear();
        RunUI(() =>
        {
            IniConfiguration.Init();
            RedirectForm redirect = new RedirectForm();
            Assert.Equal("/srv/ut99", Field<Label>(redirect, "Directory").Text);
            Assert.Equal("redirect.example.org/ut", Field<TextBox>(redirect, "Host").Text);
            Assert.Equal(3, Field<ComboBox>(redirect, "Operation").SelectedIndex);
            Assert.Equal(4, Field<NumericUpDown>(redirect, "NThread").Value);
            Assert.Equal("/srv/extra", Field<ListBox>(redirect, "Directories").Items[0]);
            Dependency dependency = new Dependency();
            Assert.Equal("/srv/ut2004", Field<Label>(dependency, "Directory").Text);
            Assert.Equal(2, Field<ComboBox>(dependency, "Corrupted").SelectedIndex);
            Assert.True(Field<CheckBox>(dependency, "Replace").Checked);
            redirect.Dispose();
            dependency.Dispose();
        });
    }

    [Fact]
    public void KeysMatchOnlyTheirWholeName()
    {
        string work = TempDir();
        Directory.SetCurrentDirectory(work);
        IniConfiguration.Sections.Clear();
        // Directory0 comes before Directory, so a prefix match would return the list entry instead
        // of the game folder.
        File.WriteAllText(Path.Combine(work, "config.ini"), "[RedirectForm]\nDirectory0=/srv/extra\nDirectory=/srv/ut99\nDirectories=1\n");
        IniConfiguration.Init();
        RunUI(() =>
        {
            RedirectForm redirect = new RedirectForm();
            Assert.Equal("/srv/ut99", Field<Label>(redirect, "Directory").Text);
            Assert.Equal("/srv/extra", Field<ListBox>(redirect, "Directories").Items[0]);
            redirect.Dispose();
        });
        // Writing Directory must leave Directory0 untouched.
        IniConfiguration.WriteString("Directory", "/srv/ut2004");
        Assert.Equal("/srv/extra", IniConfiguration.ReadString("Directory0"));
        Assert.Equal("/srv/ut2004", IniConfiguration.ReadString("Directory"));
    }
}
