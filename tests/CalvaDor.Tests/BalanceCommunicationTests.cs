/*
 * Tests the balance's serial-port jobs against the stubs/balance process, which runs behind a
 * pseudo-terminal set up by BalanceFixture, and tests the settings and backup files those jobs
 * use. Each test gets a BalanceCommunication from the fixture's Connect on one port, opens it and
 * runs a job. It then closes the port and calls Uninitalize. The jobs that report through handlers
 * go through Run, which turns the progress, error and complete callbacks into a progress count and
 * one result number. The settings and file tests go straight to SettingCommunication,
 * SettingFilePath and UserInformationFile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace CalvaDor.Tests
{
    [Collection("Balance")]
    public class BalanceCommunicationTests
    {
        private readonly BalanceFixture _fixture;
        /// <summary>
        /// xUnit builds a new class instance for each test, so a folder set on this object in one
        /// test does not carry over to the next; Connect hands it to the BalanceCommunication.
        /// </summary>
        private readonly SettingFilePath _settingFilePath = new SettingFilePath();
        private readonly UserInformationFile _userInformationFile = new UserInformationFile();

        public BalanceCommunicationTests(BalanceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The 32-hex-digit GUID suffix gives each call its own path inside the shared fixture
        /// folder, so files left by earlier tests or calls are never reused.
        /// </summary>
        private string TestFile(string strName)
        {
            return Path.Combine(_fixture.Folder, strName + "-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Opens the port, runs the job through its three handlers, and returns the progress count and the
        /// error number (0 when it completed).
        /// </summary>
        private static int Run(BalanceCommunication balance, Action<BalanceCommunication.ProgressHandler, BalanceCommunication.ErrorHandler, BalanceCommunication.CompleteHandler> start, out int nProgress)
        {
            // The handlers run on the job's worker thread; the count and result are read only
            // after the wait below has seen the event set.
            int nCount = 0;
            int nResult = -1;
            ManualResetEvent done = new ManualResetEvent(false);
            Assert.True(balance.Open());
            // The error handler stores the job's error number, and the complete handler stores 0;
            // either one releases the wait.
            start(nUserID => nCount++, nErrorNo => { nResult = nErrorNo; done.Set(); }, () => { nResult = 0; done.Set(); });
            // The wait fails the test if neither handler fires within 60 seconds, so the -1 start
            // value is never returned.
            Assert.True(done.WaitOne(60000));
            // The worker removes its handlers after it reports; the next job may start only then.
            while (balance.IsThreadAlive() == true)
            {
                Thread.Sleep(10);
            }
            // The port is closed only after the worker thread has ended, so the next Run can open
            // it again.
            balance.Close();
            nProgress = nCount;
            return nResult;
        }

        [Fact]
        public void ComTestReturnsTheSerialNumber()
        {
            BalanceCommunication balance = _fixture.Connect(1, _settingFilePath, _userInformationFile);
            Assert.True(balance.Open());
            Assert.Equal(0, balance.ComTestProc(out string strSerialNumber));
            Assert.Equal(BalanceFixture.Serial, strSerialNumber);
            balance.Close();
            balance.Uninitalize();
        }

        [Fact]
        public void OpenFailsOnAPortWithNothingBehindIt()
        {
            // The fixture points COM9 at a path it never creates, so there is nothing to open.
            BalanceCommunication balance = _fixture.Connect(9, _settingFilePath, _userInformationFile);
            Assert.False(balance.Open());
            balance.Uninitalize();
        }

        [Theory]
        [InlineData(2, 10)]     // LD1.42CG passes, and the operator's login is refused
        [InlineData(3, 10)]     // LS1.50
        [InlineData(4, 10)]     // E1.42
        [InlineData(5, 20)]     // LD1.30CG is too old
        [InlineData(8, 20)]     // LD1.CG can't be read
        public void ComTestChecksTheFirmwareBeforeTheLogin(int nPort, int nExpected)
        {
            BalanceCommunication balance = _fixture.Connect(nPort, _settingFilePath, _userInformationFile);
            Assert.True(balance.Open());
            // The firmware and login checks give two different numbers: 10 for ports 2 to 4 and 20
            // for ports 5 and 8.
            Assert.Equal(nExpected, balance.ComTestProc(out string strSerialNumber));
            balance.Close();
            balance.Uninitalize();
        }

        [Fact]
        public void StopEndsTheJobWithoutAReport()
        {
            // The stand-in on COM7 waits for LF, so the read of user 1 times out while the stop waits.
            int nReports = 0;
            BalanceCommunication balance = _fixture.Connect(7, _settingFilePath, _userInformationFile);
            Assert.True(balance.Open());
            balance.BackupProc(nUserID => nReports++, nErrorNo => nReports++, () => nReports++);
            // The half-second sleep lets the worker start its read of user 1 before the stop is
            // requested.
            Thread.Sleep(500);
            Assert.True(balance.StopProc());
            // None of the three handlers may have fired, whether for progress, error or
            // completion.
            Assert.Equal(0, nReports);
            balance.Close();
            balance.Uninitalize();
        }

        [Fact]
        public void LogHoldsTheSentAndReceivedLines()
        {
            // The last argument turns logging on; the log is written to the fixture folder, which
            // is the current directory.
            BalanceCommunication balance = _fixture.Connect(1, _settingFilePath, _userInformationFile, true);
            Assert.True(balance.Open());
            Assert.Equal(0, balance.ComTestProc(out string strSerialNumber));
            balance.Close();
            balance.Uninitalize();
            string strLog = File.ReadAllText(Path.Combine(_fixture.Folder, "AP_LOG.log"));
            Assert.Contains("INFO Send:SN", strLog);
            Assert.Contains("INFO Recv:SN " + BalanceFixture.Serial, strLog);
        }

        [Fact]
        public void BackupSavesWhatTheBalanceSent()
        {
            _settingFilePath.BackupFolder = TestFile("backup");
            BalanceCommunication balance = _fixture.Connect(1, _settingFilePath, _userInformationFile);
            Assert.Equal(0, Run(balance, balance.BackupProc, out int nProgress));
            balance.Uninitalize();
            // A full backup is expected to report progress 91 times.
            Assert.Equal(91, nProgress);

            // What the stand-in with the same serial number answers for user 1 and the administrator
            ProcessStartInfo info = new ProcessStartInfo(_fixture.Balance, "-s " + BalanceFixture.Serial) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            Process process = Process.Start(info);
            // Running the process directly on stdin with the same -s serial number gives the 11
            // lines for user 1 and then the 11 lines for user 99, each ended by CR.
            process.StandardInput.Write("RU=01\rRU=99\r");
            process.StandardInput.Close();
            string[] strLines = process.StandardOutput.ReadToEnd().TrimEnd('\r').Split('\r');
            process.WaitForExit();

            UserInformationFile file = new UserInformationFile();
            Assert.True(file.Load(_settingFilePath.BackupFolder));
            for (int nLine = 1; nLine <= 11; nLine++)
            {
                file.GetUserInformation(1, nLine, out byte[] bUser1);
                file.GetUserInformation(99, nLine, out byte[] bAdmin);
                Assert.Equal(strLines[nLine - 1], BitConverter.ToString(bUser1).Replace("-", ""));
                Assert.Equal(strLines[nLine + 10], BitConverter.ToString(bAdmin).Replace("-", ""));
            }
        }

        [Fact]
        public void RestoreWritesTheRestoreFileAndVerifyFindsIt()
        {
            string strBackup = TestFile("backup");
            string strChanged = TestFile("changed");
            string strOneByte = TestFile("onebyte");
            _settingFilePath.BackupFolder = strBackup;
            // Port 6 runs with its own serial number, so this backup and restore does not share a
            // balance with the port 1 tests.
            BalanceCommunication balance = _fixture.Connect(6, _settingFilePath, _userInformationFile);
            Assert.Equal(0, Run(balance, balance.BackupProc, out int nProgress));

            // Two 4-byte words of user 5's line 1 swap places: the line changes, and the balance's sum in
            // line 11 stays the same.
            UserInformationFile file = new UserInformationFile();
            Assert.True(file.Load(strBackup));
            file.GetUserInformation(5, 1, out byte[] bLine);
            byte[] bSwapped = (byte[])bLine.Clone();
            // Bytes 0 to 3 and bytes 4 to 7 trade places, so the line is changed but holds the
            // same bytes.
            Array.Copy(bLine, 0, bSwapped, 4, 4);
            Array.Copy(bLine, 4, bSwapped, 0, 4);
            Assert.NotEqual(bLine, bSwapped);
            file.SetUserInformation(5, 1, bSwapped);
            Assert.True(file.Save(strChanged));

            _settingFilePath.RestoreFolder = strChanged;
            // The restore reads the changed file through RestoreFolder, and the verify then
            // compares the balance against that same file, so a verify result of 0 shows the swap
            // was written.
            Assert.Equal(0, Run(balance, balance.RestoreProc, out nProgress));
            Assert.Equal(91, nProgress);
            Assert.Equal(0, Run(balance, (p, e, c) => balance.VerifyProc(p, e, c, strChanged), out nProgress));
            Assert.Equal(91, nProgress);

            // Flipping the low bit of byte 10 gives a file that no longer matches the balance, and
            // the verify is expected to end with 40.
            bSwapped[10] ^= 1;
            file.SetUserInformation(5, 1, bSwapped);
            Assert.True(file.Save(strOneByte));
            Assert.Equal(40, Run(balance, (p, e, c) => balance.VerifyProc(p, e, c, strOneByte), out nProgress));
            balance.Uninitalize();
        }

        [Fact]
        public void FileErrorsEndTheJob()
        {
            string strText = TestFile("text");
            File.WriteAllText(strText, "not a backup");
            _settingFilePath.RestoreFolder = strText;
            _settingFilePath.BackupFolder = Path.Combine(_fixture.Folder, "missing", "backup");
            BalanceCommunication balance = _fixture.Connect(1, _settingFilePath, _userInformationFile);
            // The restore source is a plain text file and gives 60; the backup target is in a
            // folder that does not exist and gives 50.
            Assert.Equal(60, Run(balance, balance.RestoreProc, out int nProgress));
            Assert.Equal(50, Run(balance, balance.BackupProc, out nProgress));
            balance.Uninitalize();
        }

        [Fact]
        public void SavedSettingsLoadAgain()
        {
            // Each setting uses a value other than its default, so a load that kept the defaults
            // would fail the comparison.
            new SettingCommunication { PortName = "COM7", BaudRate = 9600, Parity = System.IO.Ports.Parity.Even, StopBits = System.IO.Ports.StopBits.Two, Handsake = HandsakeKind.SOFT, Delimiter = DelimiterKind.CRLF, Log = true }.Save();
            new SettingFilePath { BackupFolder = "/a/b", RestoreFolder = "/c", VerifyFolder = "/d" }.Save();
            SettingCommunication setting = new SettingCommunication();
            setting.Load();
            SettingFilePath path = new SettingFilePath();
            path.Load();
            // The values are packed into object arrays so that a single assertion compares all
            // seven settings.
            Assert.Equal(new object[] { "COM7", 9600, System.IO.Ports.Parity.Even, System.IO.Ports.StopBits.Two, HandsakeKind.SOFT, DelimiterKind.CRLF, true },
                new object[] { setting.PortName, setting.BaudRate, setting.Parity, setting.StopBits, setting.Handsake, setting.Delimiter, setting.Log });
            Assert.Equal(new[] { "/a/b", "/c", "/d" }, new[] { path.BackupFolder, path.RestoreFolder, path.VerifyFolder });
        }

        [Fact]
        public void UserInformationFileKeepsItsBytesAndChecksThem()
        {
            string strFile = TestFile("file");
            UserInformationFile file = new UserInformationFile();
            // The line ends in 255, so a byte that was truncated or sign-changed on save would
            // show up in the comparison.
            file.SetUserInformation(99, 11, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 255 });
            Assert.True(file.Save(strFile));
            Assert.True(file.IsFileCheck(strFile));

            UserInformationFile loaded = new UserInformationFile();
            Assert.True(loaded.Load(strFile));
            loaded.GetUserInformation(99, 11, out byte[] bLine);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 255 }, bLine);

            byte[] bFile = File.ReadAllBytes(strFile);
            // One bit flipped inside the file has to make Load fail; later, a text file has to
            // fail IsFileCheck.
            bFile[100] ^= 1;
            File.WriteAllBytes(strFile, bFile);
            Assert.False(loaded.Load(strFile));

            File.WriteAllText(strFile, "not a backup");
            Assert.False(loaded.IsFileCheck(strFile));
        }
    }
}
