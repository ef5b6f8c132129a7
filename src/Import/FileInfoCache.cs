using System;
using System.Collections.Generic;
using System.IO;

namespace PRITAVIO.Import
{
    /// <summary>
    /// Keeps what parse made of each file, by path, and parses the file again once its write time
    /// or length changes. A missing file gives default(T).
    /// </summary>
    public class FileInfoCache<T>
    {
        class Entry
        {
            public DateTime Time;
            public long Length;
            public T Value;
        }

        Func<string, T> parse;
        Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        public FileInfoCache(Func<string, T> parse)
        {
            this.parse = parse;
        }

        public T Lookup(string path)
        {
            FileInfo info = new FileInfo(path);
            if (!info.Exists)
                return default(T);
            Entry entry;
            if (!entries.TryGetValue(path, out entry) || entry.Time != info.LastWriteTimeUtc || entry.Length != info.Length)
            {
                entry = new Entry();
                entry.Time = info.LastWriteTimeUtc;
                entry.Length = info.Length;
                entry.Value = parse(path);
                entries[path] = entry;
            }
            return entry.Value;
        }
    }
}
