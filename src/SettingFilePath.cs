/*
 * Keeps three folder paths for backup, restore and verify, and stores them as indented XML in a
 * file under a Dat folder relative to the working directory. Save serializes the instance itself.
 * Load deserializes into a temporary instance and copies the three paths onto this one, so they
 * stay unchanged when the file is missing or cannot be read. Both methods catch and ignore every
 * exception, so callers get no error signal.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace CalvaDor
{
    [XmlRoot]
    public class SettingFilePath
    {
        [XmlElement]
        public String BackupFolder {get; set;}
        [XmlElement]
        public String RestoreFolder { get; set; }
        [XmlElement]
        public String VerifyFolder { get; set; }


        /// <summary>
        /// Because this field is not public, XmlSerializer leaves it out of the XML. The relative
        /// path resolves against the current working directory, and if the Dat folder is missing,
        /// Save fails silently.
        /// </summary>
        String FOLDER_SETTING = ".\\Dat\\Backup.xml";
        public SettingFilePath()
        {
            BackupFolder = "";
            RestoreFolder = "";
            VerifyFolder = "";
        }
        /// <summary>
        /// 設定ファイル保存
        /// </summary>
        public void Save()
        {
            String strFilePathDat = FOLDER_SETTING;

            XmlWriter xmlSW = null;

            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // With CloseOutput set, closing the writer in the finally block also closes the
                // underlying file stream.
                settings.CloseOutput = true;

                XmlSerializer serializer = new XmlSerializer(typeof(SettingFilePath));
                xmlSW = XmlWriter.Create(strFilePathDat, settings);
                serializer.Serialize(xmlSW, this);
            }
            catch
            {

            }
            finally
            {
                if (xmlSW != null)
                {
                    xmlSW.Close();
                }
            }
        }
        /// <summary>
        /// ファイル入力プログラムデータロード
        /// </summary>
        public void Load()
        {
            String strFilePathDat = FOLDER_SETTING;

            if (File.Exists(strFilePathDat))
            {
                XmlReader xmlSR = null;

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SettingFilePath));
                    xmlSR = XmlReader.Create(strFilePathDat);

                    // XmlSerializer builds a new object, so the values are copied across. Elements
                    // absent from the XML keep the empty strings set by the constructor.
                    SettingFilePath tmpLoad = (SettingFilePath)serializer.Deserialize(xmlSR);
                    BackupFolder = tmpLoad.BackupFolder;
                    RestoreFolder = tmpLoad.RestoreFolder;
                    VerifyFolder = tmpLoad.VerifyFolder;
                }
                catch
                {

                }
                finally
                {
                    if (xmlSR != null)
                    {
                        xmlSR.Close();
                    }
                }
            }
        }
    }
}
