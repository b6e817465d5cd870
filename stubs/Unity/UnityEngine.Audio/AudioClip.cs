// Stand-in for UnityEngine.AudioClip: sound data decoded for real from WAV (own PCM reader), Ogg Vorbis (NVorbis) and MP3 (NLayer).
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        Samples source;
        float[] pcm;

        internal AudioClip(string name, Samples source)
        {
            this.name = name ?? "";
            this.source = source;
            loadState = AudioDataLoadState.Loaded;
        }

        public int samples { get { return source.frames; } }
        public int channels { get { return source.channels; } }
        /// <summary>
        /// Unity also exposes the sample rate as the public frequency property; this stub keeps it
        /// only inside Samples.
        /// </summary>
        public float length { get { return source.frequency > 0 ? (float)source.frames / source.frequency : 0f; } }
        public AudioDataLoadState loadState { get; private set; }
        public AudioClipLoadType loadType { get; private set; } = AudioClipLoadType.DecompressOnLoad;

        /// <summary>Copies interleaved samples starting at frame offsetSamples (wrapping round the clip) into data.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || channels == 0) return false;
            float[] all = Decoded();
            if (all.Length == 0) { Array.Clear(data, 0, data.Length); return true; }
            int start = (int)(((long)offsetSamples * channels) % all.Length);
            for (int i = 0; i < data.Length; i++) data[i] = all[(start + i) % all.Length];
            return true;
        }

        /// <summary>
        /// Unlike Unity, which throws an ArgumentException when lengthSamples is 0 or less and a
        /// NullReferenceException for a null name, this stub checks only channels and frequency: a
        /// null name becomes an empty one, a zero length gives a clip with no samples, and a
        /// negative length makes the array allocation throw instead.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0.");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0.");
            AudioClip clip = new AudioClip(name, new Samples(channels, frequency, lengthSamples, null));
            // Unity's AudioClip also has SetData, which this stub lacks, so the samples of a
            // created clip are always all zero.
            clip.pcm = new float[(long)lengthSamples * channels];
            clip.loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
            return clip;
        }

        float[] Decoded()
        {
            if (pcm == null) pcm = source.Decode();
            loadState = AudioDataLoadState.Loaded;
            return pcm;
        }

        /// <summary>
        /// A clip's format (read from the file's header when loaded) and the bytes to decode its
        /// samples from when first asked.
        /// </summary>
        internal sealed class Samples
        {
            internal readonly int channels;
            internal readonly int frequency;
            internal readonly int frames;
            readonly Func<float[]> decode;

            internal Samples(int channels, int frequency, int frames, Func<float[]> decode)
            {
                this.channels = channels;
                this.frequency = frequency;
                this.frames = frames;
                this.decode = decode;
            }

            internal float[] Decode() { return decode != null ? decode() : new float[(long)frames * channels]; }

            /// <summary>Reads the format of WAV, Ogg Vorbis or MP3 bytes (by type, or by the bytes themselves when UNKNOWN); null and a reason when they are none of these.</summary>
            internal static Samples Read(byte[] data, AudioType type, out string error)
            {
                error = null;
                try
                {
                    if (data == null || data.Length == 0) { error = "Empty audio data"; return null; }
                    if (type == AudioType.UNKNOWN) type = Sniff(data);
                    switch (type)
                    {
                        case AudioType.WAV: return Wav.Read(data);
                        case AudioType.OGGVORBIS: return ReadOgg(data);
                        case AudioType.MPEG: return ReadMp3(data);
                    }
                    error = "Unable to determine the audio type of the data";
                }
                catch (Exception e)
                {
                    error = "Error decoding audio: " + e.Message;
                }
                return null;
            }

            static AudioType Sniff(byte[] d)
            {
                if (d.Length >= 12 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F' && d[8] == 'W' && d[9] == 'A' && d[10] == 'V' && d[11] == 'E') return AudioType.WAV;
                if (d.Length >= 4 && d[0] == 'O' && d[1] == 'g' && d[2] == 'g' && d[3] == 'S') return AudioType.OGGVORBIS;
                if (d.Length >= 3 && d[0] == 'I' && d[1] == 'D' && d[2] == '3') return AudioType.MPEG;
                if (d.Length >= 2 && d[0] == 0xFF && (d[1] & 0xE0) == 0xE0) return AudioType.MPEG;
                return AudioType.UNKNOWN;
            }

            static Samples ReadOgg(byte[] data)
            {
                using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(new MemoryStream(data), true))
                {
                    return new Samples(reader.Channels, reader.SampleRate, (int)reader.TotalSamples, () => DecodeOgg(data));
                }
            }

            static float[] DecodeOgg(byte[] data)
            {
                using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(new MemoryStream(data), true))
                {
                    return ReadAll(reader.Channels, (buffer, count) => reader.ReadSamples(buffer, 0, count));
                }
            }

            static Samples ReadMp3(byte[] data)
            {
                using (NLayer.MpegFile reader = new NLayer.MpegFile(new MemoryStream(data)))
                {
                    long frames = reader.Length / sizeof(float) / Math.Max(1, reader.Channels);
                    if (reader.SampleRate <= 0 || reader.Channels <= 0) throw new InvalidDataException("no MPEG audio frames");
                    return new Samples(reader.Channels, reader.SampleRate, (int)frames, () => DecodeMp3(data));
                }
            }

            static float[] DecodeMp3(byte[] data)
            {
                using (NLayer.MpegFile reader = new NLayer.MpegFile(new MemoryStream(data)))
                {
                    return ReadAll(reader.Channels, (buffer, count) => reader.ReadSamples(buffer, 0, count));
                }
            }

            static float[] ReadAll(int channels, Func<float[], int, int> read)
            {
                MemoryStream all = new MemoryStream();
                float[] buffer = new float[4096 * Math.Max(1, channels)];
                byte[] bytes = new byte[buffer.Length * sizeof(float)];
                int count;
                while ((count = read(buffer, buffer.Length)) > 0)
                {
                    Buffer.BlockCopy(buffer, 0, bytes, 0, count * sizeof(float));
                    all.Write(bytes, 0, count * sizeof(float));
                }
                float[] result = new float[all.Length / sizeof(float)];
                Buffer.BlockCopy(all.GetBuffer(), 0, result, 0, result.Length * sizeof(float));
                return result;
            }
        }

        /// <summary>RIFF/WAVE reader: PCM 8/16/24/32-bit and IEEE float 32/64-bit, plain or extensible.</summary>
        static class Wav
        {
            internal static Samples Read(byte[] d)
            {
                if (d.Length < 12 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F' || d[8] != 'W' || d[9] != 'A' || d[10] != 'V' || d[11] != 'E') throw new InvalidDataException("not a RIFF/WAVE file");
                int format = 0, channels = 0, rate = 0, bits = 0, dataStart = -1, dataLength = 0;
                int at = 12;
                while (at + 8 <= d.Length)
                {
                    string id = System.Text.Encoding.ASCII.GetString(d, at, 4);
                    int size = BitConverter.ToInt32(d, at + 4);
                    int body = at + 8;
                    if (id == "fmt " && body + 16 <= d.Length)
                    {
                        format = BitConverter.ToUInt16(d, body);
                        channels = BitConverter.ToUInt16(d, body + 2);
                        rate = BitConverter.ToInt32(d, body + 4);
                        bits = BitConverter.ToUInt16(d, body + 14);
                        if (format == 0xFFFE && size >= 40 && body + 26 <= d.Length) format = BitConverter.ToUInt16(d, body + 24);
                    }
                    else if (id == "data")
                    {
                        dataStart = body;
                        dataLength = size < 0 || body + size > d.Length ? d.Length - body : size;
                        if (format != 0) break;
                    }
                    if (size < 0) break;
                    at = body + size + (size & 1);
                }
                if (channels == 0 || rate == 0 || dataStart < 0) throw new InvalidDataException("WAV file has no fmt or data chunk");
                bool isFloat = format == 3;
                if (!(format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32)) && !(isFloat && (bits == 32 || bits == 64))) throw new InvalidDataException("unsupported WAV encoding " + format + "/" + bits + " bit");
                int bytesPerSample = bits / 8;
                int frames = dataLength / (bytesPerSample * channels);
                return new Samples(channels, rate, frames, () => Decode(d, dataStart, frames * channels, bytesPerSample, isFloat));
            }

            static float[] Decode(byte[] d, int start, int count, int size, bool isFloat)
            {
                float[] result = new float[count];
                for (int i = 0; i < count; i++)
                {
                    int p = start + i * size;
                    switch (size)
                    {
                        case 1: result[i] = (d[p] - 128) / 128f; break;
                        case 2: result[i] = BitConverter.ToInt16(d, p) / 32768f; break;
                        case 3: result[i] = ((d[p] << 8 | d[p + 1] << 16 | d[p + 2] << 24) >> 8) / 8388608f; break;
                        case 4: result[i] = isFloat ? BitConverter.ToSingle(d, p) : BitConverter.ToInt32(d, p) / 2147483648f; break;
                        case 8: result[i] = (float)BitConverter.ToDouble(d, p); break;
                    }
                }
                return result;
            }
        }
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }
}
