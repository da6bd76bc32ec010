/*
 * Caches objects as serialized text files in a local storage folder named CloudCache and tracks
 * their freshness in app settings. SalvaDatiInLocale serializes to DataContract XML or JSON,
 * writes the file and then stores the save time under the same key. LeggiDatiDaLocale reads the
 * file back and deserializes it. DatiLocaliScaduti judges staleness from a stored version and from
 * the save time plus a duration string that CalcolaFineCaching parses. The file name and the
 * settings key are the same string, which lets PulisciDatiLocale delete a file together with its
 * settings entries.
 */
using PCLStorage;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using vStock.Common;
using vStock.Common.Services;

namespace vStock.Droid.Services
{
    public class LocalStorageService : ILocalStorageService
    {
        public LocalStorageService()
        {
        }

        string _cacheFolderName = "CloudCache"; // Nome della cartella per la chache cloud
        string _imageFolderName = "Images"; // Nome della cartella per le immagini in chache
        /// <summary>
        /// PulisciDatiLocale deletes files only when the folder holds more than twice this value,
        /// that is more than 60 files.
        /// </summary>
        int _maxCacheFiles = 30; // Numero massimo di file permessi
        /// <summary>
        /// Sempre is the only mode in which saved times are checked. With Mai, reads return
        /// default(T). With SeErrore, DatiLocaliScaduti always reports stale.
        /// </summary>
        TipoCacheCloudEnum _attivaCacheCloud  = TipoCacheCloudEnum.Sempre;
        BatchCodeEnum _batchCode = BatchCodeEnum.Cloud;

        private enum TipoCacheCloudEnum
        {
            Mai, 
            Sempre, 
            SeErrore
        }

        private enum BatchCodeEnum
        {
            App,
            Cloud,
            None
        }

        // Calcola se i dati locali sono scaduti
        protected bool DatiLocaliScaduti(FunzioneApp funz, string key)
        {
            // Multiplier 1 applies the duration string as written.
            return DatiLocaliScaduti(funz, key, 1);
        }

        // Calcola se i dati locali sono scaduti
        protected bool DatiLocaliScaduti(FunzioneApp funz, string key, int moltiplicatoreTempo)
        {
            // Both Mai and SeErrore reach this branch.
            if (_attivaCacheCloud != TipoCacheCloudEnum.Sempre) // Se non cache - ritorno scaduto
            {
                return true;
            }

            // Verifico se ha una differente DataVersion
            if (int.Parse(funz.DataVersion) > 0)
            {
                // key + "Version" holds the version of the saved data and defaults to 0. With
                // DataVersion "3" and a stored 2, the data is stale. A non-numeric DataVersion
                // makes int.Parse throw here, outside the try below.
                int versioneFunzioneApp = CrossSettings.Current.GetValueOrDefault(key + "Version", 0);
                if (versioneFunzioneApp < int.Parse(funz.DataVersion))
                {
                    // Il DataVersion ha cambiato --> ricarico i dati
                    return true;
                }
            }

            // Verifico la data in cui i dati sono stati caricati
            bool scaduto = true;
            DateTime dataOraCaricamento = DateTime.MinValue;
            // SalvaDatiInLocale stores this value with DateTime.Now.ToString(), and
            // Convert.ToDateTime parses it back; both use the current culture.
            string dataOraCaricamentoStr = CrossSettings.Current.GetValueOrDefault(key, "");
            if (dataOraCaricamentoStr != "")
            {
                try
                {
                    dataOraCaricamento = Convert.ToDateTime(dataOraCaricamentoStr);
                    // A duration with no expiry ("", "0" or "N/D") gives null and leaves the data
                    // stale. Any parse error is swallowed and gives the same result.
                    DateTime? dataFineConCaching = CalcolaFineCaching(funz.DurataCaching, moltiplicatoreTempo, dataOraCaricamento);
                    if (dataFineConCaching != null)
                    {
                        // Data is fresh only while now is before the end time. For example, data
                        // saved at 10:00 with "2H" and multiplier 1 stays fresh until 12:00.
                        if (DateTime.Now.CompareTo(dataFineConCaching) < 0)
                        {
                            scaduto = false;
                        }
                    }
                }
                catch
                {

                }
            }
            return scaduto;
        }


        // Legge dati da locale
        public async Task<T> LeggiDatiDaLocale<T>(string key, T result, FunzioneApp funz)
        {
            // The format defaults to XML.
            return await LeggiDatiDaLocale<T>(key, result, funz, false);
        }

        // Legge dati da locale
        public async Task<T> LeggiDatiDaLocale<T>(string key, T result, FunzioneApp funz, bool isJson)
        {
            // Unlike a missing file, this case returns default(T), not the passed-in result.
            if (_attivaCacheCloud == TipoCacheCloudEnum.Mai) // Se non cache - ritorno vuoto
            {
                return default(T);
            }

            int moltiplicatoreTempo = funz.MinDataCaching;

            try
            {
                // The file is read whatever its age; only DatiLocaliScaduti decides freshness.
                bool fileEsistente = await FileExist(_cacheFolderName, key);
                if (fileEsistente)
                {
                    string testoDaLocale = await ReadTextFile(_cacheFolderName, key);
                    if (isJson) // Json
                    {
                        // result supplies the runtime type to deserialize into. If result is null,
                        // GetType throws, the catch swallows the error and null comes back.
                        result = (T)DeserializeJson(testoDaLocale, result.GetType());
                    }
                    else // Xml
                    {
                        result = (T)Deserialize(testoDaLocale, result.GetType());
                    }
                }
            }
            catch (Exception e)
            {
            }

            // A missing file or any read or parse failure returns the passed-in result unchanged,
            // so that result works as the fallback value.
            return result;
        }

        // Salva dati da locale
        public async Task SalvaDatiInLocale<T>(string key, T result, FunzioneApp funz)
        {
            // The format defaults to XML.
            await SalvaDatiInLocale<T>(key, result, funz, false);
        }

        // Salva dati da locale
        public async Task SalvaDatiInLocale<T>(string key, T result, FunzioneApp funz, bool isJson)
        {
            // Null results and empty lists or dictionaries are not written. Instead, the key's
            // save time is removed, so the next staleness check reports stale.
            bool salva = true;
            if (result == null)
            {
                salva = false;
            }

            if (result != null && result is System.Collections.IList)
            {
                System.Collections.IList list = (System.Collections.IList)result;
                if (list.Count == 0)
                {
                    salva = false;
                }
            }

            if (result != null && result is System.Collections.IDictionary)
            {
                System.Collections.IDictionary dictionary = (System.Collections.IDictionary)result;
                if (dictionary.Count == 0)
                {
                    salva = false;
                }
            }

            if (salva)
            {
                try
                {
                    string testoDaSalvare;
                    if (isJson) // Json
                    {
                        testoDaSalvare = SerializeJson(result);
                    }
                    else // Xml
                    {
                        testoDaSalvare = Serialize(result);
                    }
                    // The save time is recorded only after the write succeeds. A failure in either
                    // step is swallowed and leaves the earlier time in place.
                    await WriteTextFile(_cacheFolderName, key, testoDaSalvare);
                    CrossSettings.Current.AddOrUpdateValue(key, DateTime.Now.ToString());
                }
                catch
                {

                }
            }
            else
            {
                // Only the save time is removed. An older cache file stays on disk and
                // LeggiDatiDaLocale can still read it.
                InvalidaDati(key);
            }

        }


        /// <summary>
        /// Without a save time, DatiLocaliScaduti returns true for this key.
        /// </summary>
        protected void InvalidaDati(string key)
        {
            try
            {
                CrossSettings.Current.Remove(key);
            }
            catch
            {

            }
        }


        // =================================================
        // Funzioni di utilità native
        // =================================================

        // Calcola fine caching
        protected DateTime? CalcolaFineCaching(string durataCaching, int moltiplicatore, DateTime dateDa)
        {
            // The format is a number followed by one unit letter (S, M, H or D), in any case. For
            // example, "15m" with multiplier 2 adds 30 minutes. A null string throws here.
            durataCaching = durataCaching.ToUpper();
            if (durataCaching == "" || durataCaching == "0" || durataCaching == "N/D")
            {
                return null;
            }

            // A string without a leading number, such as "H", makes int.Parse throw;
            // DatiLocaliScaduti catches that and treats the data as stale.
            int durataValue = int.Parse(durataCaching.Substring(0, durataCaching.Length - 1));
            string durataTipo = durataCaching.Substring(durataCaching.Length - 1);

            switch (durataTipo)
            {
                case "S":
                    dateDa = dateDa.AddSeconds(durataValue * moltiplicatore);
                    break;
                case "M":
                    dateDa = dateDa.AddMinutes(durataValue * moltiplicatore);
                    break;
                case "H":
                    dateDa = dateDa.AddHours(durataValue * moltiplicatore);
                    break;
                case "D":
                    dateDa = dateDa.AddDays(durataValue * moltiplicatore);
                    break;
            }
            // An unknown unit letter leaves the date unchanged, so the data expires at its own
            // save time.
            return dateDa;
        }

        // Pulisce dati da locale
        protected async Task PulisciDatiLocale(string key)
        {
            var documentsPath = FileSystem.Current.LocalStorage;
            IFolder rootFolder = await documentsPath.GetFolderAsync(_cacheFolderName);

            IList<IFile> files = await rootFolder.GetFilesAsync();
            // When there are more than 60 files, every file whose name contains key, ignoring
            // case, is deleted together with its save-time and version settings.
            if (files.Count > _maxCacheFiles * 2)
            {
                foreach (IFile file in files)
                {
                    if (file.Name.ToLower().Contains(key.ToLower()))
                    {
                        // File names also serve as settings keys, which is why the entries are
                        // looked up by file.Name.
                        string dataOraCaricamentoStr = CrossSettings.Current.GetValueOrDefault(file.Name, "");
                        if (dataOraCaricamentoStr != "")
                        {
                            CrossSettings.Current.Remove(file.Name);
                        }
                        string dataOraVersionStr = CrossSettings.Current.GetValueOrDefault(file.Name + "Version", "");
                        if (dataOraVersionStr != "")
                        {
                            CrossSettings.Current.Remove(file.Name + "Version");
                        }

                        await file.DeleteAsync();
                    }
                }
            }
        }


        // =================================================
        // Funzioni di Serializzazione Nativa
        // =================================================

        // Serialize a Json
        public string SerializeJson(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamReader sr = new StreamReader(ms))
                {
                    // The reader wraps the same stream. After WriteObject, the position is rewound
                    // to 0 so the whole serialized text is read back. obj must not be null,
                    // because its runtime type chooses the contract.
                    var serializer = new DataContractJsonSerializer(obj.GetType());
                    serializer.WriteObject(ms, obj);
                    ms.Position = 0;
                    return sr.ReadToEnd();
                }
            }
        }

        // Serialize a Xml
        public string Serialize(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamReader sr = new StreamReader(ms))
                {
                    // This is the same write-rewind-read pattern as SerializeJson, using the XML
                    // DataContractSerializer.
                    var serializer = new DataContractSerializer(obj.GetType());
                    serializer.WriteObject(ms, obj);
                    ms.Position = 0;
                    return sr.ReadToEnd();
                }
            }
        }

        // Deserialize Xml
        public object Deserialize(string xml, Type toType)
        {
            using (Stream stream = new MemoryStream())
            {
                // The text is encoded as UTF-8 and rewound so the serializer reads from the start.
                // toType must match the type that was used when saving.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                var deserializer = new DataContractSerializer(toType);
                return deserializer.ReadObject(stream);
            }
        }

        // Deserialize Json
        public object DeserializeJson(string json, Type toType)
        {
            using (Stream stream = new MemoryStream())
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;
                var deserializer = new DataContractJsonSerializer(toType);
                return deserializer.ReadObject(stream);
            }
        }

        // =================================================
        // Funzioni di Accesso a File
        // =================================================

        // Salva su file
        public async Task WriteTextFile(string folderName, string fileName, string text)
        {
            // A folder name containing "@imagefolder" in any case is redirected to the Images
            // folder. ReadTextFile and FileExist do no such mapping.
            if (folderName.ToLower().Contains("@imagefolder"))
            {
                folderName = _imageFolderName;
            }
            var documentsPath = FileSystem.Current.LocalStorage;

            // OpenIfExists creates the folder on first use and reuses it afterwards.
            // ReplaceExisting overwrites any earlier file with the same name.
            IFolder rootFolder = await documentsPath.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);
            IFile file = await rootFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

            await file.WriteAllTextAsync(text);
        }

        // Legge il contenuto di un file
        public async Task<string> ReadTextFile(string folderName, string fileName)
        {
            var documentsPath = FileSystem.Current.LocalStorage;
            // The folder and file are assumed to exist; LeggiDatiDaLocale checks with FileExist
            // before calling this.
            IFolder rootFolder = await documentsPath.GetFolderAsync(folderName);
            IFile file = await rootFolder.GetFileAsync(fileName);
            return await file.ReadAllTextAsync();
        }

        // Verifica se un file esiste
        public async Task<bool> FileExist(string folderName, string fileName)
        {
            bool result = false;

            var rootFolder = FileSystem.Current.LocalStorage;
            // The folder is checked first because the file lookup needs the folder object.
            ExistenceCheckResult folderexist = await rootFolder.CheckExistsAsync(folderName);
            if (folderexist == ExistenceCheckResult.FolderExists)
            {
                IFolder folder = await rootFolder.GetFolderAsync(folderName);
                ExistenceCheckResult fileExist = await folder.CheckExistsAsync(fileName);
                // An entry with the given name that is a folder counts as not existing.
                result = fileExist == ExistenceCheckResult.FileExists;
            }

            return result;
        }
    }
}
