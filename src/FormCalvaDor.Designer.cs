namespace CalvaDor
{
    partial class FormCalvaDor
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxCommunication = new System.Windows.Forms.GroupBox();
            this.labelPort = new System.Windows.Forms.Label();
            this.comboBoxPort = new System.Windows.Forms.ComboBox();
            this.labelBaudRate = new System.Windows.Forms.Label();
            this.comboBoxBaudRate = new System.Windows.Forms.ComboBox();
            this.labelParity = new System.Windows.Forms.Label();
            this.comboBoxParity = new System.Windows.Forms.ComboBox();
            this.labelStopBits = new System.Windows.Forms.Label();
            this.comboBoxStopBits = new System.Windows.Forms.ComboBox();
            this.labelHandsake = new System.Windows.Forms.Label();
            this.comboBoxHandsake = new System.Windows.Forms.ComboBox();
            this.labelDelimiter = new System.Windows.Forms.Label();
            this.comboBoxDelimiter = new System.Windows.Forms.ComboBox();
            this.checkBoxLog = new System.Windows.Forms.CheckBox();
            this.buttonComTest = new System.Windows.Forms.Button();
            this.buttonBackup = new System.Windows.Forms.Button();
            this.buttonRestore = new System.Windows.Forms.Button();
            this.buttonVerify = new System.Windows.Forms.Button();
            this.labelInformation = new System.Windows.Forms.Label();
            this.labelStep = new System.Windows.Forms.Label();
            this.panelFile = new System.Windows.Forms.Panel();
            this.labelFolder = new System.Windows.Forms.Label();
            this.labelFile = new System.Windows.Forms.Label();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.labelFileName = new System.Windows.Forms.Label();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.panelProgress = new System.Windows.Forms.Panel();
            this.progressBarUser = new System.Windows.Forms.ProgressBar();
            this.labelTimeRemaining = new System.Windows.Forms.Label();
            this.buttonAction = new System.Windows.Forms.Button();
            this.groupBoxCommunication.SuspendLayout();
            this.panelFile.SuspendLayout();
            this.panelProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxCommunication
            // 
            this.groupBoxCommunication.Controls.Add(this.labelPort);
            this.groupBoxCommunication.Controls.Add(this.comboBoxPort);
            this.groupBoxCommunication.Controls.Add(this.labelBaudRate);
            this.groupBoxCommunication.Controls.Add(this.comboBoxBaudRate);
            this.groupBoxCommunication.Controls.Add(this.labelParity);
            this.groupBoxCommunication.Controls.Add(this.comboBoxParity);
            this.groupBoxCommunication.Controls.Add(this.labelStopBits);
            this.groupBoxCommunication.Controls.Add(this.comboBoxStopBits);
            this.groupBoxCommunication.Controls.Add(this.labelHandsake);
            this.groupBoxCommunication.Controls.Add(this.comboBoxHandsake);
            this.groupBoxCommunication.Controls.Add(this.labelDelimiter);
            this.groupBoxCommunication.Controls.Add(this.comboBoxDelimiter);
            this.groupBoxCommunication.Controls.Add(this.checkBoxLog);
            this.groupBoxCommunication.Controls.Add(this.buttonComTest);
            this.groupBoxCommunication.Location = new System.Drawing.Point(12, 12);
            this.groupBoxCommunication.Name = "groupBoxCommunication";
            this.groupBoxCommunication.Size = new System.Drawing.Size(536, 118);
            this.groupBoxCommunication.TabStop = false;
            this.groupBoxCommunication.Text = "Communication";
            // 
            // labelPort
            // 
            this.labelPort.Location = new System.Drawing.Point(10, 25);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(70, 20);
            this.labelPort.Text = "Port";
            // 
            // comboBoxPort
            // 
            this.comboBoxPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPort.Location = new System.Drawing.Point(80, 22);
            this.comboBoxPort.Name = "comboBoxPort";
            this.comboBoxPort.Size = new System.Drawing.Size(85, 21);
            // 
            // labelBaudRate
            // 
            this.labelBaudRate.Location = new System.Drawing.Point(180, 25);
            this.labelBaudRate.Name = "labelBaudRate";
            this.labelBaudRate.Size = new System.Drawing.Size(75, 20);
            this.labelBaudRate.Text = "Baud rate";
            // 
            // comboBoxBaudRate
            // 
            this.comboBoxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBaudRate.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200"});
            this.comboBoxBaudRate.Location = new System.Drawing.Point(260, 22);
            this.comboBoxBaudRate.Name = "comboBoxBaudRate";
            this.comboBoxBaudRate.Size = new System.Drawing.Size(85, 21);
            // 
            // labelParity
            // 
            this.labelParity.Location = new System.Drawing.Point(360, 25);
            this.labelParity.Name = "labelParity";
            this.labelParity.Size = new System.Drawing.Size(70, 20);
            this.labelParity.Text = "Parity";
            // 
            // comboBoxParity
            // 
            this.comboBoxParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxParity.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even"});
            this.comboBoxParity.Location = new System.Drawing.Point(430, 22);
            this.comboBoxParity.Name = "comboBoxParity";
            this.comboBoxParity.Size = new System.Drawing.Size(95, 21);
            // 
            // labelStopBits
            // 
            this.labelStopBits.Location = new System.Drawing.Point(10, 55);
            this.labelStopBits.Name = "labelStopBits";
            this.labelStopBits.Size = new System.Drawing.Size(70, 20);
            this.labelStopBits.Text = "Stop bits";
            // 
            // comboBoxStopBits
            // 
            this.comboBoxStopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStopBits.Items.AddRange(new object[] {
            "One",
            "Two"});
            this.comboBoxStopBits.Location = new System.Drawing.Point(80, 52);
            this.comboBoxStopBits.Name = "comboBoxStopBits";
            this.comboBoxStopBits.Size = new System.Drawing.Size(85, 21);
            // 
            // labelHandsake
            // 
            this.labelHandsake.Location = new System.Drawing.Point(180, 55);
            this.labelHandsake.Name = "labelHandsake";
            this.labelHandsake.Size = new System.Drawing.Size(75, 20);
            this.labelHandsake.Text = "Handshake";
            // 
            // comboBoxHandsake
            // 
            this.comboBoxHandsake.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHandsake.Items.AddRange(new object[] {
            "OFF",
            "HAND",
            "SOFT"});
            this.comboBoxHandsake.Location = new System.Drawing.Point(260, 52);
            this.comboBoxHandsake.Name = "comboBoxHandsake";
            this.comboBoxHandsake.Size = new System.Drawing.Size(85, 21);
            // 
            // labelDelimiter
            // 
            this.labelDelimiter.Location = new System.Drawing.Point(360, 55);
            this.labelDelimiter.Name = "labelDelimiter";
            this.labelDelimiter.Size = new System.Drawing.Size(70, 20);
            this.labelDelimiter.Text = "Delimiter";
            // 
            // comboBoxDelimiter
            // 
            this.comboBoxDelimiter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDelimiter.Items.AddRange(new object[] {
            "CR",
            "LF",
            "CRLF"});
            this.comboBoxDelimiter.Location = new System.Drawing.Point(430, 52);
            this.comboBoxDelimiter.Name = "comboBoxDelimiter";
            this.comboBoxDelimiter.Size = new System.Drawing.Size(95, 21);
            // 
            // checkBoxLog
            // 
            this.checkBoxLog.Location = new System.Drawing.Point(10, 84);
            this.checkBoxLog.Name = "checkBoxLog";
            this.checkBoxLog.Size = new System.Drawing.Size(150, 24);
            this.checkBoxLog.Text = "Log";
            // 
            // buttonComTest
            // 
            this.buttonComTest.Location = new System.Drawing.Point(360, 82);
            this.buttonComTest.Name = "buttonComTest";
            this.buttonComTest.Size = new System.Drawing.Size(165, 28);
            this.buttonComTest.Text = "Communication test";
            this.buttonComTest.Click += new System.EventHandler(this.buttonComTest_Click);
            // 
            // buttonBackup
            // 
            this.buttonBackup.Location = new System.Drawing.Point(12, 140);
            this.buttonBackup.Name = "buttonBackup";
            this.buttonBackup.Size = new System.Drawing.Size(120, 30);
            this.buttonBackup.Click += new System.EventHandler(this.buttonMode_Click);
            // 
            // buttonRestore
            // 
            this.buttonRestore.Location = new System.Drawing.Point(140, 140);
            this.buttonRestore.Name = "buttonRestore";
            this.buttonRestore.Size = new System.Drawing.Size(120, 30);
            this.buttonRestore.Click += new System.EventHandler(this.buttonMode_Click);
            // 
            // buttonVerify
            // 
            this.buttonVerify.Location = new System.Drawing.Point(268, 140);
            this.buttonVerify.Name = "buttonVerify";
            this.buttonVerify.Size = new System.Drawing.Size(120, 30);
            this.buttonVerify.Click += new System.EventHandler(this.buttonMode_Click);
            // 
            // labelInformation
            // 
            this.labelInformation.Location = new System.Drawing.Point(12, 180);
            this.labelInformation.Name = "labelInformation";
            this.labelInformation.Size = new System.Drawing.Size(536, 40);
            // 
            // labelStep
            // 
            this.labelStep.Location = new System.Drawing.Point(12, 225);
            this.labelStep.Name = "labelStep";
            this.labelStep.Size = new System.Drawing.Size(536, 40);
            // 
            // panelFile
            // 
            this.panelFile.Controls.Add(this.labelFolder);
            this.panelFile.Controls.Add(this.labelFile);
            this.panelFile.Controls.Add(this.textBoxPath);
            this.panelFile.Controls.Add(this.buttonBrowse);
            this.panelFile.Controls.Add(this.labelFileName);
            this.panelFile.Controls.Add(this.textBoxFileName);
            this.panelFile.Location = new System.Drawing.Point(12, 270);
            this.panelFile.Name = "panelFile";
            this.panelFile.Size = new System.Drawing.Size(536, 60);
            // 
            // labelFolder
            // 
            this.labelFolder.Location = new System.Drawing.Point(0, 5);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.Size = new System.Drawing.Size(95, 20);
            this.labelFolder.Text = "Folder";
            // 
            // labelFile
            // 
            this.labelFile.Location = new System.Drawing.Point(0, 5);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(95, 20);
            this.labelFile.Text = "Backup file";
            // 
            // textBoxPath
            // 
            this.textBoxPath.Location = new System.Drawing.Point(100, 2);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.Size = new System.Drawing.Size(390, 20);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(496, 0);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(40, 24);
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // labelFileName
            // 
            this.labelFileName.Location = new System.Drawing.Point(0, 35);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(95, 20);
            this.labelFileName.Text = "File name";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Location = new System.Drawing.Point(100, 32);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new System.Drawing.Size(390, 20);
            // 
            // panelProgress
            // 
            this.panelProgress.Controls.Add(this.progressBarUser);
            this.panelProgress.Controls.Add(this.labelTimeRemaining);
            this.panelProgress.Location = new System.Drawing.Point(12, 270);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Size = new System.Drawing.Size(536, 60);
            // 
            // progressBarUser
            // 
            this.progressBarUser.Location = new System.Drawing.Point(0, 0);
            this.progressBarUser.Maximum = 91;
            this.progressBarUser.Name = "progressBarUser";
            this.progressBarUser.Size = new System.Drawing.Size(536, 24);
            // 
            // labelTimeRemaining
            // 
            this.labelTimeRemaining.Location = new System.Drawing.Point(0, 35);
            this.labelTimeRemaining.Name = "labelTimeRemaining";
            this.labelTimeRemaining.Size = new System.Drawing.Size(536, 20);
            // 
            // buttonAction
            // 
            this.buttonAction.Location = new System.Drawing.Point(428, 345);
            this.buttonAction.Name = "buttonAction";
            this.buttonAction.Size = new System.Drawing.Size(120, 30);
            this.buttonAction.Click += new System.EventHandler(this.buttonAction_Click);
            // 
            // FormCalvaDor
            // 
            this.ClientSize = new System.Drawing.Size(560, 387);
            this.Controls.Add(this.groupBoxCommunication);
            this.Controls.Add(this.buttonBackup);
            this.Controls.Add(this.buttonRestore);
            this.Controls.Add(this.buttonVerify);
            this.Controls.Add(this.labelInformation);
            this.Controls.Add(this.labelStep);
            this.Controls.Add(this.panelFile);
            this.Controls.Add(this.panelProgress);
            this.Controls.Add(this.buttonAction);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormCalvaDor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CalvaDor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCalvaDor_FormClosing);
            this.Load += new System.EventHandler(this.FormCalvaDor_Load);
            this.groupBoxCommunication.ResumeLayout(false);
            this.panelFile.ResumeLayout(false);
            this.panelFile.PerformLayout();
            this.panelProgress.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxCommunication;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.ComboBox comboBoxPort;
        private System.Windows.Forms.Label labelBaudRate;
        private System.Windows.Forms.ComboBox comboBoxBaudRate;
        private System.Windows.Forms.Label labelParity;
        private System.Windows.Forms.ComboBox comboBoxParity;
        private System.Windows.Forms.Label labelStopBits;
        private System.Windows.Forms.ComboBox comboBoxStopBits;
        private System.Windows.Forms.Label labelHandsake;
        private System.Windows.Forms.ComboBox comboBoxHandsake;
        private System.Windows.Forms.Label labelDelimiter;
        private System.Windows.Forms.ComboBox comboBoxDelimiter;
        private System.Windows.Forms.CheckBox checkBoxLog;
        private System.Windows.Forms.Button buttonComTest;
        private System.Windows.Forms.Button buttonBackup;
        private System.Windows.Forms.Button buttonRestore;
        private System.Windows.Forms.Button buttonVerify;
        private System.Windows.Forms.Label labelInformation;
        private System.Windows.Forms.Label labelStep;
        private System.Windows.Forms.Panel panelFile;
        private System.Windows.Forms.Label labelFolder;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.TextBox textBoxPath;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Panel panelProgress;
        private System.Windows.Forms.ProgressBar progressBarUser;
        private System.Windows.Forms.Label labelTimeRemaining;
        private System.Windows.Forms.Button buttonAction;
    }
}
