/*
 * Chooses the directory layout by operating system: Windows gets a provider built with the given
 * base number, and any other platform gets the executable-relative layout.
 */
using System;
using System.Runtime.InteropServices;
using TextSearch.Server;

namespace TextSearch.Console.DirectoryProvider
{
    interface IDirectoryProviderFactory
    {
        ITextSearchDirectoryProvider CreateDirectoryProvider(int baseNumber);
    }

    class DirectoryProviderFactory : IDirectoryProviderFactory
    {
        public ITextSearchDirectoryProvider CreateDirectoryProvider(int baseNumber)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return new WinDirectoryProvider(baseNumber);

            return new CurrentBaseDirectoryProvider();
        }
    }
}
