/*
 * Keeps an INI-style file in memory as a list of sections, and all callers share this one static
 * set of sections. OpenFile loads the file from the working folder, and GoTo_Section sets the
 * shared Index. Every Read, Write and Clear_Section call then works on the section at that Index.
 * SaveFile writes all sections back, and Init and Destroy tie loading and saving to config.ini.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class IniConfiguration
{
    /// <summary>
    /// Each inner list holds the header name without brackets at element 0, then the section's raw
    /// lines in file order.
    /// </summary>
    public static readonly List<List<String>> Sections = new List<List<String>>();
    /// <summary>
    /// Only GoTo_Section changes this. It starts at 0, so reads and writes made before any
    /// GoTo_Section call use the first section, which must already exist.
    /// </summary>
    public static byte Index = 0;

    public static bool OpenFile(String Path)
    {
        String Line;
        // Path is joined with no separator, so callers pass one at its start, as "\\config.ini"
        // does.
        String FullPath = Directory.GetCurrentDirectory()+Path;

        if (!File.Exists(FullPath))
        {
            // A missing file is created empty, and the method returns before Sections is cleared,
            // so sections already in memory stay.
            File.Create(FullPath).Close();
            return true;
        }

        StreamReader R = File.OpenText(FullPath);
        int Section = -1;
        // Clearing happens only once the file exists, so a reload replaces the old sections rather
        // than adding to them.
        Sections.Clear();
        try
        {
            while ((Line = R.ReadLine()) != null)
            {
                if (Line != "")
                {
                    // Any line ending in "]" counts as a header. Substring(1, Length - 2) drops
                    // its first and last characters, so "[Dependency]" gives "Dependency".
                    if (Line.EndsWith("]"))
                    {
                        Sections.Add(new List<String>());
                        Section++;
                        Sections[Section].Add(Line.Substring(1, Line.Length - 2));
                    }
                    else if (Section >= 0)
                    {
                        // Lines before the first header belong to no section and are skipped.
                        Sections[Section].Add(Line);
                    }
                }
            }
        }
        finally
        {
            R.Close();
        }
        // Both paths return true, and errors surface as exceptions.
        return true;
    }

    /// <summary>
    /// Creates the named file in the working folder when it is not there yet; the sections in
    /// memory are left alone.
    /// </summary>
    public static bool Create(String Name)
    {
        String FullPath = Path.Combine(Directory.GetCurrentDirectory(), Name);
        if (!File.Exists(FullPath))
            File.Create(FullPath).Close();
        return true;
    }

    public static bool SaveFile(String Path)
    {
        // The file is rewritten from scratch, so lines removed from memory are gone.
        StreamWriter R = new StreamWriter(Directory.GetCurrentDirectory()+Path);
        int i;

        for (i = 0; i < Sections.Count; i++)
        {
            R.WriteLine("[" + Sections[i][0] + "]");
            for (int k = 1; k < Sections[i].Count; k++)
            {
                R.WriteLine(Sections[i][k]);
            }
            // OpenFile skips empty lines, so this separator does not come back as a section line
            // on reload.
            R.WriteLine("");
        }
        R.Close();
        return true;
    }

    /// <summary>
    /// Name matching is case-sensitive. An unknown name gets a new empty section, which is
    /// selected, and the method returns false.
    /// </summary>
    public static bool GoTo_Section(String Name)
    {
        int i;
        for (i = 0; i < Sections.Count; i++)
        {
            if (Sections[i][0] == Name)
            {
                Index = (byte)i;
                return true;
            }
        }
        Sections.Add(new List<String>());
        Sections[Sections.Count - 1].Add(Name);
        Index = (byte)(Sections.Count - 1);
        return false;
    }

    public static void Clear_Section()
    {
        // The header is kept, so the section stays in place and keeps its name with no entries.
        String section = Sections[Index][0];
        Sections[Index].Clear();
        Sections[Index].Add(section);
    }

    public static bool ReadBool(String Entry)
    {
        for (int i = 1; i < Sections[Index].Count; i++)
        {
            // Matching is on the key and its "=", so "Directory" does not match "Directory0=...";
            // the first matching line in file order wins.
            if (Sections[Index][i].Length >Entry.Length && Sections[Index][i].Substring(0,Entry.Length+1) == Entry+"=")
            {
                // Any other value, in any case, does not give true. A missing key also gives
                // false.
                if (Sections[Index][i].Substring(Entry.Length+1).ToLower() == "true")
                    return true;
            }
        }
        return false;
    }

    public static int ReadInt(String Entry)
    {
        for (int i = 1; i < Sections[Index].Count; i++)
        {
            if (Sections[Index][i].Length > Entry.Length && Sections[Index][i].Substring(0, Entry.Length + 1) == Entry + "=")
            {
                // Convert.ToInt32 throws on a value that is not a number. A missing key gives 0.
                return Convert.ToInt32(Sections[Index][i].Substring(Entry.Length + 1));
            }
        }
        return 0;
    }

    public static String ReadString(String Entry)
    {
        for (int i = 1; i < Sections[Index].Count; i++)
        {
            if (Sections[Index][i].Length > Entry.Length && Sections[Index][i].Substring(0, Entry.Length + 1) == Entry + "=")
            {
                return Sections[Index][i].Substring(Entry.Length + 1);
            }
        }
        // A missing key and an empty value both give "".
        return "";
    }

    public static void WriteBool(String Entry, bool cValue)
    {
        for (int i = 1; i < Sections[Index].Count; i++)
        {
            if (Sections[Index][i].Length > Entry.Length && Sections[Index][i].Substring(0, Entry.Length + 1) == Entry + "=")
            {
                String Val;
                if (cValue) Val = "True"; else Val = "False";
                // ReadBool lowercases before comparing, so "True" reads back as true.
                Sections[Index][i] = Entry + "=" + Val;
                return;
            }
        }
        String V;
        if (cValue) V = "True"; else V = "False";
        // New keys are added at the end of the section.
        Sections[Index].Add(Entry + "=" + V);
    }

    public static void WriteInt(String Entry, int Val)
    {
        for (int i = 1; i < Sections[Index].Count; i++)
        {
            if (Sections[Index][i].Length > Entry.Length && Sections[Index][i].Substring(0, Entry.Length + 1) == Entry + "=")
            {
                Sections[Index][i] = Entry + "=" + Val;
                return;
            }
        }
        Sections[Index].Add(Entry + "=" + Val);
    }

    public static void WriteString(String Entry, String Val)
    {
        for (int i = 1; i < Sections[Index].Count; i++)
        {
            if (Sections[Index][i].Length > Entry.Length && Sections[Index][i].Substring(0, Entry.Length + 1) == Entry + "=")
            {
                Sections[Index][i] = Entry + "=" + Val;
                return;
            }
        }
        Sections[Index].Add(Entry + "=" + Val);
    }

    public static void Init()
    {
        IniConfiguration.OpenFile("\\config.ini");
    }

    public static void Destroy()
    {
        IniConfiguration.SaveFile("\\config.ini");
    }
}
