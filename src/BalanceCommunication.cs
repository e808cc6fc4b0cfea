/*
 * Talks to a balance over a serial port through a native RS232C library, sending short text
 * commands and parsing line replies to check the link, read user records and write them back.
 * Initalize creates the native handle, SetSetting pushes baud rate, framing, flow control,
 * delimiter and port number into it, and Open starts traffic; Close and Uninitalize undo these
 * steps. ComTestProc and ExecutionCheckProc run SN, VER, UID and RU exchanges on the caller's
 * thread. BackupProc, RestoreProc and VerifyProc each start a worker thread that loops over 91
 * user slots, reading with RU or writing with WU, and reports through progress, error and
 * completion events. The handle, the receive buffer, the delimiter and the stop flag bThreadEnd
 * are shared by all of these paths.
 */
namespace CalvaDor
{
    using System;
    using System.Collections.Specialized;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// Holds one native port handle, one 1024-byte receive buffer and one delimiter for all
    /// callers, so the foreground checks and the worker threads go through the same port and
    /// buffer. Error numbers returned or raised are 1 for an NG reply, 2 for no reply, 3 for an
    /// unexpected or overlong reply, 10 for missing administrator rights, 20 for unsupported or
    /// unreadable firmware, 30 for a bad checksum, 40 for a verify mismatch, 50 for a backup file
    /// that could not be saved and 60 for a file that could not be loaded.
    /// </summary>
    public sealed class BalanceCommunication
    {
        // @@ DCB structure
        internal struct DCB {
            /// <summary>
            /// Instance fields follow the Win32 DCB order and sizes, 28 bytes in all with the flag
            /// word counted as 4, so Marshal.PtrToStructure and StructureToPtr in SetSetting copy
            /// the native block field for field. The static mask fields below take no space in the
            /// layout; reordering or resizing any instance field shifts every later one.
            /// </summary>
            internal uint DCBLength;             /* sizeof(DCB)                     */
            internal uint BaudRate;              /* Baudrate at which running       */
            /// <summary>
            /// One 32-bit word holding the single-bit flags and the two 2-bit line-control fields;
            /// the properties below read and write it only through the masks and sections built in
            /// the static constructor.
            /// </summary>
            private BitVector32 Flags;
            private ushort wReserved;              /* not currently used              */
            internal ushort XonLim;              /* transmit XON threshold          */
            internal ushort XoffLim;             /* transmit XOFF threshold         */
            internal byte ByteSize;              /* number of bits/byte, 4-8        */
            internal byte Parity;                /* 0-4=no,odd,even,mark,space      */
            internal byte StopBits;              /* 0,1,2 = 1, 1.5, 2               */
            internal sbyte XonChar;              /* Tx and Rx XON character         */
            internal sbyte XoffChar;             /* Tx and Rx XOFF character        */
            internal sbyte ErrorChar;            /* error replacement character     */
            internal sbyte EofChar;              /* end of input character          */
            internal sbyte EvtChar;              /* received event character        */
            private ushort wReserved1;             /* reserved; do not use            */

            // SECTION MASKS
            // BitVector32 flags
            private static readonly int fBinary;
            /// <summary>
            /// Each int field is a single-bit mask and each Section a multi-bit slice of Flags;
            /// being static, they are computed once for the type and carry no per-instance data.
            /// </summary>
            private static readonly int fParity;
            private static readonly int fOutxCtsFlow;
            private static readonly int fOutxDsrFlow;
            private static readonly BitVector32.Section fDtrControl;
            private static readonly int fDsrSensitivity;
            private static readonly int fTXContinueOnXoff;
            private static readonly int fOutX;
            private static readonly int fInX;
            private static readonly int fErrorChar;
            private static readonly int fNull;
            private static readonly BitVector32.Section fRtsControl;
            private static readonly int fAbortOnError;

            /// <summary>
            ///    Static constructor -
            ///
            ///       Fill static Sections and Masks with appropriate bit values.
            /// </summary>
            /// <internalonly/>
            static DCB() {
                // CreateMask() with no argument yields bit 0 (value 1), and each
                // CreateMask(previous) yields the next higher bit, so fBinary through fOutxDsrFlow
                // are bits 0 to 3.
                fBinary = BitVector32.CreateMask();
                fParity = BitVector32.CreateMask(fBinary);
                fOutxCtsFlow = BitVector32.CreateMask(fParity);
                fOutxDsrFlow = BitVector32.CreateMask(fOutxCtsFlow);

                // The two inner calls skip bits 4 and 5, which fDtrControl occupies, so
                // fDsrSensitivity lands on bit 6 and fTXContinueOnXoff through fNull follow on
                // bits 7 to 11.
                fDsrSensitivity = BitVector32.CreateMask(BitVector32.CreateMask(BitVector32.CreateMask(fOutxDsrFlow)));
                fTXContinueOnXoff = BitVector32.CreateMask(fDsrSensitivity);
                fOutX = BitVector32.CreateMask(fTXContinueOnXoff);
                fInX = BitVector32.CreateMask(fOutX);
                fErrorChar = BitVector32.CreateMask(fInX);
                fNull = BitVector32.CreateMask(fErrorChar);

                // Three calls from bit 11 give bits 12, 13 and 14; bits 12 and 13 belong to
                // fRtsControl, so fAbortOnError is bit 14, the last flag in this bitfield order.
                fAbortOnError = BitVector32.CreateMask(BitVector32.CreateMask(BitVector32.CreateMask(fNull)));

                // fBinary..fOutxDsrFlow (1bit x 4) の後ろに fDtrControl (2bit)
                BitVector32.Section section = BitVector32.CreateSection(1);
                // Sections chain like masks, but CreateSection takes the largest value the slice
                // must hold, not a bit count: 1 gives a 1-bit slice, 2 or 3 a 2-bit slice. These
                // four 1-bit slices only reserve bits 0 to 3 so the next section starts at bit 4.
                section = BitVector32.CreateSection(1, section);
                section = BitVector32.CreateSection(1, section);
                section = BitVector32.CreateSection(1, section);
                // A maximum of 2 needs two bits, so fDtrControl covers bits 4 and 5, the gap the
                // mask chain skipped; Handshake (2) is the largest DtrControl value and fits.
                fDtrControl = BitVector32.CreateSection(2, section);

                // fDsrSensitivity..fNull (1bit x 6) の後ろに fRtsControl (2bit)
                section = BitVector32.CreateSection(1, fDtrControl);
                // Together with the call above, six 1-bit slices reserve bits 6 to 11, the bits of
                // fDsrSensitivity through fNull.
                section = BitVector32.CreateSection(1, section);
                section = BitVector32.CreateSection(1, section);
                section = BitVector32.CreateSection(1, section);
                section = BitVector32.CreateSection(1, section);
                section = BitVector32.CreateSection(1, section);
                // A maximum of 3 also needs two bits, so fRtsControl covers bits 12 and 13 and
                // leaves bit 14 to fAbortOnError; Toggle (3) is the largest RtsControl value. A
                // change to the mask chain must be mirrored in the section chain, or a mask and a
                // section will share bits.
                fRtsControl = BitVector32.CreateSection(3, section);
            }

            /// <summary>
            /// Each bool property tests or sets its mask in Flags. DCB is a struct, so a change
            /// only reaches the port after the edited copy is marshalled back, as SetSetting does.
            /// </summary>
            public bool Binary {
                get { return Flags[fBinary]; }
                set { Flags[fBinary] = value; }
            }

            public bool CheckParity {
                get { return Flags[fParity]; }
                set { Flags[fParity] = value; }
            }

            public bool OutxCtsFlow {
                get { return Flags[fOutxCtsFlow]; }
                set { Flags[fOutxCtsFlow] = value; }
            }

            public bool OutxDsrFlow {
                get { return Flags[fOutxDsrFlow]; }
                set { Flags[fOutxDsrFlow] = value; }
            }

            /// <summary>
            /// Reads the 2-bit slice at bits 4 and 5 as an int and casts it; Disable, Enable and
            /// Handshake are stored as 0, 1 and 2.
            /// </summary>
            public DtrControl DtrControl {
                get { return (DtrControl)Flags[fDtrControl]; }
                set { Flags[fDtrControl] = (int)value; }
            }

            public bool DsrSensitivity {
                get { return Flags[fDsrSensitivity]; }
                set { Flags[fDsrSensitivity] = value; }
            }

            public bool TxContinueOnXoff {
                get { return Flags[fTXContinueOnXoff]; }
                set { Flags[fTXContinueOnXoff] = value; }
            }

            public bool OutX {
                get { return Flags[fOutX]; }
                set { Flags[fOutX] = value; }
            }

            public bool InX {
                get { return Flags[fInX]; }
                set { Flags[fInX] = value; }
            }

            public bool ReplaceErrorChar {
                get { return Flags[fErrorChar]; }
                set { Flags[fErrorChar] = value; }
            }

            public bool Null {
                get { return Flags[fNull]; }
                set { Flags[fNull] = value; }
            }

            /// <summary>
            /// Same scheme on bits 12 and 13, which hold all four RtsControl values 0 to 3.
            /// </summary>
            public RtsControl RtsControl {
                get { return (RtsControl)Flags[fRtsControl]; }
                set { Flags[fRtsControl] = (int)value; }
            }

            public bool AbortOnError {
                get { return Flags[fAbortOnError]; }
                set { Flags[fAbortOnError] = value; }
            }
        }

        /// <devdoc>
        ///    Specifies the DtrControl setting of a comm configuration.
        /// </devdoc>
        public enum DtrControl
        {

            /// <devdoc>
            ///    Disables the line.
            /// </devdoc>
            Disable = 0x00,

            /// <devdoc>
            ///    Enables the line.
            /// </devdoc>
            Enable = 0x01,

            /// <devdoc>
            ///    Handshakes via the line.
            /// </devdoc>
            Handshake = 0x02,
        }

        /// <devdoc>
        ///    Specifies the RtsControl setting of a comm configuration.
        /// </devdoc>
        public enum RtsControl
        {
            /// <devdoc>
            ///    Disables the line.
            /// </devdoc>
            Disable = 0x00,
            /// <devdoc>
            ///    Enables the line.
            /// </devdoc>
            Enable = 0x01,
            /// <devdoc>
            ///    Handshakes via the line.
            /// </devdoc>
            Handshake = 0x02,
            /// <devdoc>
            ///    Toggles the control based on integral values.
            /// </devdoc>
            Toggle = 0x03,
        }

        /// <summary>
        /// delegate 宣言 ---------------------------------------------------------
        /// </summary>
        #region delegate
        public delegate void ProgressHandler(int nUserID);          //!< 進捗状況画面のdelegate
        public delegate void ErrorHandler(int nErrorNo);             //!< エラー処理用のdelegate
        public delegate void CompleteHandler( );                      //!< 成功処理用のdelegate
        #endregion

        /// <summary>
        /// Supplies BackupFolder, where a finished backup is saved, and RestoreFolder, from which a
        /// restore loads; set by Initalize.
        /// </summary>
        private SettingFilePath _balanceFilePathSetting;               //!< 日常点検システム設定ファイルへのアドレス
        /// <summary>
        /// Holds 11 lines of 11 bytes per user ID in memory: the backup fills it from the balance
        /// and saves it, while restore and verify load it and read the lines back, using line
        /// numbers 1 to 11.
        /// </summary>
        private UserInformationFile _userInformationFile;                       //!< バックアップファイルへのポインタ
        /// <summary>
        /// Set once by Initalize; its Log flag decides whether the logging calls reach the native
        /// log. SetSetting only reads the object it is given and does not replace this one.
        /// </summary>
        private SettingCommunication _settingCommunication;                     //!< 通信設定ファイルへのポインタ
        /// <summary>
        /// Native handle from RS232C_Create, passed as the first argument of every port call;
        /// Uninitalize sets it to 0, which the finalizer reads as already released.
        /// </summary>
        private int _handle;                                           //!< RS232C Sparrow Handle

        /// <summary>
        /// One thread reference per operation. Each *Proc method joins only the previous thread of
        /// its own kind before starting a new one; IsThreadAlive reports whether any of the three
        /// is running.
        /// </summary>
        private Thread workBackupThread;                                    //!< バックアップ処理のスレッド
        private Thread workRestoreThread;                                   //!< 復元処理のスレッド
        private Thread workVerifyThread;                                    //!< 検証処理のスレッド
        /// <summary>
        /// Set by VerifyProc and read once near the start of VerifyThread.
        /// </summary>
        private string strVerifyFileFolder;                                 //!< 検証するファイルのフォルダ
        /// <summary>
        /// Terminator appended to every sent command and counted in the expected reply lengths. It
        /// is chosen by SetSetting and is null until then, so sending and the reply-length checks
        /// depend on SetSetting having run.
        /// </summary>
        private string strDelmiter;                                         //!< デリミタ
        /// <summary>
        /// Copies of the handlers last passed to AddEventHandeler, kept so DeleteEventHandeler can
        /// remove exactly those delegates from the public events.
        /// </summary>
        private ProgressHandler Progress_Event;                             //!< 登録した進捗状況画面のイベント
        private ErrorHandler Error_Event;                                   //!< 登録したエラー画面のイベント
        private CompleteHandler Complete_Event;                             //!< 登録した成功画面のイベント

        //COM通信用開始
        public event ProgressHandler ProgressEvent;                         //!< 進捗状況画面のイベント
        /// <summary>
        /// Raised from the worker threads, so subscribers run on that thread and not on the one
        /// that called the *Proc method.
        /// </summary>
        public event ErrorHandler ErrorEvent;                               //!< エラー画面のイベント
        public event CompleteHandler CompleteEvent;                         //!< 成功画面のイベント 
        public  static Mutex _mutex = new Mutex();
        /// <summary>
        /// True while any of the three worker threads is still running; a null reference counts as
        /// not running.
        /// </summary>
        public bool IsThreadAlive( )
        {
            if (workBackupThread != null && workBackupThread.IsAlive == true)
            {
                return (true);
            }
            if (workRestoreThread != null && workRestoreThread.IsAlive == true)
            {
                return (true);
            }
            if (workVerifyThread != null && workVerifyThread.IsAlive == true)
            {
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Only drops the references; a thread that is still running keeps running, and
        /// IsThreadAlive then reports false for it.
        /// </summary>
        public void ThreadClear( )
        {
            if (workBackupThread != null)
            {
                workBackupThread = null;
            }
            if (workRestoreThread != null)
            {
                workRestoreThread = null;
            }
            if (workVerifyThread != null)
            {
                workVerifyThread = null;
            }
        }
        //COM通信用終了

        // 定数用開始
        private int MAX_RETRY = 3;      //通信のリトライ回数
        /// <summary>
        /// The worker loops run a slot number from 1 to MAX_ID; slots 1 to 90 use their own number
        /// as the ID, and slot 91 is sent as ID 99, the same value UserID requires as AdminUser.
        /// </summary>
        private int MAX_ID = 91;        //管理者+90人の作業者
        //送信用開始
        private string snCommand = "SN";                                //!< SerialNumberの送信コマンドを格納 (SN)
        private string uidCommand = "UID";                              //!< Administrator Modeの送信コマンドを格納 (UID)
        private string verCommand = "VER";                              //!< Firmware Versionの送信コマンドを格納 (VER)
        /// <summary>
        /// Followed by a two-digit ID, e.g. RU=07, asking the balance for that user's 11 record
        /// lines.
        /// </summary>
        private string ruCommand = "RU=";                               //!< Read User ID Informationの送信コマンドを格納 (RU=)
        /// <summary>
        /// Followed by a two-digit ID, a two-digit line number, 22 hex data characters and a
        /// two-character checksum.
        /// </summary>
        private string wuCommand = "WU=";                               //!< Write User ID Informationの送信コマンドを格納 (WU=)
        //送信用終了
        //受信用開始
        private string okResponse = "OK";                               //!< Okの返答を格納
        private string ngResponse = "NG";                               //!< Ngの返答を格納 
        /// <summary>
        /// Includes the trailing space; UserID matches it as a prefix and removes it before looking
        /// for AdminUser.
        /// </summary>
        private string idResponse = "ID ";                              //!< IDの返答を格納
        /// <summary>
        /// Also includes the trailing space, so a reply must read VER followed by a space before
        /// FirmwareVersion parses the model text.
        /// </summary>
        private string verResponse = "VER ";                            //!< Firmware Versionの送信コマンドを格納 (VER)
        //受信用終了
        //管理者/作業者ID用開始
        private string AdminUser = "99";                                //!< 管理者認証
        //管理者/作業者ID用終了
        //ファームウェア用開始
        private string FirmwareLS = "LS";                               //!< FirmwareがLSの場合
        /// <summary>
        /// FirmwareVersion accepts only these three model prefixes; any other model text gives
        /// error 20.
        /// </summary>
        private string FirmwareLD = "LD";                               //!< FirmwareがLDの場合
        private string FirmwareE = "E";                                 //!< FirmwareがEシリーズの場合
        //ファームウェア用終了
        // 定数用終了

        public BalanceCommunication()
        {
            // 配列初期化
            ptrRecv = Marshal.AllocHGlobal(1024);
            // The 1024-byte receive buffer and the count slot live as long as the object and are
            // freed only by the finalizer; ComRecv passes the same 1024 as the buffer size.
            ptrRecvLen = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));
        }

        /// <summary>
        /// Stops communication and releases the native handle and buffers when the object is
        /// collected. A handle that Uninitalize already deleted is 0 and is not deleted again.
        /// </summary>
        ~BalanceCommunication()
        {
            if (_handle != 0)
            {
                // COM通信終了
                RS232C_StopComm(_handle);

                // RS232CスパローのHandleを解除
                RS232C_Delete(_handle);
            }

            //Receive Buffer Free
            Marshal.FreeHGlobal(ptrRecv);
            ptrRecv = IntPtr.Zero;
            Marshal.FreeHGlobal(ptrRecvLen);
            ptrRecvLen = IntPtr.Zero;
        }

        /// <summary>
        /// Must run before SetSetting and before any logging call, since those read
        /// _settingCommunication. The native log is opened only when the Log flag is on, and
        /// Uninitalize closes it under the same test.
        /// </summary>
        public void Initalize(SettingFilePath balanceFilePathSetting, UserInformationFile userInformationFile, SettingCommunication settingCommunication)
        {
            // RS232Cスパローの作成
            _handle = RS232C_Create();
            _settingCommunication = settingCommunication;
            _balanceFilePathSetting = balanceFilePathSetting;
            _userInformationFile = userInformationFile;
            if (_settingCommunication.Log == true)
            {
                LOG_Initialize();//log
            }
        }

        public void Uninitalize()
        {
            RS232C_Delete(_handle);
            _handle = 0;
            if (_settingCommunication.Log == true)
            {
                LOG_Uninitialize();//log
            }
        }

        /// <summary>
        /// 通信設定の値の変更を反映
        /// </summary> 
        public void SetSetting(SettingCommunication settingCommunication)
        {
            // COM通信終了
            RS232C_StopComm(_handle);

            // RS232C設定取得
            IntPtr ptrDCB = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DCB)));
            // The current native settings are read first so that fields this method does not set,
            // such as DCBLength, EofChar and EvtChar, keep their values; the temporary block is
            // freed right after the copy.
            RS232C_GetDCB(_handle, ptrDCB);
            DCB dcb = (DCB)Marshal.PtrToStructure(ptrDCB, typeof(DCB));
            Marshal.FreeHGlobal(ptrDCB);
            ptrDCB = IntPtr.Zero;

            // Settings are cast straight into the DCB fields, so the Parity and StopBits values
            // must already use the encodings noted on those fields, e.g. 0 for one stop bit.
            dcb.BaudRate = (uint)settingCommunication.BaudRate;
            dcb.ByteSize = (byte)settingCommunication.DataBits;
            dcb.Parity = (byte)settingCommunication.Parity;
            dcb.StopBits = (byte)settingCommunication.StopBits;
            // OFF keeps DTR and RTS raised with no flow control; HAND also waits on CTS and DSR
            // before sending; SOFT drops DTR and RTS and uses XON/XOFF in both directions. A
            // Handsake value outside these three leaves the flow-control fields as read from the
            // port.
            switch (settingCommunication.Handsake)
            {
                case HandsakeKind.OFF:
                    dcb.OutxCtsFlow = false;
                    dcb.OutxDsrFlow = false;
                    dcb.DtrControl = DtrControl.Enable;
                    dcb.RtsControl = RtsControl.Enable;
                    dcb.OutX = false;
                    dcb.InX = false;
                    dcb.TxContinueOnXoff = false;
                    break;
                case HandsakeKind.HAND:
                    dcb.OutxCtsFlow = true;
                    dcb.OutxDsrFlow = true;
                    dcb.DtrControl = DtrControl.Enable;
                    dcb.RtsControl = RtsControl.Enable;
                    dcb.OutX = false;
                    dcb.InX = false;
                    dcb.TxContinueOnXoff = false;
                    break;
                case HandsakeKind.SOFT:
                    dcb.OutxCtsFlow = false;
                    dcb.OutxDsrFlow = false;
                    dcb.DtrControl = DtrControl.Disable;
                    dcb.RtsControl = RtsControl.Disable;
                    dcb.OutX = true;
                    dcb.InX = true;
                    dcb.TxContinueOnXoff = true;
                    dcb.XonLim = 512;
                    dcb.XoffLim = 512;
                    // 0x11 and 0x13 are the standard DC1 and DC3 codes used as XON and XOFF.
                    dcb.XonChar = 0x11;
                    dcb.XoffChar = 0x13;
                    break;
            }
            switch (settingCommunication.Delimiter)
            {
                case DelimiterKind.CR:
                    strDelmiter = "\r";
                    break;
                case DelimiterKind.LF:
                    strDelmiter = "\n";
                    break;
                case DelimiterKind.CRLF:
                    strDelmiter = "\r\n";
                    break;
                // An unrecognised delimiter kind falls back to CR, the same as DelimiterKind.CR.
                default:
                    strDelmiter = "\r";
                    break;
            }

            // RS232C設定変更
            ptrDCB = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DCB)));
            Marshal.StructureToPtr(dcb, ptrDCB, false);
            RS232C_SetDCB(_handle, ptrDCB);
            Marshal.FreeHGlobal(ptrDCB);
            ptrDCB = IntPtr.Zero;

            // ターミネータを設定
            IntPtr ptrbuf = Marshal.StringToHGlobalAnsi(strDelmiter);
            // Tells the native side which bytes end a reply, using the same delimiter appended to
            // sent commands; the length is the delimiter's character count, 1 or 2, which equals
            // its ANSI byte count.
            RS232C_SetTerminate(_handle, ptrbuf, (uint)strDelmiter.Length);
            Marshal.FreeHGlobal(ptrbuf);
            ptrbuf = IntPtr.Zero;

            // ポート番号の設定
            int nPort = int.Parse(settingCommunication.PortName.Substring(3));     //先頭の"COM"を取り、数値化する	
            // PortName must be COM followed by digits, e.g. COM12 gives 12; a shorter name or a
            // non-digit suffix makes Substring or int.Parse throw before the port is set.
            RS232C_SetCommPort(_handle, nPort);       // COM設定

            // COM通信開始
            RS232C_PurgeSend(_handle);
            // Clears pending bytes in both directions. Communication stays stopped after this
            // method, so Open has to be called to start it again.
            RS232C_PurgeRecv(_handle);
        }

        /// <summary>
        /// 通信開始
        /// </summary> 
        public bool Open()
        {
            // Stopping first lets Open be called whether or not the port is already running.
            RS232C_StopComm(_handle);

            //通信開始
            int value = RS232C_StartComm(_handle);

            // COM通信開始
            RS232C_PurgeSend(_handle);
            RS232C_PurgeRecv(_handle);

            // Any nonzero result from RS232C_StartComm counts as success; the purges above run
            // even when it failed.
            return value != 0;
        }

        /// <summary>
        /// 通信終了
        /// </summary> 
        public void Close()
        {
            RS232C_StopComm(_handle);
        }

        /// <summary>
        /// 通信テスト
        /// </summary> 
        public int ComTestProc(out string strSerialNumber)
        {
            // Runs SN, VER, UID and RU=01 in that order and returns at the first failure with that
            // step's error number, or 0 when all pass; the serial number is filled only when the
            // SN step succeeded.
            int nErrorNo = 0;

            //シリアル番号
            if (SerialNumber(out strSerialNumber, out nErrorNo) == false) { return (nErrorNo); }

            //ファームウェアのバージョン < LDのバージョン1.42以下がどうかをチェック
            if (FirmwareVersion(out nErrorNo) == false) { return (nErrorNo); }

            //アドミモードに切替
            if (UserID(out nErrorNo) == false) { return (nErrorNo); }

            //アドミモードの値を取得
            if (ReadUserIDInformation(1, out string[] userIDInformation, out nErrorNo) == false)
            {
                // An NG reply to RU is reported as 10, the same number as a UID reply without
                // administrator rights; other RU errors such as 2, 3 or 30 pass through unchanged.
                if (nErrorNo == 1)
                {
                    nErrorNo = 10;
                }
                return (nErrorNo);
            }

            return (0);
        }

        /// <summary>
        /// 実行可能チェック
        /// </summary> 
        public int ExecutionCheckProc()
        {
            // Same sequence as ComTestProc without the SN step, so no serial number is read.
            int nErrorNo = 0;

            //ファームウェアのバージョン >= LDのバージョン1.42以下がどうかをチェック
            if (FirmwareVersion(out nErrorNo) == false) { return (nErrorNo); }

            //アドミモードに切替
            if (UserID(out nErrorNo) == false) { return (nErrorNo); }

            //アドミモードの値を取得
            if (ReadUserIDInformation(1, out string[] userIDInformation, out nErrorNo) == false)
            {
                if (nErrorNo == 1)
                {
                    nErrorNo = 10;
                }
                return (nErrorNo);
            }

            return (0);
        }

        /// <summary>
        /// バックアップ処理開始 
        /// </summary> 
        public void BackupProc(ProgressHandler progress_event, ErrorHandler error_event, CompleteHandler complete_event)
        {
            // 独自のスレッドを開始する
            try
            {
                // 実行中のスレッドを停止する
                if (workBackupThread != null && workBackupThread.IsAlive == true)
                {
                    // Blocks the caller until a backup already running finishes; bThreadEnd is not
                    // set, so that run is not cut short.
                    workBackupThread.Join();
                }

                // UIイベントを追加する
                // Only after the previous run has ended, because its DeleteEventHandeler removes
                // the stored handlers.
                AddEventHandeler(progress_event, error_event, complete_event);

                // The old thread has ended by this point, so dropping it only releases the
                // reference.
                if (workBackupThread != null)
                {
                    workBackupThread = null;
                }

                // BackupThread unsubscribes the handlers itself on every exit path.
                workBackupThread = new Thread(BackupThread);
                workBackupThread.Start();
            }
            catch (Exception ex)
            {
                // Failures while joining or starting are only written to the console; no error
                // event is raised.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// バックアップ処理 （別スレッド用）
        /// </summary> 
        public void BackupThread()
        {
            int nUserID;
            int nLineCount;
            int nColCount;
            int nErrorNo = 0;
            int nID = 0;
            string[] userIDInformation;
            // One 11-byte buffer is refilled for every line and handed to SetUserInformation each
            // time.
            byte[] bUserInformation = new byte[11];

            //通信実施
            bThreadEnd = false;

            // bThreadEnd was cleared just before, so a StopProc issued before this point no longer
            // counts; stale bytes are purged so the first RU reply is not mixed with earlier
            // traffic.
            RS232C_PurgeSend(_handle);
            RS232C_PurgeRecv(_handle);

            // Slot 91 is read as ID 99: nUserID 91 sends RU=99, its bytes land in bValue at index
            // 90 and in the file under ID 99.
            for (nUserID = 1; nUserID <= MAX_ID; nUserID++)
            {
                if (bThreadEnd == true) { break; }

                if (nUserID == MAX_ID) 
                { 
                    nID = 99; 
                }
                else 
                { 
                    nID = nUserID; 
                }

                // A failed read ends the whole backup with that read's error and nothing is saved;
                // a single slot is never skipped.
                if (ReadUserIDInformation(nID, out userIDInformation, out nErrorNo) == true)
                {
                    // Checked again because StopProc may have set the flag while the reply was
                    // being read.
                    if (bThreadEnd == true) { break; }

                    // Each of the 11 reply lines carries 22 hex characters, parsed in pairs as
                    // bytes, e.g. a line starting 0A1F gives 0x0A and 0x1F; the delimiter after
                    // the 22nd character is never read.
                    for (nLineCount = 0; nLineCount < 11; nLineCount++)
                    {
                        for (nColCount = 0; nColCount < 11; nColCount++)
                        {
                            //hexString→byte[11]に変換
                            bValue[nUserID - 1, nLineCount, nColCount] = (byte)Convert.ToInt32(userIDInformation[nLineCount].Substring(nColCount * 2, 2), 16);
                            bUserInformation[nColCount] = (byte)Convert.ToInt32(userIDInformation[nLineCount].Substring(nColCount * 2, 2), 16);

                        }
                        _userInformationFile.SetUserInformation(nID, nLineCount + 1, bUserInformation);
                    }
                }
                else
                {
                    // A read that failed because of a stop ends the run silently.
                    if (bThreadEnd == true) { break; }

                    // Calls the event directly, so a handler must be subscribed; BackupProc adds
                    // one before starting the thread.
                    ErrorEvent(nErrorNo);

                    // イベントを終了
                    DeleteEventHandeler();

                    return;
                }

                // 進捗状況
                if (bThreadEnd == false)
                {
                    // Reports the slot number 1 to 91, so a progress display reaches MAX_ID on the
                    // last slot.
                    ProgressEvent(nUserID);
                }
            }

            //通信終了
            if (bThreadEnd == false)
            {
                //ファイル格納
                string strPath = _balanceFilePathSetting.BackupFolder;
                // Reached only when all 91 slots were read with no stop; a failed save is reported
                // as 50 instead of completion.
                bool bResult = _userInformationFile.Save(strPath);
                if (bResult == true)
                {
                    // 正常終了
                    CompleteEvent();
                }
                else
                {
                    // エラー報告
                    ErrorEvent(50);//ファイルが保存できず
                }
            }
            
            // イベントを終了
            DeleteEventHandeler();
        }

        /// <summary>
        /// 復元処理開始
        /// </summary> 
        public void RestoreProc(ProgressHandler progress_event, ErrorHandler error_event, CompleteHandler complete_event)
        {
            // 独自のスレッドを開始する
            try
            {
                // 実行中のスレッドを停止する
                if (workRestoreThread != null && workRestoreThread.IsAlive == true)
                {
                    // As in BackupProc, the caller waits for a running restore to finish instead
                    // of stopping it.
                    workRestoreThread.Join();
                }

                // UIイベントを追加する
                // Only after the previous run has ended, because its DeleteEventHandeler removes
                // the stored handlers.
                AddEventHandeler(progress_event, error_event, complete_event);

                if (workRestoreThread != null)
                {
                    workRestoreThread = null;
                }

                // RestoreThread loads the file itself, so a missing or unreadable file shows up as
                // error 60 from the worker and not here.
                workRestoreThread = new Thread(RestoreThread);
                workRestoreThread.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 復元処理（別スレッド用）
        /// </summary> 
        public void RestoreThread()
        {
            int nUserID;
            int nLineCount;
            int nErrorNo = 0;
            int nID = 0;

            //通信実施
            RS232C_PurgeSend(_handle);
            // Purging comes before the file load, so the port is cleared even when the load fails.
            RS232C_PurgeRecv(_handle);

            byte[] bUserInformation = new byte[11];

            //ファイル読込
            string strPath = _balanceFilePathSetting.RestoreFolder;
            // Loads the whole backup into _userInformationFile from RestoreFolder before anything
            // is written to the balance.
            bool bResult = _userInformationFile.Load(strPath);

            if (bResult == false)
            {
                //エラー報告
                ErrorEvent(60);     //ファイルが読込めず

                // イベントを終了
                DeleteEventHandeler();

                return;
            }

            // The stop flag is cleared here, after the load and before the first write.
            bThreadEnd = false;
            for (nUserID = 1; nUserID <= MAX_ID; nUserID++)
            {
                if (bThreadEnd == true) { break; }

                // As in the backup, slot 91 is written under ID 99.
                if (nUserID == MAX_ID) 
                { 
                    nID = 99; 
                }
                else 
                { 
                    nID = nUserID; 
                }

                // Sends one WU command per line, 11 per user, each waiting for an OK before the
                // next line.
                for (nLineCount = 0; nLineCount < 11; nLineCount++)
                {
                    if (bThreadEnd == true) { break; }

                    _userInformationFile.GetUserInformation(nID, nLineCount + 1, out bUserInformation);

                    //Writeデータの作成
                    string WriteData = "";
                    if (nLineCount == 10)
                    {
                        WriteData = "0000000000000000000000";
                    }
                    else
                    {
                        WriteData = BitConverter.ToString(bUserInformation).Replace("-", string.Empty);
                    }

                    //Writeの実施 
                    if (WriteUserIDInformation(nID, nLineCount + 1, WriteData, out nErrorNo) == false)
                    {
                        // A write that failed because of a stop leaves the line loop without an
                        // error report; the outer loop then sees the flag and ends without
                        // CompleteEvent.
                        if (bThreadEnd == true) { break; }

                        ErrorEvent(nErrorNo);       // ErrorNoの通信エラーを表示
                        // イベントを終了
                        DeleteEventHandeler();

                        return;
                    }
                }

                // 進捗状況
                if (bThreadEnd == false)
                {
                    // Reports slot numbers 1 to 91, as the backup does.
                    ProgressEvent(nUserID);
                }
            }

            //通信終了

            if (bThreadEnd == false)
            {
                // 正常終了
                CompleteEvent();

            }

            // イベントを終了
            DeleteEventHandeler();
        }

        /// <summary>
        /// 検証モードの処理開始
        /// </summary> 
        public void VerifyProc(ProgressHandler progress_event, ErrorHandler error_event, CompleteHandler complete_event, string strFileFolder)
        {
            // Handed to VerifyThread through this field, which the thread reads once near its
            // start.
            strVerifyFileFolder = strFileFolder;

            // 独自のスレッドを開始する
            try
            {
                // 実行中のスレッドを停止する
                if (workVerifyThread != null && workVerifyThread.IsAlive == true)
                {
                    workVerifyThread.Join();
                }

                // UIイベントを追加する
                // Only after the previous run has ended, because its DeleteEventHandeler removes
                // the stored handlers.
                AddEventHandeler(progress_event, error_event, complete_event);

                if (workVerifyThread != null)
                {
                    workVerifyThread = null;
                }

                workVerifyThread = new Thread(VerifyThread);
                workVerifyThread.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 検証モードの処理（別スレッド用）
        /// </summary> 
        public void VerifyThread()
        {
            int nUserID;
            int nLineCount;
            int nErrorNo = 0;
            int nID = 0;
            string[] userIDInformation;
            string[] fileIDInformation;
            byte[] bUserInformation = null;

            //通信実施
            RS232C_PurgeSend(_handle);
            RS232C_PurgeRecv(_handle);

            // Reused for every user; each slot overwrites all 11 entries before they are compared.
            fileIDInformation = new string[11];
            string strPath = strVerifyFileFolder;

            //ファイル読込
            bool bResult = _userInformationFile.Load(strPath);
   
            // Load failure gives 60, as in restore; here the file comes from the folder passed to
            // VerifyProc, not from RestoreFolder.
            if (bResult == false)
            {
                //エラー報告
                ErrorEvent(60);     //ファイルが読込めず

                // イベントを終了
                DeleteEventHandeler();

                return;
            }

            //通信実施
            bThreadEnd = false;
            for (nUserID = 1; nUserID <= MAX_ID; nUserID++)
            {
                if (bThreadEnd == true) { break; }

                if (nUserID == MAX_ID) 
                { 
                    nID = 99; 
                }
                else 
                { 
                    nID = nUserID; 
                }

                // The balance's lines are read first and the file's lines fetched only after a
                // good read; a read failure ends the run with that read's error.
                if (ReadUserIDInformation(nID, out userIDInformation, out nErrorNo) == true)
                {
                    if (bThreadEnd == true) { break; }

                    for (nLineCount = 0; nLineCount < 11; nLineCount++)
                    {
                        _userInformationFile.GetUserInformation(nID, nLineCount + 1, out bUserInformation);
                        // File bytes become 22 upper-case hex characters, the same form the
                        // balance sends, so the two lines can be compared as strings.
                        fileIDInformation[nLineCount] = BitConverter.ToString(bUserInformation).Replace("-", string.Empty);
                    }
                }
                else
                {
                    if (bThreadEnd == true) { break; }

                    ErrorEvent(nErrorNo);
                    // イベントを終了
                    DeleteEventHandeler();

                    return;
                }

                // Each balance line is cut to its first 22 characters to drop the delimiter. The
                // 11th line is compared as well, checksum characters included, and the first
                // differing line ends the run with 40.
                for (nLineCount = 0; nLineCount < 11; nLineCount++)
                {
                    if (bThreadEnd == true) { break; }

                    //String型で比較
                    if (userIDInformation[nLineCount].Substring(0, 22) != fileIDInformation[nLineCount])
                    {
                        //エラー報告
                        ErrorEvent(40);             // 天秤の内容がバックアップファイルの内容と不一致
                        // イベントを終了
                        DeleteEventHandeler();

                        return;
                    }
                }

                // 進捗状況
                if (bThreadEnd == false)
                {
                    // Reported only after all 11 lines of this slot matched.
                    ProgressEvent(nUserID);
                }
            }

            // 通信終了

            if (bThreadEnd == false)
            {
                // 正常終了
                CompleteEvent();
            }

            // イベントを終了
            DeleteEventHandeler();
        }

        //!<略要 : 登録されたイベントをクリアして、新しいイベントを登録する
        //!<引数 : progress_event  進捗画面のイベントを登録する
        //!< 　  : error_event     エラー画面のイベントを登録する
        //!< 　  : complete_event  成功画面のイベントを登録する
        //!<戻値 : なし
        //!<備考 : なし
        public void AddEventHandeler(ProgressHandler progress_event, ErrorHandler error_event, CompleteHandler complete_event)
        {
            // Each delegate is stored before being added so DeleteEventHandeler can remove the
            // same instance. += appends to whatever is already subscribed, so two calls with no
            // DeleteEventHandeler between leave both sets subscribed while only the second set is
            // remembered for removal.
            this.Progress_Event = progress_event;
            this.ProgressEvent += progress_event;    //$ 他の画面で登録されている場合があるので、上書きする。

            this.Error_Event = error_event;
            this.ErrorEvent += error_event;           //$ 他の画面で登録されている場合があるので、上書きする。

            this.Complete_Event = complete_event;
            this.CompleteEvent += complete_event;     //$ 他の画面で登録されている場合があるので、上書きする。
        }

        //!<略要 ：登録したイベントをクリアする
        //!<引数 ：なし
        //!<戻値 ：なし
        //!<備考 ：なし

        public void DeleteEventHandeler()
        {
            // Removes only the handlers from the last AddEventHandeler; each worker calls this on
            // every exit path, so subscriptions last for one run. Removing a delegate that is not
            // subscribed leaves an event unchanged.
            if (ProgressEvent != null)
            {
                this.ProgressEvent -= Progress_Event;
            }

            if (ErrorEvent != null)
            {
                this.ErrorEvent -= Error_Event;
            }

            if (Complete_Event != null)
            {
                this.CompleteEvent -= Complete_Event;
            }
        }

        /// <summary>
        /// 停止処理開始
        /// </summary> 
        public bool StopProc()
        {
            // Sets the shared stop flag and waits for each running worker in turn. Workers test
            // the flag only between exchanges, so the wait lasts as long as the exchange in
            // progress, where each receive can wait up to 9 seconds.
            try
            {

                // 実行中のスレッドを停止する
                if (workBackupThread != null && workBackupThread.IsAlive == true)
                {
                    // The flag stays set after the join; each worker clears it again when it next
                    // starts its loop.
                    bThreadEnd = true;
                    workBackupThread.Join();
                }

                if (workRestoreThread != null && workRestoreThread.IsAlive == true)
                {
                    bThreadEnd = true;
                    workRestoreThread.Join();
                }

                if (workVerifyThread != null && workVerifyThread.IsAlive == true)
                {
                    bThreadEnd = true;
                    workVerifyThread.Join();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Always true; exceptions while joining are only written to the console.
            return (true);
        }

        /// <summary>
        /// 受信
        /// </summary>
        public string ComRecv()
        {
            string strRecvMessage = string.Empty;
            // Waits up to 9000 ms for one reply; any result other than 1 returns an empty string,
            // which every caller counts as no reply (error 2). The reply-length checks add the
            // delimiter length, so the returned text is expected to keep its terminator.
            if (RS232C_RecvMess(_handle, ptrRecv, 1024, ptrRecvLen, 9000) == 1)
            {
                // Reads up to the first NUL. The byte count in ptrRecvLen is not used, so the
                // string length is what the callers check.
                strRecvMessage = Marshal.PtrToStringAnsi(ptrRecv);       
                RecvMessageLog(strRecvMessage);
            }
            Console.WriteLine( ptrRecv);
            return (strRecvMessage);
        }
        #region COM通信用
        /// <summary>
        ///  シリアル番号の取得と通信状態の確認(SN)
        /// </summary>
        private bool SerialNumber(out string strSerialNumber, out int nErrorNo)
        {
            // Up to MAX_RETRY tries. An NG reply stops at once with 1; an empty reply retries at
            // once with 2, since the receive already waited; any other reply, an overlong SN one
            // included, waits 2 seconds and retries with 3. The caller sees the error of the last
            // try.
            int nRetry;
            bool bResult = false;

            strSerialNumber = string.Empty;
            nErrorNo = 0;

            //通信
            for (nRetry = 0; nRetry < MAX_RETRY; nRetry++)
            {
                //通信実施
                SendSerialNumber();

                //通信応答受信
                string strResponse = ComRecv();

                // 「SN」の返答かどうかのチェック
                if (strResponse.StartsWith(snCommand) == true)
                {
                    // オーバーフローチェック
                    if (strResponse.Length <= 13 + strDelmiter.Length)
                    {
                        // 「SN」つまり最初の2文字を削除する
                        strSerialNumber = strResponse.Replace(snCommand, "");
                        // Replace removes every SN in the text, not only the prefix, and Trim
                        // drops the delimiter and spaces; with CR, 'SN 1234567890\r' is 14
                        // characters, within the 13 + 1 limit, and yields 1234567890.
                        strSerialNumber = strSerialNumber.Trim();
                        bResult = true;
                        break;
                    }
                    else
                    {
                        nErrorNo = 3; // オーバーフロー
                        bResult = false;
                    }
                }

                if (strResponse.StartsWith(ngResponse) == true)
                {
                    nErrorNo = 1;   //受信データエラー
                    bResult = false;
                    break;
                }

                if (strResponse.Length == 0)
                {
                    nErrorNo = 2;   //受信データなし
                    bResult = false;
                }
                else
                {
                    nErrorNo = 3;   //受信データ異常
                    bResult = false;
                    Thread.Sleep(2000);
                }
            }
            return (bResult);
        }

        /// <summary>
        /// SNコマンド送信処理(SN)
        /// </summary>
        private int SendSerialNumber()
        {
            // Sent as ANSI bytes; the length passed is the character count, which equals the byte
            // count for these ASCII commands. Callers ignore the send result and judge only by the
            // reply.
            string sendData = snCommand + strDelmiter;
            IntPtr buf = Marshal.StringToCoTaskMemAnsi(sendData);
            int result = RS232C_SendMess(_handle, buf, (uint)(sendData.Length));
            Marshal.FreeCoTaskMem(buf);
            buf = IntPtr.Zero;

            // Logged after sending, with the delimiter stripped by SendMessageLog.
            SendMessageLog(sendData);

            return result;
        }

        /// <summary>
        ///  Administrator Modeの取得と権限確認（UID）
        /// </summary>
        private bool UserID(out int nErrorNo)
        {
            // Same retry rules as SerialNumber. A reply starting with 'ID ' ends the tries either
            // way: success when the rest starts with 99, otherwise error 10.
            int nRetry;
            bool bResult = false;

            nErrorNo = 0;

            //通信
            for (nRetry = 0; nRetry < MAX_RETRY; nRetry++)
            {
                //通信実施
                SendUserID();

                //通信応答受信
                string strResponse = ComRecv();

                // 「ID」の返答かどうかのチェック
                if (strResponse.StartsWith(idResponse) == true)
                {
                    // 「ID 」つまり最初の3文字を削除する
                    string strAdmin = strResponse.Replace(idResponse, "");
                    strAdmin.Trim();

                    // E.g. 'ID 99\r' passes, while 'ID 01\r' gives 10.
                    if (strAdmin.StartsWith(AdminUser) == true)
                    {
                        bResult = true;
                    }
                    else
                    {
                        nErrorNo = 10;   //管理者の権限なし
                        bResult = false;
                    }
                    break;
                }

                if (strResponse.StartsWith(ngResponse) == true)
                {
                    nErrorNo = 1;   //受信データエラー
                    bResult = false;
                    break;
                }

                if (strResponse.Length == 0)
                {
                    nErrorNo = 2;   //受信データなし
                    bResult = false;
                }
                else
                {
                    nErrorNo = 3;   //受信データ異常
                    bResult = false;
                    Thread.Sleep(2000);
                }
            }
            return (bResult);
        }

        /// <summary>
        /// UIDコマンド送信処理(UID)
        /// </summary>
        private int SendUserID()
        {
            string sendData = uidCommand + strDelmiter;
            IntPtr buf = Marshal.StringToCoTaskMemAnsi(sendData);
            int result = RS232C_SendMess(_handle, buf, (uint)(sendData.Length));
            Marshal.FreeCoTaskMem(buf);
            buf = IntPtr.Zero;

            SendMessageLog(sendData);

            return result;
        }

        /// <summary>
        ///  ファームウェアのバージョン確認（VER）
        /// </summary>
        private bool FirmwareVersion(out int nErrorNo)
        {
            // Same retry rules as SerialNumber for NG, empty and other replies. A reply starting
            // with 'VER ' ends the tries: the model prefix after it must be LD, LS or E, and the
            // version after the prefix must not be 1.x with x below 42.
            int nRetry;
            bool bResult = false;

            nErrorNo = 0;

            //通信
            for (nRetry = 0; nRetry < MAX_RETRY; nRetry++)
            {
                //通信実施
                SendFirmwareVersion();

                //通信応答受信
                string strResponse = ComRecv();

                // 「VER」の返答かどうかのチェック
                if (strResponse.StartsWith(verResponse) == true)
                {
                    // 「VER」つまり最初の4文字を削除する
                    string strFirmware = strResponse.Replace(verResponse, "");
                    strFirmware.Trim();

                    // E.g. 'VER LD1.42CG\r' leaves 'LD1.42CG\r' here, and its prefix selects this
                    // branch.
                    if (strFirmware.StartsWith(FirmwareLD) == true)
                    {
                        try
                        {
                            // 「LD」の位置(最初の0始まり)
                            int nPos = strFirmware.IndexOf(FirmwareLD);
                            //「LD」の後の部分を切り出し -> 例：1.42CG

                            string str = strFirmware.Substring(nPos + 2);

                            //小数点の位置
                            int nDot = str.IndexOf(".");
                            //切り出し -> 1.42
                            string strTempFirmware = str.Substring(0, nDot);
                            string strBehindDot = str.Substring(nDot + 1);

                            double dFirmware = double.Parse(strTempFirmware);
                            // The regex keeps only the leading digits after the dot; no digits
                            // leave an empty string that double.Parse rejects, and no dot makes
                            // Substring(0, -1) throw, both ending in the catch with 20.
                            double dBehindDot = double.Parse(Regex.Match(strBehindDot, "^[0-9]+").Value);

                            // The version text is split at the first '.'. For "1.42CG", the part
                            // before the dot is "1" and the minor is read from the leading digits
                            // of "42CG".
                            if (dFirmware == 1 && dBehindDot < 42)
                            {
                                // Trace: 1.41 gives 1 and 41, and 41 < 42 rejects it; 1.42 passes;
                                // 2.05 passes because only a major version of 1 is checked.
                                nErrorNo = 20;   //Firmware Version
                                bResult = false;
                                break;
                            }
                            else
                            {
                                bResult = true;
                            }
                        }
                        catch
                        {
                            // bResult is still false here, so an unparsable version fails without
                            // another try.
                            nErrorNo = 20;   //読めないFirmware Version
                        }
                        // A VER reply with this prefix ends the retries whatever its version.
                        break;
                    }
                    // [ADD][BEGIN]2014/12/17 Firmwareが<LS>の場合も処理する
                    else if (strFirmware.StartsWith(FirmwareLS) == true)
                    {
                        // Same parsing and limit as the LD branch, with LS as the prefix.
                        try
                        {
                            // 「LS」の位置(最初の0始まり)
                            int nPos = strFirmware.IndexOf(FirmwareLS);
                            //「LS」の後の部分を切り出し -> 例：1.42CG

                            string str = strFirmware.Substring(nPos + 2);

                            //小数点の位置
                            int nDot = str.IndexOf(".");
                            //切り出し -> 1.42
                            string strTempFirmware = str.Substring(0, nDot);
                            string strBehindDot = str.Substring(nDot + 1);

                            double dFirmware = double.Parse(strTempFirmware);
                            double dBehindDot = double.Parse(Regex.Match(strBehindDot, "^[0-9]+").Value);

                            if (dFirmware == 1 && dBehindDot < 42)
                            {
                                nErrorNo = 20;   //Firmware Version
                                bResult = false;
                                break;
                            }
                            else
                            {
                                bResult = true;
                            }
                        }
                        catch
                        {
                            nErrorNo = 20;   //読めないFirmware Version
                        }
                        break;
                    }   
                    // [ADD][END]2014/12/17

                    //　support for E series
                    else if (strFirmware.StartsWith(FirmwareE) == true)
                    {
                        // One-character prefix, so the version starts at nPos + 1; e.g. 'E2.10'
                        // gives major 2 and passes.
                        try
                        {
                            // 「E」の位置(最初の0始まり)
                            int nPos = strFirmware.IndexOf(FirmwareE);
                            //「E」の後の部分を切り出し -> 例：1.42CG

                            string str = strFirmware.Substring(nPos + 1);

                            //小数点の位置
                            int nDot = str.IndexOf(".");
                            //切り出し -> 1.42
                            string strTempFirmware = str.Substring(0, nDot);
                            string strBehindDot = str.Substring(nDot + 1);

                            double dFirmware = double.Parse(strTempFirmware);
                            double dBehindDot = double.Parse(Regex.Match(strBehindDot, "^[0-9]+").Value);

                            if (dFirmware == 1 && dBehindDot < 42)
                            {
                                nErrorNo = 20;   //Firmware Version
                                bResult = false;
                                break;
                            }
                            else
                            {
                                bResult = true;
                            }
                        }
                        catch
                        {
                            nErrorNo = 20;   //読めないFirmware Version
                        }
                        break;
                    }
                    else
                    {
                        // Any other model prefix is rejected at once, without retrying.
                        nErrorNo = 20;   //Firmware Version
                        bResult = false;
                        break;
                    }

                }

                if (strResponse.StartsWith(ngResponse) == true)
                {
                    nErrorNo = 1;   //受信データエラー
                    bResult = false;
                    break;
                }

                if (strResponse.Length == 0)
                {
                    nErrorNo = 2;   //受信データなし
                    bResult = false;
                }
                else
                {
                    nErrorNo = 3;   //受信データ異常
                    bResult = false;
                    Thread.Sleep(2000);
                }
            }
            return (bResult);
        }

        /// <summary>
        /// VERコマンド送信処理(VER)
        /// </summary>
        private int SendFirmwareVersion()
        {
            string sendData = verCommand + strDelmiter;
            IntPtr buf = Marshal.StringToCoTaskMemAnsi(sendData);
            int result = RS232C_SendMess(_handle, buf, (uint)(sendData.Length));
            Marshal.FreeCoTaskMem(buf);
            buf = IntPtr.Zero;

            SendMessageLog(sendData);

            return result;
        }
        /// <summary>
        /// Shared stop request: StopProc sets it, each worker clears it when starting its loop, and
        /// the worker loops plus ReadUserIDInformation and WriteUserIDInformation test it between
        /// exchanges.
        /// </summary>
        private bool bThreadEnd;   //中断ボタンの判定用
        /// <summary>
        ///  管理者、作業者ユーザの情報取得処理(RU→WUがある場合)
        /// </summary>
        private bool ReadUserIDInformation(int nUserID, out string[] userIDInformation, out int nErrorNo)
        {
            // Sends RU once per try and expects exactly 11 reply lines, each 22 characters plus
            // the delimiter, then a valid checksum. NG on any line returns 1 at once without
            // retry; a missing or wrongly sized line ends the try and retries at once; a bad
            // checksum waits 2 seconds before the next try.
            int nRetry;
            int nLineCount;
            bool bResult = false;

            userIDInformation = new string[11];
            nErrorNo = 0;

            //通信
            for (nRetry = 0; nRetry < MAX_RETRY; nRetry++)
            {
                // A stop request ends the retries before sending. bResult then stays false with
                // the error of the last try, and the worker threads check bThreadEnd before they
                // report it.
                if (bThreadEnd == true) { break; }

                //通信実施
                SendReadUserIDInformation(nUserID);

                //通信応答受信
                for (nLineCount = 0; nLineCount < 11; nLineCount++)
                {
                    string str = ComRecv();

                    if (str.Length == 0)
                    {
                        nErrorNo = 2;   //受信データなし
                        bResult = false;
                        break;
                    }
                    else if (str.Length == 22 + strDelmiter.Length)
                    {
                        //正常2
                        bResult = true;
                        // With CR as delimiter a line must be exactly 23 characters; the stored
                        // string keeps its delimiter, which later readers cut off with
                        // Substring(0, 22).
                        userIDInformation[nLineCount] = str;
                    }
                    else if (str.StartsWith(ngResponse) == true)
                    {
                        //受信データエラー
                        nErrorNo = 1;
                        bResult = false;
                        return (bResult);
                    }
                    else
                    {
                        nErrorNo = 3;   //受信データ異常
                        bResult = false;
                        break;
                    }
                }

                // True only if all 11 lines passed the size check, since any failing line breaks
                // out with false.
                if (bResult == true)
                {
                    // チェックサムのチェック

                    // チェックサムが正常ならループを抜ける
                    if (BinaryCheckSum(userIDInformation) == true)
                    {
                        break;
                    }
                    else
                    {
                        // チェックサムが正常ではない場合
                        nErrorNo = 30;   //不正応答 (ヘッダ/フッタ異常)
                        // A bad checksum is reported as 30 if no later try succeeds.
                        bResult = false;
                        Thread.Sleep(2000);
                    }
                }
            }
            return (bResult);
        }

        /// <summary>
        /// RUコマンド送信処理
        /// </summary>
        private int SendReadUserIDInformation(int nUserID)
        {

            // IDs are zero-padded to two digits, so 7 gives 'RU=07' and 99 gives 'RU=99', followed
            // by the delimiter.
            string sendData = ruCommand + string.Format("{0:00}", nUserID) + strDelmiter;
            IntPtr buf = Marshal.StringToCoTaskMemAnsi(sendData);
            int result = RS232C_SendMess(_handle, buf, (uint)(sendData.Length));
            Marshal.FreeCoTaskMem(buf);
            buf = IntPtr.Zero;


            SendMessageLog(sendData);

            return result;
        }
        /// <summary>
        /// Indexed [slot - 1, line, byte], so slot 91 (ID 99) sits at index 90; filled only by
        /// BackupThread.
        /// </summary>
        byte[,,] bValue = new byte[91, 11, 11];        //!< UserIDの情報を格納する配列

        /// <summary>
        ///  管理者、作業者ユーザの情報書き換え処理(WU)
        /// </summary>
        private bool WriteUserIDInformation(int nUserID, int nLineNum, string strUserIDInformation, out int nErrorNo)
        {
            // Same retry rules as SerialNumber: OK succeeds, NG fails at once with 1, silence
            // retries with 2, anything else waits 2 seconds and retries with 3. A stop request
            // before a try leaves false with the last error.
            int nRetry;
            bool bResult = false;

            nErrorNo = 0;

            //通信
            for (nRetry = 0; nRetry < MAX_RETRY; nRetry++)
            {
                if (bThreadEnd == true) { break; }
                //通信実施
                SendWriteUserIDInformation(nUserID, nLineNum, strUserIDInformation);

                //通信応答受信
                string strResponse = ComRecv();

                // 「OK」の返答かどうかのチェック
                if (strResponse.StartsWith(okResponse) == true)
                {
                    bResult = true;
                    break;
                }

                if (strResponse.StartsWith(ngResponse) == true)
                {
                    nErrorNo = 1;   //受信データエラー
                    bResult = false;
                    break;
                }

                if (strResponse.Length == 0)
                {
                    nErrorNo = 2;   //受信データなし
                    bResult = false;
                }
                else
                {
                    nErrorNo = 3;   //受信データ異常
                    bResult = false;
                    Thread.Sleep(2000);
                }
            }
            return (bResult);
        }

        /// <summary>
        /// WUコマンド送信処理(WU)
        /// </summary>
        private int SendWriteUserIDInformation(int nUserID, int nLineNumber, string strUserIDInformation)
        {
            string sendData;

            string strCheckSum = ASCIICheckSum(nUserID, nLineNumber, strUserIDInformation);
            sendData = wuCommand + string.Format("{0:00}{1:00}", nUserID, nLineNumber) + strUserIDInformation + strCheckSum + strDelmiter;
            IntPtr buf = Marshal.StringToCoTaskMemAnsi(sendData);
            int result = RS232C_SendMess(_handle, buf, (uint)(sendData.Length));
            Marshal.FreeCoTaskMem(buf);
            buf = IntPtr.Zero;

            SendMessageLog(sendData);

            return result;
        }

        /// <summary>
        /// バイナリ形式でチェックサムが取れている情報のチェック(RU用)
        /// </summary>
        /// <param name="userIDInformation"></param>
        /// <returns></returns>
        private bool BinaryCheckSum(string[] userIDInformation)
        {
            int nLine,          /* 行番号 */
                nByte;          /* バイト数 */
            long nValue = 0;    /* 計算値 */
            bool bResult = true;
            string str = "";

            for (nLine = 0; nLine < 11; nLine++)
            {
                // 各行の先頭22文字を取得(ASCII文字列)
                str += userIDInformation[nLine].Substring(0, 22);
            }

            for (nByte = 0; nByte < 28; nByte++)
            {
                string strValue;

                // byte単位に処理する場合(4バイトで積算値をとる)
                strValue = str.Substring(nByte * 8, 8);
                // Convert.ToInt32 with base 16 reads a word with its top bit set as negative, e.g.
                // FFFFFFFF as -1, but the low 32 bits of the total come out the same as with
                // unsigned words.
                nValue += Convert.ToInt32(strValue, 16);
            }

            // HostToNetworkOrder puts the long's bytes most significant first, so the hex string
            // reads like the number and its last 8 characters are the low 32 bits of the sum; a
            // total of 0x123456789 gives 0000000123456789 and then 23456789.
            string strByteToHex = BitConverter.ToString(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(nValue))).Replace("-", string.Empty);

            string strCSDATA = strByteToHex.Substring((strByteToHex.Length - 8));

            // 末尾11行目の12-16バイトの格納値と比較を行う。
            // Characters 14–21 of line 11 are its last 4 bytes (bytes 8–11 of 11). The comparison
            // is by string, so the balance must send upper-case hex, as BitConverter.ToString
            // does.
            if (strCSDATA.Equals(userIDInformation[10].Substring(14, 8)) == true)
            {
                bResult = true;
            }
            else
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        ///  ASCIIチェックサム計算処理(WU用)
        /// </summary>
        private string ASCIICheckSum(int nUserID, int nLineNumber, string strUserID)
        {
            string strASCII = string.Format("{0:00}{1:00}", nUserID, nLineNumber) + strUserID;

            byte[] byteChecksum = System.Text.Encoding.ASCII.GetBytes(strASCII);

            int nByte = 0;      /* 取得値 */
            long nCheckSum = 0;   /* 計算値 */

            for (nByte = 0; nByte < byteChecksum.Length; nByte++)
            {
                // byte単位に処理する場合(1バイトで積算値をとる)
                nCheckSum += byteChecksum[nByte];
            }

            string strByteToHex = BitConverter.ToString(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(nCheckSum))).Replace("-", string.Empty);

            return strByteToHex.Substring((strByteToHex.Length - 2));
        }
        #endregion

        #region 通信ログ
        /// <summary>
        /// SND要求メッセージのログ（フォームに表示対象とする
        /// </summary>
        /// <param name="strSendMessage">送信メッセージ</param>
        public void SendMessageLog(string strSendMessage)
        {
            // Skipped unless logging was enabled on the settings given to Initalize; the delimiter
            // is removed so each logged line shows only the command text.
            if (_settingCommunication.Log == true)
            {
                // The unmanaged copy is freed right after LOG_Write returns.
                IntPtr buf = Marshal.StringToHGlobalAuto("Send:" + strSendMessage.Replace(strDelmiter, ""));
                LOG_Write(1, buf);
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// RCV要求メッセージのログ（フォームに表示対象とする
        /// </summary>
        /// <param name="strRecvMessage">受信メッセージ</param>
        public void RecvMessageLog(string strRecvMessage)
        {
            if (_settingCommunication.Log == true)
            {
                // Replace removes every delimiter occurrence, so a reply is logged as one line.
                IntPtr buf = Marshal.StringToHGlobalAuto("Recv:" + strRecvMessage.Replace(strDelmiter, ""));
                LOG_Write(1, buf);
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// Infoのメッセージのログ（フォームに表示対象とする
        /// </summary>
        /// <param name="strLogMessage">ログメッセージ</param>
        public void MessageLog(string strLogMessage)
        {
            if (_settingCommunication.Log == true)
            {
                IntPtr buf = Marshal.StringToHGlobalAuto("Info:" + strLogMessage);
                LOG_Write(1, buf);
                Marshal.FreeHGlobal(buf);
            }
        }

        #endregion
        #region DLL
        /// <summary>
        /// Every RS232C_ call in this class passes the value returned here, kept in _handle.
        /// </summary>
        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_Create();  //RS232CのHANDLEを作成して確保する

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_Delete(long nCommID);     //RS232CのHANDLEを解除

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_Count();          //使用可能なCOMポートの数

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_GetID(int nIndex);        //COMポートの昇順逆順な番号を取得

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_IsEnableID(int nCommID);  //COMポートが使用可能か

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_SetCommPort(int nCommID, int nPortNo);    //使用するCOMポートを設定

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_GetCommPort(int nCommID); //使用しているCOMポートを取得
        
        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_SetBaundRate(int nCommID, uint nBaundRate); //Baud Rate設定

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint RS232C_GetBaundRate(int nCommID);   //現在のBaud Rate取得

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint RS232C_SetDCB(int nCommID, IntPtr buf); //DCB(Dev Control Block)設定

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint RS232C_GetDCB(int nCommID, IntPtr buf); //DCB(Dev Control Block)取得
        
        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_SetTimeoutSend(int nCommID, uint uMultiplier, uint uConstant);    //読み込みのタイムアウト時間を設定

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_SetTimeoutRecv(int nCommID, uint uInterval, uint uMultiplier, uint uConstant);        //書き込みのタイムアウト時間を設定

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_SetEvent(int nCommID, uint uEvent, int nSetEvent);    //RS232Cに関するイベントを設定

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_SetTerminate(int nCommID, IntPtr buf, uint uLength);   //ターミネータを設定

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_SendMess(int nCommID, IntPtr but, uint uSize);           //バッファに格納されたものを指定の長さだけ送信

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_WaitForSend(int nCommID, IntPtr but, uint uTimeotmsec);  //バッファに格納されたものを指定の長さだけ指定の時間までに送信

        /// <summary>
        /// Used by ComRecv with the 1024-byte buffer, the count slot and a millisecond timeout; a
        /// return of 1 is taken as success.
        /// </summary>
        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_RecvMess(int nCommID, IntPtr buf, uint uSize, IntPtr ActualSize, uint uTimeoutmsec); //指定の時間まで指定の長さだけ受信

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_GetRecvNums(int nCommID); //未だ読み込んでないのバイト数を取得

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint RS232C_PurgeSend(int nCommID);  // 送信前にバッファを空にする

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_PurgeRecv(int nCommID);  // 受信前にバッファを空にする

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_StartComm(int nCommID);  //通信開始

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_StopComm(int nCommID);   //通信終了

        /// <summary>
        /// STAT_DISABLE is 0 and the rest count up from it, so NUMS_STAT is 3, the number of states
        /// before it.
        /// </summary>
        private enum RS232C_STATE  //列挙型の状態数(列挙型)
        {
            STAT_DISABLE = 0, STAT_ESTABLISH, STAT_BUSY, NUMS_STAT
        };

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RS232C_STATE RS232C_GetCommStatus(int nCommID);  //通信状況を調べる

        [DllImport("AP_RS232C.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RS232C_GetHistoryString(int nCommID, IntPtr buf, uint size);

        /// <summary>
        /// Opened by Initalize and closed by Uninitalize, both only when logging is on.
        /// </summary>
        [DllImport("AP_LOG.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int LOG_Initialize();         //LOGのHandle作成

        [DllImport("AP_LOG.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int LOG_Uninitialize();       //LOGのHandle解除

        /// <summary>
        /// Every call in this class passes type 1.
        /// </summary>
        [DllImport("AP_LOG.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int LOG_Write(int nType, IntPtr buf);  //LOGWrite (1:INFO/0:ERROR)

        // 通信用定義 追加 2014/02/05
        // 受信バッファのポインタ
        IntPtr ptrRecv; /* 受信部のアドレスを取得 */
        /// <summary>
        /// Room for the uint count handed to RS232C_RecvMess; allocated by the constructor and
        /// freed by the finalizer together with the receive buffer.
        /// </summary>
        IntPtr ptrRecvLen;
        #endregion
    }
}
