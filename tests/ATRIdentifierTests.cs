/*
 * Exercises the download form, DownloadControl and ExecuteControl inside the folder named by
 * UNIDADE, comparing packages saved in the temp folder with the served files and comparing the
 * commands written to registro.log with the expected text. Before each test the log, every entry
 * in that folder whose name starts with C: and the contents of every package are cleared. All
 * WinForms work runs on one background thread fed through NaThreadDaTela, and the tests share
 * these folders, so they must not run in parallel.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static ATRIdentifier.Program;

namespace ATRIdentifier.Tests
{
    // Runs on the stand-ins that test.sh sets up (stubs/preparar): the tests share the drive
    // folder $UNIDADE, so they stay in one class and never run in parallel.
    public class ATRIdentifierTests
    {
        /// <summary>
        /// Read once; if UNIDADE is unset, the Path.Combine below throws and the whole class fails
        /// to initialize.
        /// </summary>
        static readonly string unidade = Environment.GetEnvironmentVariable("UNIDADE");
        static readonly string temp = Path.GetTempPath();
        static readonly string registro = Path.Combine(unidade, "registro.log");

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before each one; making
        /// the drive folder current lets relative paths such as C:\Program Files\... resolve inside
        /// it.
        /// </summary>
        public ATRIdentifierTests()
        {
            Directory.SetCurrentDirectory(unidade);
            File.Delete(registro);
            foreach (string instalado in Directory.GetFileSystemEntries(unidade, "C:*"))
            {
                if (Directory.Exists(instalado)) Directory.Delete(instalado, true); else File.Delete(instalado);
            }
            foreach (string pacote in Pacotes())
            {
                // Packages are emptied rather than deleted, so a test can check that each one
                // stays at zero bytes.
                File.WriteAllText(pacote, "");
            }
        }

        // Mono's WinForms posts the WebClient events to the thread of the first form it showed:
        // every test that touches controls runs on that one thread.
        static readonly BlockingCollection<Action> tela = new BlockingCollection<Action>();

        static ATRIdentifierTests()
        {
            // The collection is never completed, so this loop never ends; IsBackground lets the
            // test process exit regardless.
            new Thread(() => { foreach (Action acao in tela.GetConsumingEnumerable()) acao(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Blocks for up to 60 seconds; an exception thrown on the UI thread is caught there and
        /// rethrown here, and a timeout fails the assertion instead.
        /// </summary>
        static void NaThreadDaTela(Action acao)
        {
            var fim = new ManualResetEventSlim();
            Exception erro = null;
            tela.Add(() => { try { acao(); } catch (Exception e) { erro = e; } fim.Set(); });
            Assert.True(fim.Wait(60000));
            if (erro != null) throw erro;
        }

        // The user's temp folder (TMPDIR) holds the test run's own files too: only the packages are the program's.
        static string[] Pacotes() => Directory.GetFiles(temp, "*.msi").Concat(Directory.GetFiles(temp, "*.exe")).ToArray();

        /// <summary>
        /// Removes the drive folder prefix so a logged path reads like temp/AWP32.msi; with no log
        /// the result is the empty string.
        /// </summary>
        static string Registro() => File.Exists(registro) ? File.ReadAllText(registro).Replace(unidade + "/", "") : "";

        /// <summary>
        /// Each case gives the package's temp file name, its path under the served downloads folder
        /// and the exact expected log; the last case passes a null type to the form and starts the
        /// download from a Shown handler on the UI thread instead.
        /// </summary>
        [Theory]
        [InlineData(MidiaTipo.Safesign, "Safesign32.exe", "SafeSignIC30124-x86-win-tu-admin.exe", "instalado C:\\Program Files\\A.E.T. Europe B.V\\SafeSign\\tokenadmin.exe\nsc start SCardSvr\naberto C:/Program Files/A.E.T. Europe B.V/SafeSign/tokenadmin.exe\n")]
        [InlineData(MidiaTipo.Oberthur, "AWP32.msi", "awp/AWP_5.1.8_SR1_Brazil_(User)32-bit.MSI", "msiexec /i temp/AWP32.msi\ninstalado C:\\Program Files (x86)\\Oberthur Technologies\\AWP\\IdentityManager.exe\nsc start SCardSvr\n")]
        [InlineData(MidiaTipo.Safenet, "Safenet32.msi", "middleware-x32-10.5.msi", "msiexec /i temp/Safenet32.msi\ninstalado C:\\Program Files\\SafeNet\\Authentication\\SAC\\x32\\SACTools.exe\nsc start SCardSvr\naberto C:/Program Files/SafeNet/Authentication/SAC/x32/SACTools.exe\n")]
        [InlineData(MidiaTipo.Oberthur, "AWP32.msi", "awp/AWP_5.1.8_SR1_Brazil_(User)32-bit.MSI", "msiexec /i temp/AWP32.msi\ninstalado C:\\Program Files (x86)\\Oberthur Technologies\\AWP\\IdentityManager.exe\nsc start SCardSvr\n", true)]
        public void Downloadform_BaixaEInstalaOPacoteDaMidia(MidiaTipo midiaTipo, string pacote, string url, string esperado, bool naThreadDaTela = false)
        {
            Downloadform form = null;
            bool mensagemFechada = false;
            string porcentagem = null;
            NaThreadDaTela(() =>
            {
                form = new Downloadform("3B-7F-96", naThreadDaTela ? null : (MidiaTipo?)midiaTipo);
                if (naThreadDaTela)
                {
                    // StartDownload called on the form's own thread must let the download's events run.
                    form.Shown += (s, e) => new DownloadControl().StartDownload("3B-7F-96", (ProgressBar)form.Controls["progressoDownload"],
                        (Label)form.Controls["lblPorcentagem"], (Label)form.Controls["lblBaixados"], midiaTipo);
                }
                // Polls every 300 ms: one tick closes any other open form, the completion message
                // box, and a later tick reads the percentage and closes the main form.
                var timer = new System.Windows.Forms.Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    // The tick after the MessageBox closed comes once Completed ran ExecuteControl.Execute.
                    if (mensagemFechada)
                    {
                        porcentagem = form.Controls["lblPorcentagem"].Text;
                        form.Close();
                    }
                    // The list is copied first because closing a form changes
                    // Application.OpenForms during enumeration.
                    foreach (Form mensagem in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        mensagem.Close();
                        mensagemFechada = true;
                    }
                };
                timer.Start();
                // Blocks this queued action until the timer closes the form.
                Application.Run(form);
                timer.Dispose();
            });

            Assert.True(mensagemFechada);
            Assert.Equal("100%", porcentagem);
            string servido = Path.Combine(unidade, "../stubs/statics.downloads.example/portals/10/downloads", url);
            // The saved package must equal the served file's text.
            Assert.Equal(File.ReadAllText(servido), File.ReadAllText(Path.Combine(temp, pacote)));
            Assert.Equal(esperado, Registro());
        }

        /// <summary>
        /// Each case creates an empty file at the product's executable path; Execute must then
        /// throw with the product name and log nothing, so no installer or sc ran.
        /// </summary>
        [Theory]
        [InlineData(DownloadControl.Modelos.Safesign32, @"C:\Program Files\A.E.T. Europe B.V\SafeSign\tokenadmin.exe", "Safesign")]
        [InlineData(DownloadControl.Modelos.AWP32, @"C:\Program Files (x86)\Oberthur Technologies\AWP\IdentityManager.exe", "Oberthur")]
        [InlineData(DownloadControl.Modelos.Safenet32, @"C:\Program Files\SafeNet\Authentication\SAC\x64\SACTools.exe", "Safenet")]
        public void Execute_RecusaReinstalar(DownloadControl.Modelos modelo, string programa, string nome)
        {
            File.WriteAllText(programa, "");

            var erro = Assert.Throws<Exception>(() => ExecuteControl.Execute(modelo));

            Assert.Equal($"Já existe uma versão do {nome} instalada nessa máquina. Verifique se a reinstalação é realmente necessária.", erro.Message);
            Assert.Equal("", Registro());
        }

        [Fact]
        public void StartDownload_SemTipoDeMidiaNaoBaixaNada()
        {
            // With a null media type no package receives data, so each stays at the zero length
            // left by the constructor.
            NaThreadDaTela(() => new DownloadControl().StartDownload("", new ProgressBar(), new Label(), new Label(), null));

            Assert.All(Pacotes(), pacote => Assert.Equal(0, new FileInfo(pacote).Length));
        }

        [Fact]
        public void GetInstalledApps_ListaOsNomesDoRegistro()
        {
            // Points Mono's registry emulation at a folder inside the drive and rebuilds the
            // Uninstall key, so leftovers from earlier runs cannot appear.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(unidade, "registro-teste"));
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            Registry.LocalMachine.DeleteSubKeyTree(uninstall, false);
            using (RegistryKey chave = Registry.LocalMachine.CreateSubKey(uninstall))
            {
                chave.CreateSubKey("SACTools").SetValue("DisplayName", "SafeNet Authentication Client");
                // A subkey without DisplayName must not contribute an entry, leaving exactly one
                // name.
                chave.CreateSubKey("SemNome").SetValue("Versao", "1.0");
            }

            Assert.Equal(new[] { "SafeNet Authentication Client" }, ExecuteControl.GetInstalledApps());
        }
    }
}
