// Stand-in for the LevelDB binding (DB, Options, CompressionLevel): a key-value store kept as a record log in its folder.
using System;
using System.IO;
using System.Text;

namespace LevelDB
{
    public enum CompressionLevel
    {
        NoCompression,
        SnappyCompression
    }

    public class Options
    {
        public bool CreateIfMissing { get; set; }
        public CompressionLevel CompressionLevel { get; set; }
    }

    /// <summary>
    /// Not LevelDB's on-disk format: the folder holds "records.log", where each Put appends
    /// [int32 key length][key][int32 value length][value] (little-endian lengths, text in the
    /// encoding given). A missing folder is created only with CreateIfMissing.
    /// </summary>
    public class DB : IDisposable
    {
        readonly Encoding encoding;
        BinaryWriter log;

        public DB(Options options, string path, Encoding encoding)
        {
            this.encoding = encoding ?? Encoding.UTF8;
            if (!Directory.Exists(path))
            {
                if (options == null || !options.CreateIfMissing)
                {
                    throw new DirectoryNotFoundException("LevelDB folder does not exist: " + path);
                }
                Directory.CreateDirectory(path);
            }
            log = new BinaryWriter(new FileStream(Path.Combine(path, "records.log"), FileMode.Append, FileAccess.Write, FileShare.Read));
        }

        public void Put(string key, string value)
        {
            if (log == null) throw new ObjectDisposedException("DB");
            byte[] k = encoding.GetBytes(key);
            byte[] v = encoding.GetBytes(value ?? "");
            log.Write(k.Length);
            log.Write(k);
            log.Write(v.Length);
            log.Write(v);
            log.Flush();
        }

        public void Close()
        {
            if (log != null)
            {
                log.Dispose();
                log = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
