/*
 * Shows the messages and bar of a run started elsewhere. Worker threads call AddMessage and
 * SetProgress, which hop onto the window's thread. A 250 ms timer on that thread polls the
 * processor and the caller's worker slots, and writes the closing line once none of them is busy.
 * Cancel only raises the cancel request on each worker; the window itself stops nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UltimateUnrealServertool
{
    /// <summary>
    /// The progress window of a run. The work adds messages and moves the bar from its own
    /// threads; Cancel asks the processor and every started worker to stop, and a closing line
    /// follows once none of them is busy.
    /// </summary>
    public class ProgressForm : Form
    {
        private BackgroundWorker processor;
        /// <summary>
        /// The caller's own array: its slots are filled in after this window is made.
        /// </summary>
        private BackgroundWorker[] Threads;
        private ListBox Messages;
        private ProgressBar Progress;
        private Button Cancel;
        private Timer Watch;

        public ProgressForm(BackgroundWorker processor, BackgroundWorker[] Threads)
        {
            this.processor = processor;
            this.Threads = Threads;
            Messages = new ListBox();
            Messages.SetBounds(12, 12, 460, 290);
            Progress = new ProgressBar();
            Progress.SetBounds(12, 310, 460, 23);
            Cancel = new Button();
            Cancel.SetBounds(397, 341, 75, 23);
            Cancel.Text = "Cancel";
            Cancel.Click += new EventHandler(Cancel_Click);
            Controls.AddRange(new Control[] { Messages, Progress, Cancel });
            ClientSize = new Size(484, 376);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Text = "Progress";
            // The timer ticks on the UI thread, so IsBusy and the closing line run in turn with
            // the other handlers and never alongside them.
            Watch = new Timer();
            Watch.Interval = 250;
            Watch.Tick += new EventHandler(Watch_Tick);
            Watch.Start();
        }

        public void AddMessage(String Message)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once. Calls from one thread keep
                // their order, but they may appear after the caller has moved on.
                BeginInvoke(new Action<String>(AddMessage), Message);
                return;
            }
            Messages.Items.Add(Message);
            // Scrolls the list so the newest line is visible.
            Messages.TopIndex = Messages.Items.Count - 1;
        }

        public void SetProgress(int Done, int Total)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int, int>(SetProgress), Done, Total);
                return;
            }
            // A Total of 0 still gives a maximum of 1, and a Done past Total is clamped: Done 7
            // with Total 5 shows a full bar of 5.
            Progress.Maximum = Math.Max(Total, 1);
            Progress.Value = Math.Min(Done, Progress.Maximum);
        }

        private bool IsBusy()
        {
            if (processor.IsBusy)
                return true;
            // Slots the caller has not filled in yet are null and count as idle.
            if (Threads != null)
                foreach (BackgroundWorker Worker in Threads)
                    if (Worker != null && Worker.IsBusy)
                        return true;
            return false;
        }

        private void Watch_Tick(object sender, EventArgs e)
        {
            if (IsBusy())
                return;
            // The timer is stopped first, so the closing line is written once and Cancel can no
            // longer be pressed.
            Watch.Stop();
            Cancel.Enabled = false;
            AddMessage("Finished.");
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending; each worker has to check it and stop on
            // its own.
            processor.CancelAsync();
            if (Threads != null)
                foreach (BackgroundWorker Worker in Threads)
                    if (Worker != null)
                        Worker.CancelAsync();
            AddMessage("Cancelling...");
        }
    }
}
