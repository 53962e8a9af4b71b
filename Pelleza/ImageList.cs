/*
 * Keeps one shared list of image names that is loaded from and saved to the XML file
 * Content\Images\ImageList.xml through XmlSerializer. ReadFromFile replaces the shared instance,
 * so callers should read Instance after loading.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using System.Xml.Serialization;

namespace Pelleza
{
    public class ImageList
    {
        static ImageList _instance = null;
        /// <summary>
        /// Created lazily on first access with Images left null, until ReadFromFile supplies a
        /// deserialized one.
        /// </summary>
        public static ImageList Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ImageList();
                }
                return _instance;
            }
        }

        public List<string> Images;

        private ImageList()
        {

        }

        public static void ReadFromFile()
        {
            FileStream fs = FileHelper.LoadGameContentFile("Content\\Images\\ImageList.xml");
            StreamReader sr = new StreamReader(fs);
            XmlSerializer serializer = new XmlSerializer(typeof(ImageList));
            // The reader's underlying stream is passed to the serializer; closing the reader
            // afterwards also closes the file stream.
            _instance = (ImageList)serializer.Deserialize(sr.BaseStream);
            sr.Close();
        }

        /// <summary>
        /// Writes a new list holding "Image1" and "Image2", not the current instance.
        /// </summary>
        public static void WriteToFile()
        {
            FileStream fs = FileHelper.CreateGameContentFile("Content\\Images\\ImageList.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(ImageList));
            StreamWriter sw = new StreamWriter(fs);

            ImageList il = new ImageList();
            il.Images = new List<string>();
            il.Images.Add("Image1");
            il.Images.Add("Image2");

            serializer.Serialize(sw, il);
            sw.Close();
            fs.Close();
        }
    }
}
