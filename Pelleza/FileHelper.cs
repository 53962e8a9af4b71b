/*
 * Reads and writes files under the game's title folder. The two stream helpers resolve a relative
 * name against StorageContainer.TitleLocation. The XML helpers put "Content\" in front of the name
 * and use those streams to deserialize or serialize an object of a given type. A missing file
 * makes a load return null, and a save replaces any existing file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace Pelleza {
	public class FileHelper {
		/// <summary>
		/// Returns null instead of throwing when the file is absent. The read stream lets other
		/// handles read and write the same file while it is open.
		/// </summary>
		public static FileStream LoadGameContentFile(string relativeFilename) {
			String fullFilename = Path.Combine(StorageContainer.TitleLocation, relativeFilename);

			if (!File.Exists(fullFilename)) {
				return (null);
			}

			return File.Open(fullFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public static FileStream CreateGameContentFile(string relativeFilename) {
			String fullFilename = Path.Combine(StorageContainer.TitleLocation, relativeFilename);
			// FileMode.Create creates the file, or truncates an existing one to zero length.
			FileStream fileStream = File.Open(fullFilename, FileMode.Create, FileAccess.Write);
			fileStream.Seek(0, SeekOrigin.Begin);
			return (fileStream);
		}

		public static bool FileExists(string fileName) {
			string contentRelativePath = @"Content\" + fileName;
			String fullFilename = Path.Combine(StorageContainer.TitleLocation, contentRelativePath);

			return (File.Exists(fullFilename));
		}

		/// <summary>
		/// For fileName "tracks.xml" this reads TitleLocation\Content\tracks.xml. The caller casts
		/// the result to type, or gets null when the file is absent.
		/// </summary>
		public static object LoadObjectFromXMLFile(System.Type type, string fileName) {
			string contentRelativePath = @"Content\" + fileName;
			FileStream fs = LoadGameContentFile(contentRelativePath);
			if (fs == null) {
				return (null);
			}

			XmlSerializer serializer = new XmlSerializer(type);
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are rejected, and with no resolver no external resources are fetched while
			// parsing.
			settings.ProhibitDtd = true;
			settings.XmlResolver = null;
			XmlReader reader = XmlReader.Create(fs, settings);
			object result;
			try {
				result = serializer.Deserialize(reader);
			} finally {
				reader.Close();
				fs.Close();
			}

			return (result);
		}

		public static void SaveObjectToXMLFile(object data, System.Type type, string fileName) {
			string contentRelativePath = @"Content\" + fileName;
			FileStream fs = CreateGameContentFile(contentRelativePath);
			if (fs == null) {
				return;
			}

			XmlSerializer serializer = new XmlSerializer(type);
			try {
				serializer.Serialize(fs, data);
			} finally {
				fs.Close();
			}
		}
	}
}
