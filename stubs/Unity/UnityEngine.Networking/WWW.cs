// Stand-in for UnityEngine.WWW: the legacy download object, a GET over the UnityWebRequest stand-in that a coroutine can yield on.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public override bool keepWaiting { get { return !request.isDone; } }
        public bool isDone { get { return request.isDone; } }
        public float progress { get { return Math.Max(0f, request.downloadProgress); } }
        public int bytesDownloaded { get { return (int)request.downloaded; } }
        public string error { get { return request.error; } }
        public byte[] bytes { get { return request.isDone ? request.downloadHandler.data ?? new byte[0] : new byte[0]; } }
        public string text { get { return request.isDone ? request.downloadHandler.text ?? "" : ""; } }

        /// <summary>A new texture holding the downloaded image (Texture2D.LoadImage).</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            byte[] data = bytes;
            if (data.Length > 0) texture.LoadImage(data);
        }

        public void Dispose() { request.Dispose(); }
    }
}
