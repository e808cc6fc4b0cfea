/*
 * Runs one stubs/balance process for each test port behind socat and points environment variables
 * COM1 to COM8 at the pty links. It also points COM9 at a path that does not exist. xUnit shares a
 * single instance through the "Balance" collection and runs no tests in parallel. The constructor
 * makes a temporary folder and makes it the current directory. Connect builds BalanceCommunication
 * objects for a port, and Dispose kills each socat.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaDor.Tests
{
    /// <summary>
    /// Runs the tests in a temporary working folder (with Dat\ for the settings) and starts the balance
    /// stand-in behind socat on a pty for each port, pointing COM&lt;n&gt; at it.
    /// </summary>
    public sealed class BalanceFixture : IDisposable
    {
        public const string Serial = "T000000001";
        /// <summary>
        /// Each fixture gets its own GUID-named temporary folder, so settings, logs and backups
        /// from different runs stay apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "calvador-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Balance;
        private readonly List<Process> _socats = new List<Process>();

        public BalanceFixture()
        {
            string strDir = AppDomain.CurrentDomain.BaseDirectory;
            while (File.Exists(Path.Combine(strDir, "stubs", "balance")) == false)
            {
                // The trailing slash is trimmed first so GetDirectoryName drops a whole folder;
                // for example, "/x/bin/Debug/" becomes "/x/bin".
                strDir = Path.GetDirectoryName(strDir.TrimEnd('/'));
            }
            Balance = Path.Combine(strDir, "stubs", "balance");
            Directory.CreateDirectory(Path.Combine(Folder, "Dat"));
            Environment.CurrentDirectory = Folder;

            Start(1, "-s " + Serial);
            Start(2, "-f LD1.42CG -u 01");
            Start(3, "-f LS1.50 -u 01");
            Start(4, "-f E1.42 -u 01");
            Start(5, "-f LD1.30CG");
            Start(6, "-s R000000001");
            Start(7, "-d LF");
            Start(8, "-f LD1.CG");
            // No socat is started for this path, so opening COM9 finds nothing.
            Environment.SetEnvironmentVariable("COM9", Path.Combine(Folder, "nothing"));
        }

        private void Start(int nPort, string strArgs)
        {
            string strPty = Path.Combine(Folder, "com" + nPort);
            // socat makes a raw, non-echoing pty at the link path and connects it to the balance
            // process started with the port's arguments.
            _socats.Add(Process.Start(new ProcessStartInfo("socat", "PTY,link=" + strPty + ",raw,echo=0 \"EXEC:" + Balance + " " + strArgs + "\"") { UseShellExecute = false }));
            // The loop waits up to 100 × 50 ms, which is 5 seconds, for socat to create the link,
            // and then goes on even if it has not appeared.
            for (int i = 0; i < 100 && File.Exists(strPty) == false; i++)
            {
                Thread.Sleep(50);
            }
            Environment.SetEnvironmentVariable("COM" + nPort, strPty);
        }

        /// <summary>
        /// A BalanceCommunication joined as the window joins it, on the port COM&lt;n&gt;.
        /// </summary>
        public BalanceCommunication Connect(int nPort, SettingFilePath settingFilePath, UserInformationFile userInformationFile, bool bLog = false)
        {
            SettingCommunication setting = new SettingCommunication { PortName = "COM" + nPort, Log = bLog };
            BalanceCommunication balance = new BalanceCommunication();
            // The same setting object goes to both Initalize and SetSetting.
            balance.Initalize(settingFilePath, userInformationFile, setting);
            balance.SetSetting(setting);
            return balance;
        }

        public void Dispose()
        {
            foreach (Process socat in _socats)
            {
                socat.Kill();
            }
        }
    }

    [CollectionDefinition("Balance")]
    public class BalanceCollection : ICollectionFixture<BalanceFixture>
    {
    }
}
