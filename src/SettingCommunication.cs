/*
 * Keeps serial port settings and saves them to or loads them from an XML file at a fixed relative
 * path. The constructor fills in defaults, and Save writes every public read/write property
 * through XmlSerializer. Load reads the file back into a new instance and copies its values onto
 * this one. Exceptions in either method are caught and ignored.
 */
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;

namespace CalvaDor
{
	// serial communication setting

	[XmlRoot]
	public class SettingCommunication
	{
		/// <summary>
		/// Relative path, resolved against the process's current working directory. Being private,
		/// it is not written to the XML.
		/// </summary>
		private string RS232C_SETTING = ".\\Dat\\rs232c.xml";

		[XmlElement]
		public string PortName { get; set; }
		[XmlElement]
		public int BaudRate { get; set; }
		[XmlElement]
		public Parity Parity { get; set; }
		/// <summary>
		/// Derived from Parity and not stored: None gives 8 and any other parity gives 7.
		/// Read-only, so XmlSerializer skips it.
		/// </summary>
		public int DataBits
		{
			get
			{
				if (Parity == Parity.None)
				{
					return 8;
				}
				return 7;
			}
		}
		[XmlElement]
		public StopBits StopBits { get; set; }
		public DelimiterKind Delimiter { get; set; }
		public HandsakeKind Handsake { get; set; }
		public bool Log { get; set; } // If true, input/output data are stored in the file.

		// XmlSerializer need a constractor with no parameter.
		public SettingCommunication()
		{
			// Default does not set PortName, so it stays null until Load or a caller assigns it.
			Default();
			Log = false;
		}

		/// <summary>
		/// <para>Default Sertting Values</para>
		/// </summary>
		public void Default()
		{
			BaudRate = 1200;
			Parity = Parity.None;
			StopBits = StopBits.One;
			Handsake = HandsakeKind.OFF;
			Delimiter = DelimiterKind.CR;
		}

		/// <summary>
		/// <para>Save setting values</para>
		/// </summary>
		public void Save()
		{
			string settingFile = RS232C_SETTING;
			XmlWriter xmlWriter = null;
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.CloseOutput = true;
				XmlSerializer serializer = new XmlSerializer(typeof(SettingCommunication));
				xmlWriter = XmlWriter.Create(settingFile, settings);
				// Serializer object
				serializer.Serialize(xmlWriter, this);
			}
			catch
			{
				// do nothing
			}
			finally
			{
				if (xmlWriter != null)
				{
					xmlWriter.Close();
				}
			}
		}

		/// <summary>
		/// <para>Load setting values.</para>
		/// </summary>
		public void Load()
		{
			SettingCommunication setting;
			string settingFile = RS232C_SETTING;
			// When the file is absent, the current values stay unchanged.
			if (System.IO.File.Exists(settingFile))
			{
				XmlReader xmlReader = null;
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(SettingCommunication));
					xmlReader = XmlReader.Create(settingFile);
					// Deserialize builds its object through the parameterless constructor, so
					// elements missing from the file arrive with default values. If the result is
					// null, the next line throws, and the catch leaves this object unchanged.
					setting = serializer.Deserialize(xmlReader) as SettingCommunication;
					PortName = setting.PortName;
					BaudRate = setting.BaudRate;
					Parity = setting.Parity;
					StopBits = setting.StopBits;
					Handsake = setting.Handsake;
					Delimiter = setting.Delimiter;
					Log = setting.Log;
				}
				catch
				{
					// nothing
				}
				finally
				{
					if (xmlReader != null)
					{
						xmlReader.Close();
					}
				}
			}
		}
	}
}
