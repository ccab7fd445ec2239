using System.Windows.Forms;
using System.IO;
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

    }

}
