/*
 * Persists app data as text files in one local folder and reads it back, serializing objects to
 * XML with DataContractSerializer, or to JSON on request. The generic LeggiDatiDaLocale and
 * SalvaDatiInLocale take any file name as key, while each Load and Persist pair is fixed to one
 * file name, such as Indexes or TitoliPF. Every path goes through WriteTextFile, ReadTextFile and
 * FileExist over PCLStorage LocalStorage. Loads pass in an instance whose runtime type drives
 * deserialization. Saves through SalvaDatiInLocale also stamp the save time in app settings under
 * the same key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PCLStorage;
using Plugin.Settings;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Text;

namespace vStock
{
    public class Storage
    {
        /// <summary>
        /// Every file lives in this one subfolder of LocalStorage; WriteTextFile creates it on
        /// first write, and FileExist reports false while it is missing.
        /// </summary>
        private string folderName = "vStockData";

        /// <summary>
        /// Returns the stored object for key, or default(T) when the file is missing or anything
        /// throws. Here result is used only for its runtime type, never as a fallback, so passing
        /// new List&lt;X&gt;() and finding no file returns null.
        /// </summary>
        public async Task<T> LeggiDatiDaLocale<T>(String key, T result)
        {
            try
            {
                if (await this.FileExist(folderName, key))
                {
                    String dati = await this.ReadTextFile(folderName, key);
                    // result.GetType() throws on a null result, and the catch turns that into
                    // default(T).
                    result = (T)this.Deserialize<T>(dati, result.GetType());
                    return result;
                }
            }
            catch (Exception)
            {
            }
            return default(T);
        }

        /// <summary>
        /// Saves in XML form through the three-argument overload.
        /// </summary>
        public async Task SalvaDatiInLocale<T>(String key, T result)
        {
            await SalvaDatiInLocale(key, result, false);
        }

        /// <summary>
        /// A null result, or an empty list or dictionary, is not written, so an existing file keeps
        /// its old contents.
        /// </summary>
        public async Task SalvaDatiInLocale<T>(String key, T result, Boolean isJson)
        {
            bool Controlla = true;
            if (result == null)
                Controlla = false;
            // Any IList with Count 0, such as an empty array or List, counts as empty.
            if (Controlla && (result is System.Collections.IList) && ((System.Collections.IList)result).Count == 0)
                Controlla = false;
            if (Controlla && (result is System.Collections.IDictionary) && ((System.Collections.IDictionary)result).Count == 0)
                Controlla = false;
            if (Controlla == true)
            {

                try
                {
                    string tosave;
                    // With isJson true the file holds JSON, while LeggiDatiDaLocale and the Load
                    // methods parse XML, so those readers cannot parse a file saved this way.
                    if (isJson == false)
                    {
                        tosave = Serialize<T>(result);
                    }
                    else
                    {
                        tosave = SerializeJson(result);
                    }
                    await this.WriteTextFile(folderName, key, tosave);
                    // Runs only after a successful write. The timestamp is DateTime.Now formatted
                    // with the current culture, stored under the same key as the file.
                    CrossSettings.Current.AddOrUpdateValue(key, DateTime.Now.ToString(), null);

                }
                catch
                {
                    //writing error
                }
            }
        }

        /// <summary>
        /// Same pattern in every Load method: the passed result comes back unchanged when the file
        /// is missing (null), unreadable (empty string) or fails to deserialize. Callers therefore
        /// pass an empty instance that serves both as the fallback and as the source of the runtime
        /// type.
        /// </summary>
        public async Task<T> LoadIndexes<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "Indexes");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        public async Task<T> LoadTitoliWatch<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "TitoliWatch");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        public async Task<T> LoadTitoliPF<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "TitoliPF");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        public async Task<T> LoadTitoliPV<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "TitoliPV");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        public async Task<T> LoadPortafogliVirtuali<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "PortafogliVirtuali");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        public async Task<T> LoadTitoliPush<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "TitoliPush");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        public async Task<T> LoadPatrimoni<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "Patrimoni");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        /// <summary>
        /// Reads the file TitoliDayStock, the same name PersistTitoliDayStockPF writes.
        /// </summary>
        public async Task<T> LoadTitoliDayStockPF<T>(T result)
        {
            String data = await this.ReadTextFile(folderName, "TitoliDayStock");
            if (data == null || data == "")
                return result;

            try
            {
                result = (T)this.Deserialize<T>(data, result.GetType());
            }
            catch
            {
                //deserealizzing error
            }
            return result;
        }

        /// <summary>
        /// Persist methods differ from SalvaDatiInLocale: they also write empty collections, store
        /// no settings timestamp and let serialization or write errors reach the caller. A null
        /// data throws in Serialize at obj.GetType(), before the file is touched.
        /// </summary>
        public async Task PersistIndexesWatch<T>(T data) 
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "Indexes", serializedData);
        }

        public async Task PersistTitoliWatch<T>(T data)
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "TitoliWatch", serializedData);
        }

        public async Task PersistTitoliPF<T>(T data)
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "TitoliPF", serializedData);
        }

        public async Task PersistTitoliPV<T>(T data)
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "TitoliPV", serializedData);
        }

        public async Task PersistPortafogliVirtuali<T>(T data)
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "PortafogliVirtuali", serializedData);
        }

        public async Task PersistTitoliPush<T>(T data)
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "TitoliPush", serializedData);
        }

        public async Task PersistPatrimoni<T>(T data)
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "Patrimoni", serializedData);
        }

        public async Task PersistTitoliDayStockPF<T>(T data)
        {
            var serializedData = Serialize(data);
            await WriteTextFile(folderName, "TitoliDayStock", serializedData);
        }

        /// <summary>
        /// Same stream steps as Serialize, but DataContractJsonSerializer writes JSON for the
        /// runtime type of obj.
        /// </summary>
        protected static string SerializeJson(Object obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (StreamReader reader = new StreamReader(memoryStream))
                {

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                    serializer.WriteObject(memoryStream, obj);
                    memoryStream.Position = 0;
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Serializes with the runtime type of obj rather than T, so a derived object is written
        /// under its own contract and Deserialize must be given that same type.
        /// </summary>
        protected static string Serialize<T>(T obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The reader wraps the same memory stream before anything is written, and it only
                // reads once the stream is rewound.
                using (StreamReader reader = new StreamReader(memoryStream))
                {
                    DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
                    serializer.WriteObject(memoryStream, obj);
                    // Without rewinding, the reader would start at the end of the written XML and
                    // return an empty string.
                    memoryStream.Position = 0;
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Gives the same output as the generic overload, since both use obj.GetType().
        /// </summary>
        protected static string Serialize(Object obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (StreamReader reader = new StreamReader(memoryStream))
            {
                DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
                serializer.WriteObject(memoryStream, obj);
                memoryStream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// T is ignored, and toType alone picks the contract. The string is encoded as UTF-8 into a
        /// memory stream and rewound before ReadObject, which throws on malformed or mismatched
        /// XML, so callers wrap it in try.
        /// </summary>
        protected object Deserialize<T>(string xml,Type toType)
        {
            using (Stream stream = new MemoryStream())
            {

                byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                DataContractSerializer deserializer = new DataContractSerializer(toType);
                return deserializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Same steps as Deserialize, with no type parameter.
        /// </summary>
        protected object Deserialize2(string xml, Type toType)
        {
            using (Stream stream = new MemoryStream())
            {

                byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                DataContractSerializer deserializer = new DataContractSerializer(toType);
                return deserializer.ReadObject(stream);
            }
        }


        //Scrittura lettura file

        public async Task WriteTextFile(string folderName, string fileName, string text)
        {

            // OpenIfExists keeps the other files in the folder; ReplaceExisting then empties the
            // target file before the text is written.
            IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);
            IFile file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            try
            {
                await file.WriteAllTextAsync(text);
            }
            catch
            {
                // The file is already emptied, so the caller must learn the write failed.
                throw;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist and an empty string when opening or reading it
        /// throws; the Load methods treat both as nothing stored.
        /// </summary>
        public async Task<string> ReadTextFile(string folderName, string fileName)
        {
              
            bool exist = await this.FileExist(folderName,fileName);

            if (exist == false)
                return null;


            IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
            string text = "";
            try
            {
                IFile file = await folder.GetFileAsync(fileName);
                text = await file.ReadAllTextAsync();
            }
            catch(Exception)
            {
            }

            return text;
        }

        /// <summary>
        /// Checks the folder first, so a missing folder gives false instead of reaching
        /// GetFolderAsync.
        /// </summary>
        public async Task<Boolean> FileExist(string folderName, string fileName)
        {

            Boolean result = false;
            var rootFolder = FileSystem.Current.LocalStorage;

            if (await rootFolder.CheckExistsAsync(folderName) == ExistenceCheckResult.FolderExists)
            {
                var folder = await rootFolder.GetFolderAsync(folderName);
                var fileexist = await folder.CheckExistsAsync(fileName);
                if (fileexist == ExistenceCheckResult.FileExists)
                    result = true;
                else
                    result = false;
            }
            return result;
        }
    }

}
