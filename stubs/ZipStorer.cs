// Stand-in for the outside ZipStorer class, which no registry here serves: only the members that
// download_spots calls, handing on to the framework's System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace wsprlinux
{
    public class ZipStorer : IDisposable
    {
        ZipArchive archive;

        public struct ZipFileEntry
        {
            internal ZipArchiveEntry entry;
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            Stream s = new FileStream(filename, FileMode.Open, access);
            return new ZipStorer { archive = new ZipArchive(s, ZipArchiveMode.Read) };
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> list = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry e in archive.Entries)
                list.Add(new ZipFileEntry { entry = e });
            return list;
        }

        public bool ExtractFile(ZipFileEntry zfe, string filename)
        {
            using (Stream src = zfe.entry.Open())
            using (FileStream dst = File.Create(filename))
                src.CopyTo(dst);
            // This stub always returns true once the copy ends, while the outside class returns
            // false for an entry stored with a compression method it cannot handle.
            return true;
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
