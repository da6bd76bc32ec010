/*
 * Reads and writes app data in local storage by key, and plain text files by folder and file name.
 */
using System;
using System.Threading.Tasks;

namespace vStock.Common.Services
{
    public interface ILocalStorageService
    {

        /// <summary>
        /// Each overload takes a FunzioneApp value along with the key; the shorter overloads leave
        /// out isJson.
        /// </summary>
        Task<T> LeggiDatiDaLocale<T>(String key, T result, FunzioneApp funz, bool isJson);
        Task<T> LeggiDatiDaLocale<T>(String key, T result, FunzioneApp funz);

        Task SalvaDatiInLocale<T>(String key, T result, FunzioneApp funz, bool isJson);
        Task SalvaDatiInLocale<T>(String key, T result, FunzioneApp funz);

        Task WriteTextFile(String folderName, String fileName, String text);

        Task<String> ReadTextFile(String folderName, String fileName);

        /// <summary>
        /// Checks whether the folder and file pair exists, which a caller can do before
        /// ReadTextFile.
        /// </summary>
        Task<bool> FileExist(String folderName, String fileName);

    }
}
