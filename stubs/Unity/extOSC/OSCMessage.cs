// Stand-in for extOSC's OSCMessage and OSCValue: an OSC 1.0 message (address and typed values) and its packet encoding.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace extOSC
{
    /// <summary>
    /// Type tag of one OSC argument.
    /// </summary>
    public enum OSCValueType
    {
        Int,
        Float,
        String,
        Blob,
        True,
        False
    }

    /// <summary>
    /// One typed OSC argument.
    /// </summary>
    public class OSCValue
    {
        public OSCValueType Type { get; private set; }
        public object Value { get; private set; }

        OSCValue(OSCValueType type, object value)
        {
            Type = type;
            Value = value;
        }

        public static OSCValue Int(int value) { return new OSCValue(OSCValueType.Int, value); }
        public static OSCValue Float(float value) { return new OSCValue(OSCValueType.Float, value); }
        public static OSCValue String(string value) { return new OSCValue(OSCValueType.String, value ?? ""); }
        public static OSCValue Blob(byte[] value) { return new OSCValue(OSCValueType.Blob, value ?? new byte[0]); }
        public static OSCValue Bool(bool value) { return new OSCValue(value ? OSCValueType.True : OSCValueType.False, value); }
    }

    /// <summary>
    /// An OSC message: an address pattern and its arguments. ToPacket and FromPacket write and read
    /// OSC 1.0 packets (int32, float32, string, blob, plus the T/F tags); FromPacket also opens
    /// "#bundle" packets into their messages.
    /// </summary>
    public class OSCMessage
    {
        public string Address { get; set; }
        public List<OSCValue> Values { get; private set; }

        public OSCMessage(string address)
        {
            Address = address;
            Values = new List<OSCValue>();
        }

        public OSCMessage(string address, params OSCValue[] values) : this(address)
        {
            Values.AddRange(values);
        }

        public void AddValue(OSCValue value)
        {
            Values.Add(value);
        }

        /// <summary>
        /// True when the first argument is a string; it is given out in value.
        /// </summary>
        public bool ToString(out string value)
        {
            if (Values.Count > 0 && Values[0].Type == OSCValueType.String)
            {
                value = (string)Values[0].Value;
                return true;
            }

            value = null;
            return false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Address);
            foreach (OSCValue v in Values)
            {
                sb.Append(' ').Append(v.Value is byte[] b ? "blob[" + b.Length + "]" : Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        public byte[] ToPacket()
        {
            MemoryStream stream = new MemoryStream();
            WriteString(stream, Address);

            StringBuilder tags = new StringBuilder(",");
            foreach (OSCValue v in Values)
            {
                switch (v.Type)
                {
                    case OSCValueType.Int: tags.Append('i'); break;
                    case OSCValueType.Float: tags.Append('f'); break;
                    case OSCValueType.String: tags.Append('s'); break;
                    case OSCValueType.Blob: tags.Append('b'); break;
                    case OSCValueType.True: tags.Append('T'); break;
                    case OSCValueType.False: tags.Append('F'); break;
                }
            }
            WriteString(stream, tags.ToString());

            foreach (OSCValue v in Values)
            {
                switch (v.Type)
                {
                    case OSCValueType.Int: WriteInt(stream, (int)v.Value); break;
                    case OSCValueType.Float: WriteInt(stream, BitConverter.ToInt32(BitConverter.GetBytes((float)v.Value), 0)); break;
                    case OSCValueType.String: WriteString(stream, (string)v.Value); break;
                    case OSCValueType.Blob:
                        byte[] blob = (byte[])v.Value;
                        WriteInt(stream, blob.Length);
                        stream.Write(blob, 0, blob.Length);
                        Pad(stream, blob.Length);
                        break;
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Reads the messages in a packet. A malformed packet throws FormatException.
        /// </summary>
        public static List<OSCMessage> FromPacket(byte[] data, int offset, int length)
        {
            List<OSCMessage> result = new List<OSCMessage>();
            int end = offset + length;
            int pos = offset;
            string address = ReadString(data, ref pos, end);

            // The eight bytes of the bundle's time tag are skipped, and the messages inside the
            // bundle, including those of nested bundles, come back in one flat list. extOSC
            // instead reads a bundle as its own packet that keeps its time tag.
            if (address == "#bundle")
            {
                pos += 8; // time tag
                while (pos < end)
                {
                    int size = ReadInt(data, ref pos, end);
                    if (size < 0 || pos + size > end) throw new FormatException("OSC bundle element overruns the packet");
                    result.AddRange(FromPacket(data, pos, size));
                    pos += size;
                }
                return result;
            }

            OSCMessage message = new OSCMessage(address);
            string tags = pos < end ? ReadString(data, ref pos, end) : ",";
            if (!tags.StartsWith(",")) throw new FormatException("OSC type tags missing");

            for (int i = 1; i < tags.Length; i++)
            {
                switch (tags[i])
                {
                    case 'i': message.AddValue(OSCValue.Int(ReadInt(data, ref pos, end))); break;
                    case 'f': message.AddValue(OSCValue.Float(BitConverter.ToSingle(BitConverter.GetBytes(ReadInt(data, ref pos, end)), 0))); break;
                    case 's': message.AddValue(OSCValue.String(ReadString(data, ref pos, end))); break;
                    case 'b':
                        int size = ReadInt(data, ref pos, end);
                        if (size < 0 || pos + size > end) throw new FormatException("OSC blob overruns the packet");
                        byte[] blob = new byte[size];
                        Array.Copy(data, pos, blob, 0, size);
                        pos += (size + 3) & ~3;
                        message.AddValue(OSCValue.Blob(blob));
                        break;
                    case 'T': message.AddValue(OSCValue.Bool(true)); break;
                    case 'F': message.AddValue(OSCValue.Bool(false)); break;
                    // This stub reads only the i, f, s, b, T and F tags and throws on any other.
                    // extOSC also reads the OSC 1.1 types, such as int64, double, char, colour,
                    // MIDI, nil, impulse, time tag and arrays.
                    default: throw new FormatException("Unsupported OSC type tag '" + tags[i] + "'");
                }
            }
            result.Add(message);
            return result;
        }

        static void WriteString(Stream stream, string s)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(s ?? "");
            stream.Write(bytes, 0, bytes.Length);
            stream.WriteByte(0);
            Pad(stream, bytes.Length + 1);
        }

        static void WriteInt(Stream stream, int value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        static void Pad(Stream stream, int written)
        {
            for (int i = written; i % 4 != 0; i++) stream.WriteByte(0);
        }

        static string ReadString(byte[] data, ref int pos, int end)
        {
            int start = pos;
            while (pos < end && data[pos] != 0) pos++;
            if (pos >= end) throw new FormatException("OSC string is not terminated");
            string s = Encoding.ASCII.GetString(data, start, pos - start);
            pos = start + ((pos - start + 4) & ~3);
            return s;
        }

        static int ReadInt(byte[] data, ref int pos, int end)
        {
            if (pos + 4 > end) throw new FormatException("OSC packet is too short");
            int value = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
            pos += 4;
            return value;
        }
    }
}
