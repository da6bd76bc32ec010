// Stand-in for PCLStorage: only the members the project calls, over real files under the folder
// named by VSTOCK_DATA (default ~/.vstock).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task DeleteAsync();
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string name, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string name, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    public static class FileExtensions
    {
        /// <summary>
        /// Reads synchronously, so a missing file throws at the call, before any task exists.
        /// PCLStorage's asynchronous read would fault the returned task instead.
        /// </summary>
        public static Task<string> ReadAllTextAsync(this IFile file) => Task.FromResult(File.ReadAllText(file.Path));
        public static Task WriteAllTextAsync(this IFile file, string contents)
        {
            File.WriteAllText(file.Path, contents ?? "");
            return Task.CompletedTask;
        }
    }

    class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("VSTOCK_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vstock");
                Directory.CreateDirectory(dir);
                return new DiskFolder(dir);
            }
        }
    }

    class DiskFile : IFile
    {
        public DiskFile(string path) { Path = path; }
        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }
        public Task DeleteAsync()
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }

    class DiskFolder : IFolder
    {
        public DiskFolder(string path) { Path = path; }
        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }
        string Child(string name) => System.IO.Path.Combine(Path, name);

        /// <summary>
        /// Ignores the option and always opens or makes the folder. PCLStorage picks a new name for
        /// GenerateUniqueName and throws for FailIfExists when the folder exists.
        /// </summary>
        public Task<IFolder> CreateFolderAsync(string name, CreationCollisionOption option)
        {
            Directory.CreateDirectory(Child(name));
            return Task.FromResult<IFolder>(new DiskFolder(Child(name)));
        }

        public Task<IFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            // FailIfExists and GenerateUniqueName open an existing file just as OpenIfExists does,
            // where PCLStorage would throw or pick a new name.
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(Child(name)))
                File.WriteAllText(Child(name), "");
            return Task.FromResult<IFile>(new DiskFile(Child(name)));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            if (!Directory.Exists(Child(name)))
                throw new DirectoryNotFoundException(Child(name));
            return Task.FromResult<IFolder>(new DiskFolder(Child(name)));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            if (!File.Exists(Child(name)))
                throw new FileNotFoundException(Child(name));
            return Task.FromResult<IFile>(new DiskFile(Child(name)));
        }

        public Task<IList<IFile>> GetFilesAsync() =>
            Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new DiskFile(f)).ToList());

        public Task<ExistenceCheckResult> CheckExistsAsync(string name) =>
            Task.FromResult(File.Exists(Child(name)) ? ExistenceCheckResult.FileExists
                : Directory.Exists(Child(name)) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
    }
}
