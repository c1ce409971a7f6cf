/*
 * Runs one sync on a background thread and copies its message text into the log box on each timer
 * tick, every 500 ms, until the thread has ended. In unattended mode the sync starts by itself
 * when the form is first shown, and the form closes once the thread ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace PRINOREL
{
    public partial class Form1 : Form
    {
        SyncThread m_sync = null;
        Thread m_thread = null;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // unattended run: sync at once, then close
            if (Program.m_bAuto)
            {
                StartSync();
            }
        }

        private void buttonSync_Click(object sender, EventArgs e)
        {
            StartSync();
        }

        void StartSync()
        {
            // The button stays disabled until a tick finds the thread ended, so a second sync
            // cannot start while one is running.
            buttonSync.Enabled = false;
            m_sync = new SyncThread();
            m_thread = new Thread(new ThreadStart(m_sync.StartSync));
            m_thread.IsBackground = true;
            m_thread.Start();
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // read before copying, so the last lines of an ended sync are shown
            bool bEnded = !m_thread.IsAlive;
            textBoxLog.Text = m_sync.m_sMsg;
            if (!bEnded)
            {
                return;
            }
            timer1.Stop();
            buttonSync.Enabled = true;
            if (Program.m_bAuto)
            {
                Close();
            }
        }
    }
}
