/*
 * Holds user data in memory as 91 slots of 11 lines of 11 bytes, and moves it to and from a binary
 * file that carries a header string and a byte sum. SetUserInformation and GetUserInformation copy
 * one 11-byte line in or out of a slot. Save writes the header, then every byte slot by slot and
 * line by line, then the sum. Load reads the same layout into a fresh array and adopts it only if
 * the header matches, the last read is complete and the sums agree. IsFileCheck tests only the
 * header, and IsReadOnly tests the file attribute.
 */
using System;
using System.IO;

namespace CalvaDor
{
    /// <summary>
    /// ユーザー情報復元ファイルに対するクラス
    /// </summary>
    public class UserInformationFile
    {
        /// <summary>
        /// ユーザー情報復元ファイルヘッダー文字列
        /// </summary>
        string AP_USERBACKUPFILeHEADER = "AP_UserBackup_FileHeader";

        /// <summary>
        /// ユーザー情報の変数
        /// </summary>
        byte[,,] _bUserInformation = new byte[91, 11, 11];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserInformationFile()
        {
        }

        /// <summary>
        /// ユーザー情報を変数に格納する
        /// </summary>
        /// <param name="nUserID">ユーザー番号</param>
        /// <param name="nLineNum">行数</param>
        /// <param name="bSetUserInformation">ユーザー情報</param>
        public void SetUserInformation(int nUserID, int nLineNum, byte[] bSetUserInformation)
        {
            // User numbers 1 to 90 map to slots 0 to 89, so user 5 uses slot 4. Both 91 and 99
            // reach slot 90. Any other value below 1 or above 91 throws IndexOutOfRangeException.
            int nID = nUserID - 1;
            /// ユーザー番号が 99なら特殊情報
            if (nUserID == 99)
            {
                nID = 90;
            }

            for (int i = 0; i < 11; i++)
            {
                _bUserInformation[nID, nLineNum - 1, i] = bSetUserInformation[i];
            }
        }
        /// <summary>
        /// ユーザー情報を変数から取得する
        /// </summary>
        /// <param name="nUserID">ユーザー番号</param>
        /// <param name="nLineNum">行数</param>
        /// <param name="bGetUserInformation">ユーザー情報</param>
        public void GetUserInformation(int nUserID, int nLineNum, out byte[] bGetUserInformation)
        {
            // A new array is handed back on each call, so the caller's bytes do not share storage
            // with the held data.
            bGetUserInformation = new byte[11];
            int nID = nUserID - 1;
            /// ユーザー番号が 99なら特殊情報
            if (nUserID == 99)
            {
                nID = 90;
            }

            for (int i = 0; i < 11; i++)
            {
                bGetUserInformation[i] = _bUserInformation[nID, nLineNum - 1, i];
            }
        }
        /// <summary>
        /// ユーザー情報を保存する（Bin）
        /// </summary>
        /// <param name="strFilePath">ファイルパス</param>
        /// <returns>保存結果</returns>
        public bool Save(String strFilePath)
        {
            bool bResult = false;

            byte[] bUserInformation = new byte[11];
            long nSumUserInformatin = 0;
            try
            {
                // ファイル保存
                using (var bwCID = new BinaryWriter(new FileStream(strFilePath, FileMode.Create)))
                {
                    // BinaryWriter writes a length prefix followed by the UTF-8 bytes, which is 25
                    // bytes for this header. ReadString in Load and IsFileCheck expects this
                    // format.
                    bwCID.Write(AP_USERBACKUPFILeHEADER);   //  ヘッダー情報

                    //  ユーザー情報
                    for (int i = 0; i <= 90; i++)
                    {
                        for (int j = 0; j < 11; j++)
                        {
                            for (int k = 0; k < 11; k++)
                            {
                                bUserInformation[k] = _bUserInformation[i, j, k];

                                // Bytes add as unsigned values, so the total is at most 11011 ×
                                // 255 = 2,807,805.
                                nSumUserInformatin += _bUserInformation[i, j, k];
                            }
                            // The same 11-byte buffer is reused for every line, giving 11,011 data
                            // bytes in all.
                            bwCID.Write(bUserInformation);
                        }
                    }
                    // The long total is written as 8 little-endian bytes after the data.
                    bwCID.Write(nSumUserInformatin);            //  検証用合計値

                    bwCID.Close();
                }
                // This is reached only after the stream has closed. Any I/O error, such as a
                // read-only or unreachable path, returns false, and because FileMode.Create
                // truncates first, a partial file may be left behind.
                bResult = true;
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }
        /// <summary>
        /// ユーザー情報を読み込む
        /// </summary>
        /// <param name="strFilePath">ファイルパス</param>
        /// <returns>読み込み結果</returns>
        public bool Load(String strFilePath)
        {
            int nReadSize = 0;
            bool bResult = false;
            byte[] bUserInformation = new byte[11];
            byte[,,] bLoadUserInformation = new byte[91, 11, 11];

            long nSumUserInformatin = 0;
            long nReadSumUserInformation = 0;
            try
            {
                using (var brCID = new BinaryReader(new FileStream(strFilePath, FileMode.Open, FileAccess.Read)))
                {
                    string strFileHeder = "";
                    // A wrong header returns false here, and an unreadable one returns false
                    // through the catch. In both cases the stored data has not yet been touched.
                    strFileHeder = brCID.ReadString();
                    if (strFileHeder != AP_USERBACKUPFILeHEADER)
                    {
                        return false;
                    }
                    //  ユーザー情報
                    for (int i = 0; i <= 90; i++)
                    {
                        for (int j = 0; j < 11; j++)
                        {
                            // Read can return fewer than 11 bytes when a file is short. In that
                            // case the rest of the buffer keeps the bytes from the previous line.
                            nReadSize = brCID.Read(bUserInformation, 0, 11);
                            for (int k = 0; k < 11; k++)
                            {
                                // Records are read into a new array, which replaces the stored
                                // one only when the whole file checks out.
                                bLoadUserInformation[i, j, k] = bUserInformation[k];
                                nSumUserInformatin += bUserInformation[k];
                            }
                        }
                    }
                    // Only the count from the final line read is tested. A value of 11 means that
                    // the last line arrived whole.
                    if (nReadSize == 11)
                    {
                        bResult = true;
                    }
                    // Reads the stored total as a 4-byte little-endian int, then widens it to long
                    // for the comparison.
                    nReadSumUserInformation = brCID.ReadInt32();
                    if (nSumUserInformatin != nReadSumUserInformation)
                    {
                        bResult = false;
                    }
                    // The loaded array replaces the stored one only when all checks pass.
                    // Otherwise the previous data stays in place.
                    if (bResult == true)
                    {
                        _bUserInformation = bLoadUserInformation;
                    }

                    brCID.Close();
                }
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }
        /// <summary>
        /// ユーザー情報ファイルか判定する
        /// </summary>
        /// <param name="strFilePath">ファイルパス</param>
        /// <returns>結果</returns>
        public bool IsFileCheck(String strFilePath)
        {
            bool bResult = false;
            try
            {
                // A missing file returns false without being opened. A file too short to hold the
                // header throws inside the try and also returns false.
                if (File.Exists(strFilePath))
                {
                    // ファイル読み込み
                    using (var brCID = new BinaryReader(new FileStream(strFilePath, FileMode.Open, FileAccess.Read)))
                    {
                        string strFileHeder = "";
                        strFileHeder = brCID.ReadString();
                        if (strFileHeder == AP_USERBACKUPFILeHEADER)
                        {
                            bResult = true;
                        }
                        brCID.Close();
                    }
                }
            }
            catch
            {
            }
            return bResult;
        }
        /// <summary>
        /// 読み取り専用か判定する
        /// </summary>
        /// <param name="strFilePath">ファイルパス</param>
        /// <returns>結果</returns>
        public bool IsReadOnly(String strFilePath)
        {
            bool bResult = false;

            // This call has no try block, so a missing path makes GetAttributes throw to the
            // caller.
            FileAttributes attrib = File.GetAttributes(strFilePath);
            if ((attrib & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                bResult = true;
            }
            return bResult;
        }
    }
}
