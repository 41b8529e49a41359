/*
 * Loads content assets from a loose content directory when it exists, and otherwise from a ZIP
 * named after that directory with an .xnbz extension. The archive is opened lazily, kept open for
 * later loads and closed by Unload. The first archive entry whose path matches any platform folder
 * is returned, and anything unmatched goes to the base loader.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace thaums
{
    class PackedContentManager : ContentManager
    {
        private readonly string[] platformPaths;
        private ZipArchive archive;
        public PackedContentManager(IServiceProvider serviceProvider, params string[] platformPaths)
            : base(serviceProvider)
        {
            this.platformPaths = platformPaths;
        }

        protected override Stream OpenStream(string assetName)
        {
            // Checked on every call, so a loose directory always takes priority over the archive.
            if (Directory.Exists(RootDirectory))
            {
                return base.OpenStream(assetName);
            }
            else
            {
                // assume ZIP file

                if (archive == null)
                {
                    // Opened once and kept open because entry streams returned by OpenStream read
                    // from it; only Unload disposes it.
                    archive = new ZipArchive(new FileStream(RootDirectory + ".xnbz", FileMode.Open, FileAccess.Read, FileShare.Read, 4096, false), ZipArchiveMode.Read, false);
                }
                foreach (var entry in archive.Entries)
                {
                    foreach (var platformPath in platformPaths)
                    {
                        // Example: platform "DesktopGL" and asset "Fonts/Choco72" match
                        // "DesktopGL/Fonts/Choco72.xnb". The comparison is exact and
                        // case-sensitive, with forward slashes.
                        if (entry.FullName == $"{platformPath}/{assetName}.xnb")
                        {
                            return entry.Open();
                        }
                    }
                }

                return base.OpenStream(assetName);
            }
        }

        public override void Unload()
        {
            base.Unload();
            archive?.Dispose();
            // Cleared so that the next OpenStream reopens the archive.
            archive = null;
        }
    }
}
