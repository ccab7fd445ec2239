using System;
using System.Windows.Forms;

namespace UltimateUnrealServertool
{
    partial class Dependency
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dependency));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Browse = new System.Windows.Forms.Button();
            this.Directory = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.Game = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Host = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.processor = new System.ComponentModel.BackgroundWorker();
            this.Corrupted = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.Replace = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.Directories = new System.Windows.Forms.ListBox();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(-1, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(493, 145);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // Browse
            // 
            this.Browse.Location = new System.Drawing.Point(34, 176);
            this.Browse.Name = "Browse";
            this.Browse.Size = new System.Drawing.Size(71, 25);
            this.Browse.TabIndex = 1;
            this.Browse.Text = "Browse...";
            this.Browse.UseVisualStyleBackColor = true;
            this.Browse.Click += new System.EventHandler(this.Browse_Click);
            // 
            // Directory
            // 
            this.Directory.AutoSize = true;
            this.Directory.Location = new System.Drawing.Point(121, 182);
            this.Directory.Name = "Directory";
            this.Directory.Size = new System.Drawing.Size(73, 13);
            this.Directory.TabIndex = 2;
            this.Directory.Text = "Root directory";
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.RootFolder = global::System.Environment.SpecialFolder.MyComputer;
            // 
            // Game
            // 
            this.Game.FormattingEnabled = true;
            this.Game.Items.AddRange(new object[] {
            "UT99",
            "UT2003/UT2004"});
            this.Game.Location = new System.Drawing.Point(124, 310);
            this.Game.Name = "Game";
            this.Game.Size = new System.Drawing.Size(177, 21);
            this.Game.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(31, 313);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Game:";
            // 
            // Host
            // 
            this.Host.Location = new System.Drawing.Point(124, 421);
            this.Host.Name = "Host";
            this.Host.Size = new System.Drawing.Size(177, 20);
            this.Host.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(31, 424);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Remote location:";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(347, 433);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(133, 25);
            this.button1.TabIndex = 7;
            this.button1.Text = "Go";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // processor
            // 
            this.processor.DoWork += new System.ComponentModel.DoWorkEventHandler(this.processor_DoWork);
            // 
            // Corrupted
            // 
            this.Corrupted.FormattingEnabled = true;
            this.Corrupted.Items.AddRange(new object[] {
            "Nothing",
            "Delete",
            "Quarantine"});
            this.Corrupted.Location = new System.Drawing.Point(124, 350);
            this.Corrupted.Name = "Corrupted";
            this.Corrupted.Size = new System.Drawing.Size(177, 21);
            this.Corrupted.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(34, 353);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Corrupted file:";
            // 
            // Replace
            // 
            this.Replace.AutoSize = true;
            this.Replace.Location = new System.Drawing.Point(286, 391);
            this.Replace.Name = "Replace";
            this.Replace.Size = new System.Drawing.Size(15, 14);
            this.Replace.TabIndex = 10;
            this.Replace.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(34, 391);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(160, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Attempt to replace corrupted file:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(31, 215);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(91, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Additional path(s):";
            // 
            // Directories
            // 
            this.Directories.FormattingEnabled = true;
            this.Directories.Location = new System.Drawing.Point(133, 215);
            this.Directories.Name = "Directories";
            this.Directories.SelectionMode = global::System.Windows.Forms.SelectionMode.MultiExtended;
            this.Directories.Size = new System.Drawing.Size(347, 56);
            this.Directories.TabIndex = 13;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(133, 277);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(61, 23);
            this.button2.TabIndex = 14;
            this.button2.Text = "Add";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(200, 277);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(58, 23);
            this.button3.TabIndex = 15;
            this.button3.Text = "Remove";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // Dependency
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(492, 470);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.Directories);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.Replace);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.Corrupted);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Host);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Game);
            this.Controls.Add(this.Directory);
            this.Controls.Add(this.Browse);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Dependency";
            this.Text = "Dependency";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Dependency_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button Browse;
        private System.Windows.Forms.Label Directory;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.ComboBox Game;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox Host;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;

        private System.Collections.Generic.List<String> Custom;
        private String[] Maps;
        private String[] System;
        private String[] Textures;
        private String[] Sound;
        private String[] Music;
        private String[] StaticMeshes;
        private String[] Animations;
        private System.ComponentModel.BackgroundWorker processor;

        public ProgressForm prog;

        private bool bHasPath = false;
        private bool bReplace = false;

        private System.Collections.Generic.List<String> Dependencies;

        private void Initialize()
        {
            prog = new ProgressForm(processor, null);
            prog.Show();
            Dependencies = new System.Collections.Generic.List<string>();
        }

        
        private bool IsValidPath()
        {
            return (global::System.IO.Directory.Exists(Directory.Text + "\\System")
                && global::System.IO.Directory.Exists(Directory.Text + "\\Maps") 
                && global::System.IO.Directory.Exists(Directory.Text + "\\Sounds")
                && global::System.IO.Directory.Exists(Directory.Text + "\\Music")
                && global::System.IO.Directory.Exists(Directory.Text + "\\Textures")
                );
        }

        private bool HasEntry(System.Collections.Generic.List<String> List, String Val)
        {
            for (int i = 0; i < List.Count; i++)
            {
                if (List[i].ToUpper() == Val.ToUpper())
                    return true;
            }
            return false;
        }

        private bool HasFile(String Filename)
        {
            
            if(!global::System.IO.File.Exists(Directory.Text + "\\Maps\\" + Filename + ".unr")
                && !global::System.IO.File.Exists(Directory.Text + "\\Maps\\" + Filename + ".ut2")
                && !global::System.IO.File.Exists(Directory.Text + "\\Textures\\" + Filename + ".utx")
                && !global::System.IO.File.Exists(Directory.Text + "\\Music\\" + Filename + ".umx")
                && !global::System.IO.File.Exists(Directory.Text + "\\Music\\" + Filename + ".ogg")
                && !global::System.IO.File.Exists(Directory.Text + "\\Sounds\\" + Filename + ".uax")
                && !global::System.IO.File.Exists(Directory.Text + "\\System\\" + Filename + ".u")
                && !global::System.IO.File.Exists(Directory.Text + "\\Animations\\" + Filename + ".ukx")
                && !global::System.IO.File.Exists(Directory.Text + "\\StaticMeshes\\" + Filename + ".usx"))
            {
                for (int i = 0; i < Custom.Count; i++)
                {
                    if (global::System.IO.Path.GetFileNameWithoutExtension(Filename).ToLower() == global::System.IO.Path.GetFileNameWithoutExtension(Custom[i]).ToLower())
                        return true;
                }
                return false;
            }

            return true;
        }

        private bool IsUFile(String Filename)
        {
            return (Filename.EndsWith(".u") ||
                Filename.EndsWith(".utx") ||
                Filename.EndsWith(".umx") ||
                Filename.EndsWith(".uax") ||
                Filename.EndsWith(".unr") ||
                Filename.EndsWith(".ut2") ||
                Filename.EndsWith(".ukx") ||
                Filename.EndsWith(".usx"));
        }
        private void Browse_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog(this) == global::System.Windows.Forms.DialogResult.OK)
            {
                Directory.Text = folderBrowserDialog1.SelectedPath;
                bHasPath = true;
            }
        }

        int _GameIdx = 0;
        int _CorIndex = 0;

        private void button1_Click(object sender, EventArgs e)
        {
            // While the processor is busy a run is still going, and a second press is ignored.
            if (processor.IsBusy)
                return;
            if (bHasPath && IsValidPath())
            {
                if (Game.SelectedIndex < 0)
                    Game.SelectedIndex = 0;
                _GameIdx = Game.SelectedIndex;

                if (Corrupted.SelectedIndex < 0)
                    Corrupted.SelectedIndex = 0;
                _CorIndex = Corrupted.SelectedIndex;

                bReplace = Replace.Checked;
                Initialize();
                Custom = new System.Collections.Generic.List<String>();

                for (int k = 0; k < Directories.Items.Count; k++)
                {
                    String[] files = global::System.IO.Directory.GetFiles(Directories.Items[k].ToString());
                    for (int i = 0; i < files.Length; i++)
                    {
                        if (IsUFile(files[i]))
                            Custom.Add(files[i]);
                    }
                }

                processor.RunWorkerAsync();
                processor.WorkerSupportsCancellation = true;
            }
            else
            {
                global::System.Windows.Forms.MessageBox.Show("Error: Invalid path!");
            }
        }

        private System.Windows.Forms.ComboBox Corrupted;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox Replace;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox Directories;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;

        private void button2_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog(this) == global::System.Windows.Forms.DialogResult.OK)
            {
                Directories.Items.Add(folderBrowserDialog1.SelectedPath);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            for (int i = Directories.SelectedIndices.Count - 1; i >= 0; i--)
                Directories.Items.RemoveAt(Directories.SelectedIndices[i]);
        }

        private void Dependency_FormClosing(object sender, FormClosingEventArgs e)
        {
            IniConfiguration.GoTo_Section("Dependency");
            IniConfiguration.Clear_Section();
            IniConfiguration.WriteString("Directory", Directory.Text);
            IniConfiguration.WriteInt("Game", Game.SelectedIndex);
            IniConfiguration.WriteString("Host", Host.Text);
            IniConfiguration.WriteInt("Corrupted", Corrupted.SelectedIndex);
            IniConfiguration.WriteBool("Replace", Replace.Checked);
            IniConfiguration.WriteInt("Directories", Directories.Items.Count);

            for (int i = 0; i < Directories.Items.Count; i++)
                IniConfiguration.WriteString("Directory" + i, (String)Directories.Items[i]);
        }
    }
}
