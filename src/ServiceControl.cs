/*
 * Starts the Windows smart card service by running sc hidden with the runas verb, which requests
 * elevation, and blocks until sc exits.
 */
using System.Diagnostics;

namespace ATRIdentifier
{
    class ServiceControl
    {
        /// <summary>
        /// Inicia o serviço de cartão inteligente do Windows (SCardSvr).
        /// </summary>
        public static void StartService()
        {
            var startInfo = new ProcessStartInfo("sc", "start SCardSvr")
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true,
                Verb = "runas"
            };
            using (Process sc = Process.Start(startInfo))
            {
                sc.WaitForExit();
            }
        }
    }
}
