/*
 * Installs an installer downloaded to the temp folder and then starts the installed tool. Execute
 * first throws when a known install path already exists, so nothing runs in that case. Otherwise
 * it runs the installer and waits for it: an .exe runs directly through RunProcess, and an .msi
 * runs through msiexec with elevation in InstallProcess. It then calls ServiceControl.StartService
 * and, for two of the families, starts the installed tool without waiting if no process with that
 * name is running. The registry and WMI helpers list or search installed program names.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.IO;

namespace ATRIdentifier
{
    class ExecuteControl
    {
        /// <summary>
        /// Fixed install locations are used both to refuse reinstalling and to start the tool
        /// afterwards, so a copy installed anywhere else is not detected.
        /// </summary>
        static string caminhoSafesign = @"C:\Program Files\A.E.T. Europe B.V\SafeSign\tokenadmin.exe";
        static string caminhoOberthur = @"C:\Program Files (x86)\Oberthur Technologies\AWP\IdentityManager.exe";
        static string caminhoSafenet64 = @"C:\Program Files\SafeNet\Authentication\SAC\x64\SACTools.exe";
        static string caminhoSafenet32 = @"C:\Program Files\SafeNet\Authentication\SAC\x32\SACTools.exe";
        /// <summary>
        /// This is the same folder DownloadControl saves into, so the path built in Execute points
        /// at the downloaded file.
        /// </summary>
        protected static string tempPath = Path.GetTempPath();

        public static void Execute(DownloadControl.Modelos tipoAplicacao)
        {
            try
            {
                // For example, Safesign64 resolves to Safesign64.exe in the temp folder.
                string path = Path.Combine(tempPath, DownloadControl.GetEnumDescription(tipoAplicacao, 0));

                if (tipoAplicacao == DownloadControl.Modelos.Safesign32 || tipoAplicacao == DownloadControl.Modelos.Safesign64)
                {
                    if (File.Exists(caminhoSafesign))
                    {
                        throw new Exception("Já existe uma versão do Safesign instalada nessa máquina. Verifique se a reinstalação é realmente necessária.");
                    }
                    // The installer is waited on, so the File.Exists check that follows sees the
                    // result of the install.
                    RunProcess(path);
                    ServiceControl.StartService();
                    if (File.Exists(caminhoSafesign) && !ProgramIsRunning(caminhoSafesign))
                    {
                        RunProcess(caminhoSafesign, false);
                    }
                }
                else if (tipoAplicacao == DownloadControl.Modelos.AWP32 || tipoAplicacao == DownloadControl.Modelos.AWP64)
                {
                    if (File.Exists(caminhoOberthur))
                    {
                        throw new Exception("Já existe uma versão do Oberthur instalada nessa máquina. Verifique se a reinstalação é realmente necessária.");
                    }
                    InstallProcess(path);
                    ServiceControl.StartService();
                }
                else if (tipoAplicacao == DownloadControl.Modelos.Safenet32 || tipoAplicacao == DownloadControl.Modelos.Safenet64)
                {
                    // An existing copy at either architecture's path blocks the install, whichever
                    // model was downloaded.
                    if (File.Exists(caminhoSafenet32) || File.Exists(caminhoSafenet64))
                    {
                        throw new Exception("Já existe uma versão do Safenet instalada nessa máquina. Verifique se a reinstalação é realmente necessária.");
                    }
                    InstallProcess(path);
                    ServiceControl.StartService();
                    // Only the tool matching the downloaded architecture is started, with esperar
                    // false so that Execute does not wait for the tool to close.
                    if (tipoAplicacao == DownloadControl.Modelos.Safenet32 && File.Exists(caminhoSafenet32) && !ProgramIsRunning(caminhoSafenet32))
                    {
                        RunProcess(caminhoSafenet32, false);
                    }
                    if (tipoAplicacao == DownloadControl.Modelos.Safenet64 && File.Exists(caminhoSafenet64) && !ProgramIsRunning(caminhoSafenet64))
                    {
                        RunProcess(caminhoSafenet64, false);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// UseShellExecute must be true for the runas verb to request elevation. The path is quoted
        /// so that a temp folder containing spaces still reaches msiexec as a single argument. If
        /// the user declines elevation, Start throws.
        /// </summary>
        public static void InstallProcess(string path)
        {
            var proc = new Process
            {
                StartInfo =
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = tempPath,
                    FileName = @"msiexec",
                    UseShellExecute = true,
                    Arguments = $@"/i ""{path}""",
                    Verb = "runas"
                }
            };
            proc.Start();
            proc.WaitForExit();
            proc.Dispose();
        }

        /// <summary>
        /// Output redirection needs UseShellExecute set to false. With esperar false the method
        /// returns right after start, and Dispose only releases the handle, leaving the process
        /// running.
        /// </summary>
        public static void RunProcess(string path, bool esperar = true)
        {
            var proc = new Process
            {
                StartInfo =
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = path,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            proc.Start();
            if (esperar)
            {
                proc.WaitForExit();
            }
            proc.Dispose();
        }

        /// <summary>
        /// Matches by name alone, lower-cased and without extension, so a path ending in
        /// SACTools.exe becomes "sactools". Any process with that name counts, whatever folder it
        /// was started from.
        /// </summary>
        private static bool ProgramIsRunning(string FullPath)
        {

            string path = Path.GetDirectoryName(FullPath);
            string name = Path.GetFileNameWithoutExtension(FullPath).ToLower();
            bool isRunning = false;

            foreach (Process p in Process.GetProcessesByName(name))
            {
                if (p != null)
                {
                    isRunning = true;
                    break;
                }
            }
            return isRunning;
        }

        static bool IsSoftwareInstalled(string softwareName)
        {
            List<string> Names = new List<string>();
            // Backslashes and single quotes are escaped so the name can sit inside the WQL string
            // literal, and the surrounding % characters make LIKE match it anywhere in the product
            // name.
            string escapedName = (softwareName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var mgmt = new ManagementObjectSearcher("SELECT * FROM Win32_Product WHERE Name LIKE '%" + escapedName + "%' ");

            foreach (ManagementObject result in mgmt.Get())
            {
                if (result != null && result["Name"] != null)
                {
                    Names.Add(result["Name"].ToString());
                }
            }

            // Rechecks the names with an ordinal, case-sensitive Contains. With null input, any
            // returned row makes Contains throw, and if no rows come back the method returns
            // false.
            if (Names.Any(x => x.Contains(softwareName)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects the DisplayName of each subkey under the machine's Uninstall key. A subkey
        /// without DisplayName makes ToString throw, and the catch skips it. A 32-bit process is
        /// redirected to the 32-bit registry view.
        /// </summary>
        public static List<string> GetInstalledApps()
        {
            List<string> results = new List<string>();
            string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallKey))
            {
                foreach (string skName in rk.GetSubKeyNames())
                {
                    using (RegistryKey sk = rk.OpenSubKey(skName))
                    {
                        try
                        {
                            results.Add(sk.GetValue("DisplayName").ToString());
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            return results;
        }
    }
}
