// Stand-in for UnityEngine.WWWForm: form fields for a POST, sent urlencoded, or as multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly List<string> fileNames = new List<string>();
        readonly List<string> types = new List<string>();
        readonly string boundary;
        bool containsFiles;

        public WWWForm()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            System.Random random = new System.Random();
            char[] b = new char[40];
            for (int i = 0; i < b.Length; i++) b[i] = chars[random.Next(chars.Length)];
            boundary = new string(b);
        }

        public void AddField(string fieldName, string value) { Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, "text/plain; charset=\"utf-8\""); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            containsFiles = true;
            Add(fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
        }

        void Add(string fieldName, byte[] value, string fileName, string type)
        {
            names.Add(fieldName);
            values.Add(value);
            fileNames.Add(fileName);
            types.Add(type);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = containsFiles ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream body = new MemoryStream();
                if (containsFiles)
                {
                    for (int i = 0; i < names.Count; i++)
                    {
                        Write(body, "--" + boundary + "\r\n");
                        Write(body, "Content-Type: " + types[i] + "\r\n");
                        Write(body, "Content-disposition: form-data; name=\"" + names[i] + "\"");
                        if (fileNames[i] != null) Write(body, "; filename=\"" + fileNames[i] + "\"");
                        Write(body, "\r\n\r\n");
                        body.Write(values[i], 0, values[i].Length);
                        Write(body, "\r\n");
                    }
                    Write(body, "--" + boundary + "--");
                }
                else
                {
                    for (int i = 0; i < names.Count; i++)
                    {
                        if (i > 0) Write(body, "&");
                        Write(body, WebUtility.UrlEncode(names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(values[i])));
                    }
                }
                return body.ToArray();
            }
        }

        static void Write(MemoryStream s, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
