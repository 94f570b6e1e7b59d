/*
 * Reads named entries from one pack file, indexing names to offsets lazily as it scans, and
 * follows entries whose content redirects to another name. Each record is a one-byte name length,
 * that many ASCII name bytes, a BinaryReader Int32 data length, then the data; GetFile seeks to an
 * indexed entry or scans from the start until the name turns up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NFSSABooster
{
    class PackReader : IDisposable
    {
        private class CacheEntry
        {
            /// <summary>
            /// Offset of the data, just past the length field, and its byte count.
            /// </summary>
            public long Position;
            public int Length;
        }

        private FileStream stream;
        private BinaryReader reader;
        private Dictionary<string, CacheEntry> cache;

        public PackReader(string filename)
        {
            stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            reader = new BinaryReader(stream);
            cache = new Dictionary<string, CacheEntry>();
        }

        public void Dispose()
        {
            reader.Close();
            reader.Dispose();
            stream.Close();
            stream.Dispose();
            cache.Clear();
            cache = null;
        }

        public byte[] GetFile(string filename, string redirectedfile)
        {
            if (cache.ContainsKey(filename))
            {
                CacheEntry ent = cache[filename];
                // Adds redirectedfile as an alias for this entry only when that name has no entry
                // of its own yet.
                if ((redirectedfile != null) && (!cache.ContainsKey(redirectedfile))) cache.Add(redirectedfile, ent);
                stream.Position = ent.Position;
                byte[] result = reader.ReadBytes(ent.Length);
                string redirectedto = Encoding.ASCII.GetString(result);
                // Content starting with REDIRECTTO: names another entry; the 11-character prefix
                // is cut off and the lookup repeats on the rest, passing this name along.
                if (redirectedto.StartsWith("REDIRECTTO:"))
                {
                    return GetFile(redirectedto.Substring(11), filename);
                }
                return result;
            }
            else
            {
                // If the stream sits at its end, as after a scan that found nothing, an unindexed
                // name returns null without scanning again.
                if (stream.Position == stream.Length) return null;
                stream.Position = 0;
                while (stream.Position != stream.Length)
                {
                    int nameLength = reader.ReadByte();
                    string name = Encoding.ASCII.GetString(reader.ReadBytes(nameLength));
                    int fileLength = reader.ReadInt32();
                    // Every record passed is indexed, the first occurrence of a name winning, so
                    // later lookups seek directly.
                    if (!cache.ContainsKey(name)) cache.Add(name, new CacheEntry() { Position = stream.Position, Length = fileLength });
                    if (name == filename)
                    {
                        byte[] result = reader.ReadBytes(fileLength);
                        string redirectedto = Encoding.ASCII.GetString(result);
                        if (redirectedto.StartsWith("REDIRECTTO:"))
                        {
                            return GetFile(redirectedto.Substring(11), filename);
                        }
                        return result;
                    }
                    stream.Position += fileLength;
                }

                return null;
            }
        }

        public byte[] GetFile(string filename)
        {
            return GetFile(filename, null);
        }
    }
}
