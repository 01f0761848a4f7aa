/*
 * Reads and writes the settings XML in the common directory, plus the alarm grid's saved layout.
 * ReadSettings copies connection fields and the IO directory path onto the AppInfrastructure
 * instance. WriteSettings writes them to a temporary file that then takes the place of the
 * settings file.
 */
using System;
using System.IO;
using System.Xml;
using SSH.Eula.Util.Xml;

namespace TallaNix
{
	public static class IoUtils
	{
		public static void ReadSettings()
		{
			AppInfrastructure appInfra = AppInfrastructure.Instance;

			string filePath = appInfra.SettingsFilePath;

			// A missing file leaves the current values untouched.
			if (!File.Exists(filePath))
			{
				return;
			}

			XmlDocument doc;

			using (FileStream fileStream = File.OpenRead(filePath))
			{
				doc = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while loading.
				doc.XmlResolver = null;
				doc.Load(fileStream);
				fileStream.Close();
			}

			XmlElement xRoot = doc.DocumentElement;

			if (xRoot == null)
				return;

			XmlNode xConn = xRoot.SelectSingleNode("connection");
			if (xConn != null)
			{
				appInfra.TmsLocation = XmlFns.ReadAttribute(xConn, "serverlocation");
				appInfra.TmsName = XmlFns.ReadAttribute(xConn, "servername");
				appInfra.CfsUserName = XmlFns.ReadAttribute(xConn, "user");
			}

			XmlNode xIoName = xRoot.SelectSingleNode("IoDirPath");
			if (xIoName != null)
			{
				appInfra.IoDirPath = xIoName.InnerText;
			}
		}

		public static void WriteSettings()
		{
			AppInfrastructure appInfra = AppInfrastructure.Instance;

			AppInfrastructure.CreateDirectoryIfNotExists(appInfra.CommonDirPath);

			string filePath = appInfra.SettingsFilePath;
			// Writing to a side file first means an exception while writing leaves the previous
			// settings file intact.
			string newFilePath = filePath + ".tmp";

			if (WriteSettingsCore(newFilePath))
			{
				// File.Replace requires the destination to exist, so the first save moves the file
				// into place instead.
				if (File.Exists(filePath))
					File.Replace(newFilePath, filePath, null);
				else
					File.Move(newFilePath, filePath);
			}

			// The grid layout is saved only if the alarm grid was ever created.
			if (appInfra.AlarmCollectionController != null)
			{
				string gridLayoutPath = Path.Combine(appInfra.CommonDirPath, appInfra.SetpointGridSettingsFileName);
				appInfra.AlarmCollectionController.View.bandedGridView1.SaveLayoutToXml(gridLayoutPath);
			}
		}

		private static bool WriteSettingsCore(string filePath)
		{
			AppInfrastructure appInfra = AppInfrastructure.Instance;

			// подготовка настроек записи
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = " ";
			XmlWriter writer = XmlWriter.Create(filePath, settings);

			try
			{
				writer.WriteStartElement("root");

				writer.WriteStartElement("connection");
				writer.WriteAttributeString("user", appInfra.CfsUserName);
				writer.WriteAttributeString("serverlocation", appInfra.TmsLocation);
				writer.WriteAttributeString("servername", appInfra.TmsName);
				writer.WriteEndElement();

				// A null IoDirPath is written as an empty string.
				writer.WriteElementStringIf("IoDirPath", appInfra.IoDirPath ?? "");

				writer.WriteEndElement();
			}
			finally
			{
				// The writer is closed even when writing throws; the exception then leaves
				// WriteSettings before the swap.
				writer.Close();
			}

			return true;
		}
	}
}
