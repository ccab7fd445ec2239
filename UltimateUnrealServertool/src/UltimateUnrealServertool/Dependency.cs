/*
 * Settings are restored from IniConfiguration's "Dependency" section when the form is built, and a
 * run started from the form goes to processor_DoWork on the background worker. It reads the import
 * table of every package in the root's folders and in Custom, and collects the imported package
 * names in Dependencies without duplicates. Any name that HasFile cannot find is fetched from the
 * remote location, and the fetched file is read in turn. Unreadable packages are deleted,
 * quarantined or left, as the Corrupted setting says. Missing, Downloaded and CorruptedFiles are
 * reset on each run and reported through prog at the end.
 */
using System.Windows.Forms;
using System.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;
namespace UltimateUnrealServertool
{
    public partial class Dependency : Form
    {
        /// <summary>
        /// Loads saved settings only when a "Dependency" section already exists; otherwise the
        /// designer defaults stay.
        /// </summary>
        public Dependency()
        {
            try
            {
            InitializeComponent();
            if (IniConfiguration.GoTo_Section("Dependency"))
            {
                Directory.Text = IniConfiguration.ReadString("Directory");
                // A stored index outside the item range, such as -1 saved while nothing was
                // selected, throws here.
                Game.SelectedIndex = IniConfiguration.ReadInt("Game");
                Host.Text = IniConfiguration.ReadString("Host");
                Corrupted.SelectedIndex = IniConfiguration.ReadInt("Corrupted");
                Replace.Checked = IniConfiguration.ReadBool("Replace");
                // Each additional path is stored under its own key, "Directory0" to "Directory"
                // plus count minus one, as Dependency_FormClosing writes them.
                int count = IniConfiguration.ReadInt("Directories");
                for (int i = 0; i < count; i++)
                {
                    Directories.Items.Add(IniConfiguration.ReadString("Directory" + i));
                }
            }
            }
            catch
            {
                // Any failure disposes the half-built form before rethrowing to the caller.
                this.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Extensions are tried in array order when fetching, so a name that exists both as ".u"
        /// and as a map resolves to the ".u" file.
        /// </summary>
        private static readonly String[] UT99Extensions = { ".u", ".utx", ".uax", ".umx", ".unr" };
        private static readonly String[] UT2Extensions = { ".u", ".utx", ".uax", ".umx", ".ut2", ".usx", ".ukx" };

        private int PackagesRead;
        private List<String> Missing;
        private List<String> Downloaded;
        private List<String> CorruptedFiles;

        /// <summary>
        /// Reads the imports of every package of the server's folders and of Custom, then reports
        /// the missing dependencies and fetches them from the remote location when one is given.
        /// </summary>
        private void processor_DoWork(object sender, DoWorkEventArgs e)
        {
            // GetFiles gives an empty array for an absent folder, so a UT99 root without
            // StaticMeshes or Animations is still scanned.
            Maps = GetFiles("Maps");
            System = GetFiles("System");
            Textures = GetFiles("Textures");
            Sound = GetFiles("Sounds");
            Music = GetFiles("Music");
            StaticMeshes = GetFiles("StaticMeshes");
            Animations = GetFiles("Animations");
            List<String> Packages = new List<String>();
            // Custom was filled in button1_Click before the worker started, with full paths from
            // the additional folders.
            foreach (String[] Files in new String[][] { Maps, System, Textures, Sound, Music, StaticMeshes, Animations, Custom.ToArray() })
                foreach (String Filename in Files)
                    if (IsUFile(Filename))
                        Packages.Add(Filename);
            PackagesRead = 0;
            Missing = new List<String>();
            Downloaded = new List<String>();
            CorruptedFiles = new List<String>();
            // Progress is reported as i + 1 of the total, so the last package reads 100 of 100
            // rather than 99.
            for (int i = 0; i < Packages.Count && !processor.CancellationPending; i++)
            {
                ReadPackage(Packages[i]);
                prog.SetProgress(i + 1, Packages.Count);
            }
            // Packages fetched here are read at once, so their own dependencies join the list.
            for (int i = 0; i < Dependencies.Count && !processor.CancellationPending; i++)
            {
                if (HasFile(Dependencies[i]))
                    continue;
                prog.AddMessage("Missing: " + Dependencies[i]);
                // Game index 0 means UT99, so only the UT99 extension set is tried; any other
                // index uses the UT2003/UT2004 set.
                String Fetched = Fetch(Dependencies[i], _GameIdx == 0 ? UT99Extensions : UT2Extensions);
                if (Fetched != null)
                    ReadPackage(Fetched);
                else
                    Missing.Add(Dependencies[i]);
            }
            prog.AddMessage("Packages read: " + PackagesRead + ", dependencies found: " + Dependencies.Count);
            prog.AddMessage("Missing: " + String.Join(", ", Missing.ToArray()));
            prog.AddMessage("Downloaded: " + String.Join(", ", Downloaded.ToArray()));
            prog.AddMessage("Corrupted: " + String.Join(", ", CorruptedFiles.ToArray()));
        }

        private String[] GetFiles(String Folder)
        {
            String Path = Directory.Text + "\\" + Folder;
            return global::System.IO.Directory.Exists(Path) ? global::System.IO.Directory.GetFiles(Path) : new String[0];
        }

        /// <summary>
        /// Adds a package's dependencies; a file that is no readable package is dealt with as the
        /// Corrupted file setting says, and fetched anew when Replace is ticked.
        /// </summary>
        private void ReadPackage(String Filename)
        {
            List<String> Imports;
            try
            {
                // Any exception from a truncated or malformed file counts as corrupted, just like
                // a wrong tag.
                Imports = ReadImports(Filename);
            }
            catch (Exception)
            {
                Imports = null;
            }
            if (Imports == null)
            {
                prog.AddMessage("Corrupted: " + Filename);
                CorruptedFiles.Add(Path.GetFileName(Filename));
                if (_CorIndex == 1)
                    File.Delete(Filename);
                else if (_CorIndex == 2)
                {
                    String Quarantine = Path.Combine(Directory.Text, "Quarantine", Path.GetFileName(Filename));
                    global::System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Quarantine));
                    // File.Move throws when the target exists, so a file quarantined earlier under
                    // the same name is removed first.
                    File.Delete(Quarantine);
                    File.Move(Filename, Quarantine);
                }
                // Only the broken file's own extension is tried. Because Fetch refuses a name
                // already in Downloaded, a fetched copy that is also unreadable leads to no
                // further fetch, and the recursion ends.
                String Fetched = bReplace ? Fetch(Path.GetFileNameWithoutExtension(Filename), new String[] { Path.GetExtension(Filename) }) : null;
                if (Fetched != null)
                    ReadPackage(Fetched);
                return;
            }
            PackagesRead++;
            foreach (String Name in Imports)
                if (!HasEntry(Dependencies, Name))
                    Dependencies.Add(Name);
        }

        /// <summary>
        /// The names of the packages a package imports, or null when its tag is wrong.
        /// </summary>
        private List<String> ReadImports(String Filename)
        {
            BinaryReader Reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(Filename)));
            // A file whose first four bytes differ from the package tag is not parsed further.
            if (Reader.ReadUInt32() != 0x9E2A83C1)
                return null;
            int Version = Reader.ReadUInt16();
            // The header fields that are not needed are read and thrown away only to move the
            // reader on to the name and import counts and offsets.
            Reader.ReadUInt16();
            Reader.ReadUInt32();
            int NameCount = Reader.ReadInt32(), NameOffset = Reader.ReadInt32();
            Reader.ReadInt32();
            Reader.ReadInt32();
            int ImportCount = Reader.ReadInt32(), ImportOffset = Reader.ReadInt32();
            List<String> Names = new List<String>();
            Reader.BaseStream.Position = NameOffset;
            for (int i = 0; i < NameCount; i++)
            {
                List<byte> Text = new List<byte>();
                // Names in files of version 64 or later carry a compact-index length before their
                // bytes; older files end each name with a zero byte. Trailing zeros are trimmed in
                // both cases.
                if (Version >= 64)
                    Text.AddRange(Reader.ReadBytes(uzLib.uz1Lib.ReadCompactIndex(Reader)));
                else
                    for (byte B = Reader.ReadByte(); B != 0; B = Reader.ReadByte())
                        Text.Add(B);
                Names.Add(Encoding.ASCII.GetString(Text.ToArray()).TrimEnd('\0'));
                // A 32-bit value follows each name and is skipped.
                Reader.ReadUInt32();
            }
            List<String> Imports = new List<String>();
            Reader.BaseStream.Position = ImportOffset;
            for (int i = 0; i < ImportCount; i++)
            {
                // Each import holds a compact index that is skipped, a class name index, a 32-bit
                // outer and an object name index. Indexes past the name table throw, and
                // ReadPackage then treats the file as corrupted.
                uzLib.uz1Lib.ReadCompactIndex(Reader);
                String ClassName = Names[uzLib.uz1Lib.ReadCompactIndex(Reader)];
                int Outer = Reader.ReadInt32();
                String ObjectName = Names[uzLib.uz1Lib.ReadCompactIndex(Reader)];
                // Only top-level entries of class "Package" are kept, so an import of a texture
                // inside "Foo" adds "Foo" once and not the texture itself.
                if (ClassName == "Package" && Outer == 0)
                    Imports.Add(ObjectName);
            }
            return Imports;
        }

        /// <summary>
        /// Downloads Name with the first of Extensions that the remote location has, as .uz (UT99)
        /// or .uz2, into the root's folder for that extension; the path, or null.
        /// </summary>
        private String Fetch(String Name, String[] Extensions)
        {
            // An empty Host turns fetching off; the check against Downloaded ignores case.
            if (Host.Text == "" || HasEntry(Downloaded, Name))
                return null;
            foreach (String Extension in Extensions)
            {
                String Temp = Path.GetTempFileName();
                try
                {
                    new WebClient().DownloadFile("http://" + Host.Text + "/" + Name + Extension + (_GameIdx == 0 ? ".uz" : ".uz2"), Temp);
                    String Target = Path.Combine(Directory.Text, FolderOf(Extension), Name + Extension);
                    if (_GameIdx == 0)
                        UZ.DecompressUZ1(Temp, Target);
                    else
                        UZ.DecompressUZ2(Temp, Target);
                    prog.AddMessage("Downloaded: " + Name + Extension);
                    // The name goes into Downloaded without its extension, which matches how
                    // Dependencies and the Replace path pass names in.
                    Downloaded.Add(Name);
                    return Target;
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The temporary file is removed whether the download and unpacking succeeded
                    // or failed. A failure is swallowed so the next extension can be tried.
                    File.Delete(Temp);
                }
            }
            return null;
        }

        private static String FolderOf(String Extension)
        {
            switch (Extension)
            {
                case ".u": return "System";
                case ".utx": return "Textures";
                case ".uax": return "Sounds";
                case ".umx": return "Music";
                case ".usx": return "StaticMeshes";
                case ".ukx": return "Animations";
                // Any extension not listed, such as ".unr" or ".ut2", maps to the Maps folder.
                default: return "Maps";
            }
        }
    }

}
