/*
 * Runs the main window for a serial link to a balance: it shows and saves the communication
 * settings, runs a communication test, and walks the user through backup, restore or verify in
 * three steps. Load reads the saved settings, fills the controls and only then hooks the change
 * handlers. Step 1 checks the path and saves it, step 2 opens the port, runs ExecutionCheckProc
 * and starts the chosen process with three callbacks, and step 3 shows progress. The callbacks
 * hand their work to the window thread, where the shared _running flag decides whether a late
 * report still counts.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using CalvaDor.Properties;

namespace CalvaDor
{
    /// <summary>
    /// メイン画面：通信設定と通信テスト、バックアップ・復元・検証のウィザード
    /// </summary>
    public partial class FormCalvaDor : Form
    {
        /// <summary>
        /// The order of these members matters: ModeText casts _mode to int to pick a row of its
        /// text table, so a reordering must be matched there.
        /// </summary>
        private enum ModeKind
        {
            Backup,
            Restore,
            Verify,
        }

        /// <summary>
        /// ShowError has no case for -1, so this value always gets the default message.
        /// </summary>
        private const int PORT_NOT_OPENED = -1;     //!< ポートが開けない場合のエラー番号

        private SettingCommunication _settingCommunication;     //!< 通信設定
        private SettingFilePath _settingFilePath;               //!< ファイルパス設定
        private UserInformationFile _userInformationFile;       //!< バックアップファイル
        private BalanceCommunication _balanceCommunication;     //!< 天秤との通信
        private ModeKind _mode;                                 //!< 選択中のモード
        /// <summary>
        /// buttonAction_Click branches on this value: 1 checks the file, 2 starts the process, and
        /// 3 stops or finishes.
        /// </summary>
        private int _step;                                      //!< 表示中のステップ (1-3)
        /// <summary>
        /// Set true only in StartProc. The stop click, ShowProcError, ShowComplete and closing
        /// clear it, and the Show handlers return early while it is false.
        /// </summary>
        private bool _running;                                  //!< 処理スレッドが実行中
        /// <summary>
        /// ShowProgress measures elapsed time from here to estimate the time remaining.
        /// </summary>
        private DateTime _startTime;                            //!< 処理の開始時刻

        public FormCalvaDor()
        {
            InitializeComponent();
        }

        private void FormCalvaDor_Load(object sender, EventArgs e)
        {
            // The settings are loaded before BalanceCommunication is created, so Initalize and
            // SetSetting receive the saved values.
            _settingCommunication = new SettingCommunication();
            _settingCommunication.Load();
            _settingFilePath = new SettingFilePath();
            _settingFilePath.Load();
            _userInformationFile = new UserInformationFile();
            _balanceCommunication = new BalanceCommunication();
            _balanceCommunication.Initalize(_settingFilePath, _userInformationFile, _settingCommunication);
            _balanceCommunication.SetSetting(_settingCommunication);

            // 通信設定の表示
            for (int i = 1; i <= 20; i++)
            {
                // The port list is fixed at COM1 to COM20, whatever ports the machine has.
                comboBoxPort.Items.Add("COM" + i);
            }
            comboBoxPort.SelectedItem = _settingCommunication.PortName;
            // Each stored value is matched by its ToString text, so the items in the designer must
            // spell the enum names exactly, as in "None" or "Two".
            comboBoxBaudRate.SelectedItem = _settingCommunication.BaudRate.ToString();
            comboBoxParity.SelectedItem = _settingCommunication.Parity.ToString();
            comboBoxStopBits.SelectedItem = _settingCommunication.StopBits.ToString();
            comboBoxHandsake.SelectedItem = _settingCommunication.Handsake.ToString();
            comboBoxDelimiter.SelectedItem = _settingCommunication.Delimiter.ToString();
            checkBoxLog.Checked = _settingCommunication.Log;

            // The handlers are added after the values are shown, so showing them saves nothing.
            foreach (ComboBox comboBox in new[] { comboBoxPort, comboBoxBaudRate, comboBoxParity, comboBoxStopBits, comboBoxHandsake, comboBoxDelimiter })
            {
                comboBox.SelectedIndexChanged += Setting_Changed;
            }
            checkBoxLog.CheckedChanged += Setting_Changed;

            buttonBackup.Text = Resources.BalanceBackupButton;
            buttonRestore.Text = Resources.BalanceRestoreButton;
            buttonVerify.Text = Resources.BalanceVerifyButton;
            // The window opens in Backup mode at step 1.
            SetMode(ModeKind.Backup);
        }

        /// <summary>
        /// 通信設定の変更を保存して反映
        /// </summary>
        private void Setting_Changed(object sender, EventArgs e)
        {
            // Each combo is read back from its displayed text, so every combo needs a selection;
            // an empty text would fail int.Parse or Enum.Parse.
            _settingCommunication.PortName = comboBoxPort.Text;
            _settingCommunication.BaudRate = int.Parse(comboBoxBaudRate.Text);
            _settingCommunication.Parity = (Parity)Enum.Parse(typeof(Parity), comboBoxParity.Text);
            _settingCommunication.StopBits = (StopBits)Enum.Parse(typeof(StopBits), comboBoxStopBits.Text);
            _settingCommunication.Handsake = (HandsakeKind)Enum.Parse(typeof(HandsakeKind), comboBoxHandsake.Text);
            _settingCommunication.Delimiter = (DelimiterKind)Enum.Parse(typeof(DelimiterKind), comboBoxDelimiter.Text);
            _settingCommunication.Log = checkBoxLog.Checked;
            // The settings are saved and then passed to the communication object, so the next Open
            // uses them.
            _settingCommunication.Save();
            _balanceCommunication.SetSetting(_settingCommunication);
        }

        /// <summary>
        /// 通信テスト
        /// </summary>
        private void buttonComTest_Click(object sender, EventArgs e)
        {
            string strSerialNumber = "";
            // Starting with the port error means a failed Open is reported as a port that cannot
            // be opened.
            int nErrorNo = PORT_NOT_OPENED;

            Cursor = Cursors.WaitCursor;
            if (_balanceCommunication.Open() == true)
            {
                nErrorNo = _balanceCommunication.ComTestProc(out strSerialNumber);
                // The port is closed after each test, pass or fail, so the test leaves nothing
                // open for a later Open.
                _balanceCommunication.Close();
            }
            Cursor = Cursors.Default;

            // ComTestProc returns 0 on success and gives the serial number through its out
            // parameter.
            if (nErrorNo == 0)
            {
                MessageBox.Show(string.Format(Resources.Balance_ComTestSucceed, strSerialNumber), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                ShowError(nErrorNo);
            }
        }

        /// <summary>
        /// エラー番号のメッセージを表示（全処理共通）
        /// </summary>
        private void ShowError(int nErrorNo)
        {
            string strMessage;
            // Codes 1 and 3 share a message, and any code not listed, including PORT_NOT_OPENED,
            // falls to the default.
            switch (nErrorNo)
            {
                case 2:
                    strMessage = Resources.Balance_Error_Communication2;    //受信データなし
                    break;
                case 1:
                case 3:
                    strMessage = Resources.Balance_Error_Communication3;    //受信データエラー・異常
                    break;
                case 30:
                    strMessage = Resources.Balance_Error_Communication4;    //チェックサム異常
                    break;
                case 10:
                    strMessage = Resources.Balance_Warm_Login;              //管理者の権限なし
                    break;
                case 20:
                    strMessage = Resources.Balance_Warm_Firmware;           //Firmware Version
                    break;
                case 40:
                    strMessage = Resources.Balance_Verify_Mismatch;         //天秤とファイルの不一致
                    break;
                case 50:
                    strMessage = Resources.Balance_Failed_Write;            //ファイルが保存できず
                    break;
                case 60:
                    strMessage = Resources.Balance_Failed_Read;             //ファイルが読込めず
                    break;
                default:
                    strMessage = Resources.Balance_Error_Communication1;    //ポートが開けない
                    break;
            }
            MessageBox.Show(strMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// モードの文字列：0 説明、1-3 ステップ、4 中断、5 ボタン
        /// </summary>
        private string ModeText(int nIndex)
        {
            // Rows follow ModeKind and columns follow nIndex; for example Verify with index 5
            // returns BalanceVerifyButton.
            string[][] strModeTexts =
            {
                new[] { Resources.Balance_Backup_Information, Resources.Balance_Backup1, Resources.Balance_Backup2, Resources.Balance_Backup3, Resources.Balance_Backup_Stop, Resources.BalanceBackupButton },
                new[] { Resources.Balance_Restore_Information, Resources.Balance_Restore1, Resources.Balance_Restore2, Resources.Balance_Restore3, Resources.Balance_Restore_Stop, Resources.BalanceRestoreButton },
                new[] { Resources.Balance_Verify_Information, Resources.Balance_Verify1, Resources.Balance_Verify2, Resources.Balance_Verify3, Resources.Balance_Verify_Stop, Resources.BalanceVerifyButton },
            };
            return strModeTexts[(int)_mode][nIndex];
        }

        private void buttonMode_Click(object sender, EventArgs e)
        {
            // Any other sender, including buttonBackup, selects Backup.
            if (sender == buttonRestore)
            {
                SetMode(ModeKind.Restore);
            }
            else if (sender == buttonVerify)
            {
                SetMode(ModeKind.Verify);
            }
            else
            {
                SetMode(ModeKind.Backup);
            }
        }

        /// <summary>
        /// モードを選択し、保存したパスでステップ1を表示
        /// </summary>
        private void SetMode(ModeKind mode)
        {
            _mode = mode;
            labelInformation.Text = ModeText(0);
            if (_mode == ModeKind.Backup)
            {
                // BackupFolder holds the whole path of the backup file.
                string strPath = _settingFilePath.BackupFolder;
                textBoxPath.Text = strPath == "" ? "" : Path.GetDirectoryName(strPath);
                textBoxFileName.Text = Path.GetFileName(strPath);
            }
            else
            {
                // In these modes the setting holds the whole path of the file that CheckFile
                // accepted, not a folder.
                textBoxPath.Text = _mode == ModeKind.Restore ? _settingFilePath.RestoreFolder : _settingFilePath.VerifyFolder;
            }
            ShowStep(1);
        }

        private void ShowStep(int nStep)
        {
            _step = nStep;
            labelStep.Text = ModeText(nStep);
            // panelFile and panelProgress sit at the same place, so step 1 shows the file panel,
            // step 3 the progress panel, and step 2 neither.
            panelFile.Visible = nStep == 1;
            labelFolder.Visible = labelFileName.Visible = textBoxFileName.Visible = _mode == ModeKind.Backup;
            labelFile.Visible = _mode != ModeKind.Backup;
            panelProgress.Visible = nStep == 3;
            // While step 3 runs, the settings and mode buttons are disabled so they cannot change
            // under the running process.
            groupBoxCommunication.Enabled = buttonBackup.Enabled = buttonRestore.Enabled = buttonVerify.Enabled = nStep != 3;
            if (nStep == 1)
            {
                buttonAction.Text = Resources.BalanceNextButton;
            }
            else if (nStep == 2)
            {
                buttonAction.Text = ModeText(5);
            }
            else
            {
                buttonAction.Text = Resources.BalanceStopProcess;
                // The bar runs from 0 to the Maximum of 91 set in the designer.
                progressBarUser.Value = 0;
                labelTimeRemaining.Text = Resources.BalanceCalculating;
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (_mode == ModeKind.Backup)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    // The dialog opens at the folder typed in the box.
                    dialog.SelectedPath = textBoxPath.Text;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        textBoxPath.Text = dialog.SelectedPath;
                    }
                }
            }
            else
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Title = Resources.BalanceFileSelect;
                    dialog.Filter = Resources.BalanceIDInfBackupFile + "|*.*";
                    // The last chosen file is offered again.
                    dialog.FileName = textBoxPath.Text;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        textBoxPath.Text = dialog.FileName;
                    }
                }
            }
        }

        private void buttonAction_Click(object sender, EventArgs e)
        {
            if (_step == 1)
            {
                if (CheckFile() == true)
                {
                    ShowStep(2);
                }
            }
            else if (_step == 2)
            {
                StartProc();
            }
            else
            {
                // 中断、または完了後にステップ1へ戻る
                if (_running == true)
                {
                    // _running is cleared before StopProc so that any report already queued by
                    // BeginInvoke is dropped when it arrives.
                    _running = false;
                    _balanceCommunication.StopProc();
                    _balanceCommunication.Close();
                    MessageBox.Show(ModeText(4), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // After a completion or an error _running is already false, so this click only
                // returns to step 1.
                ShowStep(1);
            }
        }

        /// <summary>
        /// ステップ1：ファイルのチェックとパスの保存
        /// </summary>
        private bool CheckFile()
        {
            string strPath = textBoxPath.Text;
            string strMessage = null;

            if (_mode == ModeKind.Backup)
            {
                string strFileName = textBoxFileName.Text;
                // The checks run in order and the first failure sets the message: bad path
                // characters, missing folder, then an empty or invalid file name.
                if (strPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    strMessage = Resources.Balance_InvalidFolderNameChars;
                }
                else if (Directory.Exists(strPath) == false)
                {
                    strMessage = Resources.Balance_Not_Backup_Folder;
                }
                else if (strFileName == "" || strFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    strMessage = Resources.Balance_InvalidFileNameChars;
                }
                else
                {
                    strPath = Path.Combine(strPath, strFileName);
                    // A read-only existing file is refused with a message; if the user declines to
                    // overwrite, the method returns false with no message and saves nothing.
                    if (File.Exists(strPath) == true && _userInformationFile.IsReadOnly(strPath) == true)
                    {
                        strMessage = Resources.Balance_Write_Prohibited;
                    }
                    else if (File.Exists(strPath) == true && MessageBox.Show(Resources.Balance_File_Overwrite_Save, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return false;
                    }
                    // The whole file path is stored, which SetMode later splits back into folder
                    // and name.
                    _settingFilePath.BackupFolder = strPath;
                }
            }
            else if (File.Exists(strPath) == false)
            {
                // Restore and Verify need an existing file that IsFileCheck accepts before the
                // path is stored.
                strMessage = Resources.Balance_File_Not_Exist;
            }
            else if (_userInformationFile.IsFileCheck(strPath) == false)
            {
                strMessage = Resources.Balance_Not_Backup_File;
            }
            else if (_mode == ModeKind.Restore)
            {
                _settingFilePath.RestoreFolder = strPath;
            }
            else
            {
                _settingFilePath.VerifyFolder = strPath;
            }

            if (strMessage != null)
            {
                MessageBox.Show(strMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Paths are saved only after every check has passed.
            _settingFilePath.Save();
            return true;
        }

        /// <summary>
        /// ステップ2：実行可能チェックの後、処理スレッドを開始
        /// </summary>
        private void StartProc()
        {
            // The current settings are passed again before Open so the process runs with what the
            // controls show.
            _balanceCommunication.SetSetting(_settingCommunication);
            if (_balanceCommunication.Open() == false)
            {
                ShowError(PORT_NOT_OPENED);
                return;
            }

            Cursor = Cursors.WaitCursor;
            int nErrorNo = _balanceCommunication.ExecutionCheckProc();
            Cursor = Cursors.Default;
            // Any nonzero result closes the port and stays on step 2.
            if (nErrorNo != 0)
            {
                _balanceCommunication.Close();
                ShowError(nErrorNo);
                return;
            }

            // Step 3 is shown and _running set before the process starts, so its first callbacks
            // find the window ready and are not dropped.
            ShowStep(3);
            _running = true;
            _startTime = DateTime.Now;
            switch (_mode)
            {
                case ModeKind.Backup:
                    _balanceCommunication.BackupProc(Balance_Progress, Balance_Error, Balance_Complete);
                    break;
                case ModeKind.Restore:
                    _balanceCommunication.RestoreProc(Balance_Progress, Balance_Error, Balance_Complete);
                    break;
                case ModeKind.Verify:
                    // Only Verify gets the file path directly; Backup and Restore reach the paths
                    // through the objects given in Initalize.
                    _balanceCommunication.VerifyProc(Balance_Progress, Balance_Error, Balance_Complete, _settingFilePath.VerifyFolder);
                    break;
            }
        }

        // The three handlers run on the worker thread. BeginInvoke passes them to the window
        // without waiting, because StopProc joins the worker on the window's thread.
        private void Balance_Progress(int nUserID)
        {
            BeginInvoke(new BalanceCommunication.ProgressHandler(ShowProgress), nUserID);
        }

        private void Balance_Error(int nErrorNo)
        {
            BeginInvoke(new BalanceCommunication.ErrorHandler(ShowProcError), nErrorNo);
        }

        private void Balance_Complete()
        {
            BeginInvoke(new BalanceCommunication.CompleteHandler(ShowComplete));
        }

        // Reports that arrive after a stop are dropped.
        private void ShowProgress(int nUserID)
        {
            if (_running == false)
            {
                return;
            }
            progressBarUser.Value = nUserID;
            // Elapsed time per user times the users left: 30 seconds at nUserID 10 gives 3 seconds
            // each, times 81 remaining, so 00:04:03. nUserID must be between 1 and the Maximum for
            // the division and the bar value.
            TimeSpan timeRemaining = TimeSpan.FromTicks((DateTime.Now - _startTime).Ticks / nUserID * (progressBarUser.Maximum - nUserID));
            labelTimeRemaining.Text = string.Format(Resources.BalanceTimeRemaining, timeRemaining.ToString(@"hh\:mm\:ss"));
        }

        private void ShowProcError(int nErrorNo)
        {
            if (_running == false)
            {
                return;
            }
            // The port is closed and the wizard goes back to step 1 so the user can fix the cause
            // and try again.
            _running = false;
            _balanceCommunication.Close();
            ShowError(nErrorNo);
            ShowStep(1);
        }

        private void ShowComplete()
        {
            if (_running == false)
            {
                return;
            }
            _running = false;
            progressBarUser.Value = progressBarUser.Maximum;
            _balanceCommunication.Close();
            // _step stays 3, so the next click takes the finish branch and, with _running false,
            // just returns to step 1.
            buttonAction.Text = Resources.BalanceCompleteButton;
            if (_mode == ModeKind.Restore)
            {
                // After a restore the user is told to run a verify.
                MessageBox.Show(Resources.Balance_Restore_After_Verify, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void FormCalvaDor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With the worker still alive the user must confirm; answering No cancels the close.
            if (_balanceCommunication.IsThreadAlive() == true)
            {
                if (MessageBox.Show(Resources.Balance_Program_End, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                // Clearing _running first drops reports still queued for the closing window.
                _running = false;
                _balanceCommunication.StopProc();
                _balanceCommunication.ThreadClear();
            }
            // The port is closed and the communication object released on every close, whether or
            // not a process was running.
            _balanceCommunication.Close();
            _balanceCommunication.Uninitalize();
        }
    }
}
