/*
 * Reads a media type name, matched case-insensitively, from the first argument and an ATR from the
 * second, then runs the download form with both.
 */
using System;
using System.Windows.Forms;

namespace ATRIdentifier
{
    public class Program
    {
        public enum MidiaTipo
        {
            Oberthur,
            Safesign,
            Safenet
        }

        /// <summary>
        /// ATRIdentifier &lt;tipo de mídia&gt; [ATR]: baixa e instala o middleware da mídia.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            MidiaTipo tipo;
            MidiaTipo? midiaTipo = null;
            // A missing or unknown name leaves midiaTipo null; "SAFENET" or "safenet" both give
            // Safenet.
            if (args.Length > 0 && Enum.TryParse(args[0], true, out tipo))
            {
                midiaTipo = tipo;
            }
            // Without a second argument the ATR is the empty string.
            string atr = args.Length > 1 ? args[1] : "";

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Downloadform(atr, midiaTipo));
        }
    }
}
