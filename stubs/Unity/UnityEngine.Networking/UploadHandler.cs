// Stand-in for UnityEngine.Networking.UploadHandler, UploadHandlerRaw and CertificateHandler: a request's body and its certificate check.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal UploadHandler(byte[] data) { this.data = data; }

        public byte[] data { get; }
        public string contentType { get; set; }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data) { }
    }

    /// <summary>When a request carries one, the server's certificate is accepted only if ValidateCertificate says so.</summary>
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return false; }
        internal bool Validate(byte[] certificateData) { return ValidateCertificate(certificateData); }
        public void Dispose() { }
    }
}
