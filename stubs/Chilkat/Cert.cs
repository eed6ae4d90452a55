// Stand-in for Chilkat.Cert: an X.509 certificate with an optional private key, on BouncyCastle.
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.X509;

namespace Chilkat
{
    public class Cert
    {
        private X509Certificate cert;
        private PrivateKey key;

        /// <summary>Loads a DER or PEM certificate file.</summary>
        public bool LoadFromFile(string path)
        {
            try { return Load(File.ReadAllBytes(path)); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
        }

        /// <summary>Loads base64 of the certificate: of its DER, or of its PEM or base64-DER text.</summary>
        public bool LoadFromBase64(string encodedCert)
        {
            try { return Load(Convert.FromBase64String(encodedCert ?? "")); }
            catch (FormatException) { return false; }
        }

        private bool Load(byte[] data)
        {
            try
            {
                var text = data.Length > 0 && data[0] != 0x30 ? Encoding.ASCII.GetString(data) : null;
                if (text != null && !text.Contains("-----BEGIN")) data = Convert.FromBase64String(text.Trim());
                cert = new X509CertificateParser().ReadCertificate(data);
            }
            catch (Exception e) when (e is FormatException || e is IOException || e is ArgumentException
                                      || e is Org.BouncyCastle.Security.Certificates.CertificateException) { cert = null; }
            return cert != null;
        }

        /// <summary>Attaches the private key; false when it does not belong to the certificate.</summary>
        public bool SetPrivateKey(PrivateKey privKey)
        {
            if (cert == null || privKey?.Public == null || !cert.GetPublicKey().Equals(privKey.Public)) return false;
            key = privKey;
            return true;
        }

        public string ExportCertPem()
        {
            if (cert == null) return null;
            var w = new StringWriter();
            new PemWriter(w).WriteObject(cert);
            return w.ToString();
        }

        public bool ExportCertPemFile(string path)
        {
            var pem = ExportCertPem();
            if (pem == null) return false;
            try { File.WriteAllText(path, pem); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
            return true;
        }

        public string GetPrivateKeyPem() => key?.GetPem();
    }
}
