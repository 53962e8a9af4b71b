/*
 * Holds a single shared instance that passes XML save and load requests straight through to
 * FileHelper, handing over the object, Type and file name unchanged. The constructor is private,
 * so callers reach it only through Instance.
 */
using System;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Pelleza {
    public class FileManager {

        #region Singleton

        private static FileManager _instance;

        /// <summary>
        /// Lazily created on first access, with no locking.
        /// </summary>
        public static FileManager Instance {
            get {
                if (_instance == null) {
                    _instance = new FileManager();
                }
                return _instance;
            }
        }
        #endregion

        private StorageDevice _device;

        #region Constructor

        private FileManager() {
        }

        #endregion

        public void SelectStorageDevice() {
        }

        public void SaveObjectToXMLFile(object data, Type type, string fileName) {
            FileHelper.SaveObjectToXMLFile(data, type, fileName);
        }

        /// <summary>
        /// The caller receives an object and must cast it to the requested Type.
        /// </summary>
        public object LoadObjectFromXMLFile(Type type, string fileName) {
            return FileHelper.LoadObjectFromXMLFile(type, fileName);
        }

        private void GetDevice(IAsyncResult result) {
        }
    }
}
