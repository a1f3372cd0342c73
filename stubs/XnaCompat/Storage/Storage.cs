// Replaces XNA 3.1's Microsoft.Xna.Framework.Storage (StorageDevice, StorageContainer): a small real
// replacement on the local disk. The one device is the user's data directory
// (Environment.SpecialFolder.LocalApplicationData: $XDG_DATA_HOME, else ~/.local/share); a container
// is the folder named after the title in it, created when it is opened.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        /// <summary>The local disk stays connected.</summary>
        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), titleName);
            Directory.CreateDirectory(folder);
            return new StorageContainer(folder);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        /// <summary>The container's folder: the title's files go in it.</summary>
        public string Path { get { return path; } }

        /// <summary>The program's own folder.</summary>
        public static string TitleLocation { get { return AppContext.BaseDirectory; } }

        /// <summary>The files are written when their streams close: nothing is left to release.</summary>
        public void Dispose()
        {
        }
    }
}
