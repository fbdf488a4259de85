/*
 * Keeps the ATR and optional media type from the constructor and, once the form is first shown,
 * passes them with the progress bar and both labels to DownloadControl.StartDownload on a new
 * thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using static ATRIdentifier.Program;

namespace ATRIdentifier
{
    public partial class Downloadform : Form
    {
        private string atr;
        private MidiaTipo? midiaTipo;

        public Downloadform()
        {
            InitializeComponent();
        }

        public Downloadform(string atr, MidiaTipo? midiaTipo) : this()
        {
            this.atr = atr;
            this.midiaTipo = midiaTipo;
        }

        private void Downloadform_Shown(object sender, EventArgs e)
        {
            new Thread(() => new DownloadControl().StartDownload(atr, progressoDownload, lblPorcentagem, lblBaixados, midiaTipo)).Start();
        }
    }
}
