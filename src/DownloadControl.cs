/*
 * Downloads an installer chosen by media type and machine architecture into the temp folder, shows
 * its progress on WinForms controls supplied by the caller, and on success passes the installer
 * type to ExecuteControl.Execute. StartDownload stores the caller's controls and the chosen
 * Modelos value in static fields, because the progress and completion handlers read them from
 * there. It then blocks the calling thread in a DoEvents loop until the WebClient stops being
 * busy. GetEnumDescription turns a Modelos value into the temp file name, which both this class
 * and ExecuteControl use, so the two must agree.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using static ATRIdentifier.Program;

namespace ATRIdentifier
{
    public class DownloadControl
    {
        /// <summary>
        /// Each Description is the file name the installer is saved under in the temp folder, and
        /// ExecuteControl builds the same path from it, so changing a description changes the file
        /// on both sides.
        /// </summary>
        public enum Modelos
        {
            [Description("Safesign32.exe")]
            Safesign32 = 1,
            [Description("Safesign64.exe")]
            Safesign64 = 2,
            [Description("AWP32.msi")]
            AWP32 = 3,
            [Description("AWP64.msi")]
            AWP64 = 4,
            [Description("Safenet32.msi")]
            Safenet32 = 5,
            [Description("Safenet64.msi")]
            Safenet64 = 6
        }

        /// <summary>
        /// GetEnumDescription splits a Description on this character and returns the piece at index
        /// i. No description here contains it, so index 0 returns the whole text.
        /// </summary>
        private const char ENUM_SEPERATOR_CHARACTER = ';';
        private Stopwatch sw = new Stopwatch();

        private Downloadform instance = new Downloadform();

        /// <summary>
        /// These fields are static, so they are shared by every instance, and a second
        /// StartDownload call replaces the controls and installer type that the handlers of a
        /// running download will use.
        /// </summary>
        private static Label data;
        private static Modelos tipoAplicacao;
        private static Label downloaddata;
        private static ProgressBar atualizarprogresso;

        ServiceControl service = new ServiceControl();

        /// <summary>
        /// When midiaTipo is null or matches none of the three branches, no download starts, IsBusy
        /// is false and the method returns at once without updating any control.
        /// </summary>
        public void StartDownload(string atr, ProgressBar atualizar, Label baixado, Label recebedados, MidiaTipo? midiaTipo)
        {
            try
            {
                WebClient client = new WebClient();

                // Reads the machine-level variable. AMD64 or IA64 selects the 64-bit installer,
                // and any other value selects the 32-bit one, including null when the variable is
                // missing.
                string arquitetura = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);

                string path = $@"{AppDomain.CurrentDomain.BaseDirectory}Resources";
                string caminho = Path.GetTempPath();

                atr = atr.Replace("-", " ");

                // This setting applies to the whole process, so it affects every later connection
                // made through ServicePointManager, not only this download.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0)");
                // Both handlers are attached before any DownloadFileAsync call so that no early
                // progress or completion event is missed.
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);

                // These must be assigned before the download starts, because ProgressChanged may
                // run as soon as data arrives.
                atualizarprogresso = atualizar;
                data = baixado;
                downloaddata = recebedados;

                if (midiaTipo == MidiaTipo.Oberthur)
                {
                    if(arquitetura == "AMD64" || arquitetura == "IA64")
                    {
                        tipoAplicacao = Modelos.AWP64; 
                        // The target is the temp folder plus the description, so AWP64 is saved as
                        // AWP64.msi in the temp folder.
                        client.DownloadFileAsync(new Uri("https://statics.downloads.example/portals/10/downloads/awp/AWP_5.1.8_SR1_Brazil_(User)64-bit.MSI"), Path.Combine(caminho, GetEnumDescription(tipoAplicacao, 0)));
                    } else
                    {
                        tipoAplicacao = Modelos.AWP32; 
                        client.DownloadFileAsync(new Uri("https://statics.downloads.example/portals/10/downloads/awp/AWP_5.1.8_SR1_Brazil_(User)32-bit.MSI"), Path.Combine(caminho, GetEnumDescription(tipoAplicacao, 0)));
                    }
                }
                else if (midiaTipo == MidiaTipo.Safesign)
                {
                    if (arquitetura == "AMD64" || arquitetura == "IA64")
                    {
                        tipoAplicacao = Modelos.Safesign64; 
                        client.DownloadFileAsync(new Uri("https://statics.downloads.example/portals/10/downloads/SafeSignIC30124-x64-win-tu-admin.exe"), Path.Combine(caminho, GetEnumDescription(tipoAplicacao, 0)));
                    } else
                    {
                        tipoAplicacao = Modelos.Safesign32;
                        client.DownloadFileAsync(new Uri("https://statics.downloads.example/portals/10/downloads/SafeSignIC30124-x86-win-tu-admin.exe"), Path.Combine(caminho, GetEnumDescription(tipoAplicacao, 0)));
                    }                   
                }
                else if (midiaTipo == MidiaTipo.Safenet)
                {
                    if(arquitetura == "AMD64" || arquitetura == "IA64")
                    {
                        tipoAplicacao = Modelos.Safenet64; 
                        client.DownloadFileAsync(new Uri("https://statics.downloads.example/portals/10/downloads/middleware-x64-10.5.msi"), Path.Combine(caminho, GetEnumDescription(tipoAplicacao, 0)));                       
                    } else
                    {
                        tipoAplicacao = Modelos.Safenet32; 
                        client.DownloadFileAsync(new Uri("https://statics.downloads.example/portals/10/downloads/middleware-x32-10.5.msi"), Path.Combine(caminho, GetEnumDescription(tipoAplicacao, 0)));
                    }           
                }

                // WebClient posts its events to the calling UI thread, and DoEvents lets them run
                // while this method blocks. As a result, the completion handler, including the
                // install it triggers, runs inside this loop.
                while (client.IsBusy) { Application.DoEvents(); Thread.Sleep(100); /*Let the download events run... wait till file download complete...*/ }
                client.Dispose();
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Byte counts are shown in mebibytes. For example, 1,572,864 bytes received is 1572864 /
        /// 1024 / 1024 = 1.50 and is shown as "1.50 MB's".
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            string progress = $"{e.ProgressPercentage}%";
            string baixados = $"{(e.BytesReceived / 1024d / 1024d).ToString("0.00")} MB's / {(e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00")} MB's";
            atualizarprogresso.Value = e.ProgressPercentage;
            data.Text = progress;
            downloaddata.Text = baixados;
        }

        /// <summary>
        /// A download error is rethrown before anything else, so neither message box appears and
        /// the installer is not run. A cancelled download shows a message and skips the install.
        /// </summary>
        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }

                sw.Reset();

                if (e.Cancelled)
                {
                    MessageBox.Show("Download cancelado!");
                }
                else
                {
                    MessageBox.Show("Download finalizado! Por favor aguarde até o aplicativo ser executado.");
                    ExecuteControl.Execute(tipoAplicacao);
                }

            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Reads the DescriptionAttribute of the enum field by reflection and falls back to the
        /// member name when there is none, so Safenet32 gives "Safenet32.msi". An undefined value
        /// such as (Modelos)7 finds no field and throws, and an index beyond the split pieces also
        /// throws.
        /// </summary>
        public static string GetEnumDescription(System.Enum value, int i = 0)
        {

            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            string[] values = (attributes.Length > 0) ? attributes[0].Description.Split(ENUM_SEPERATOR_CHARACTER) : value.ToString().Split(ENUM_SEPERATOR_CHARACTER);
            return values[i].Trim();
        }
    }
}
