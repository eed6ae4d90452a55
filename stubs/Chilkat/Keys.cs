// Stand-in for Chilkat.PrivateKey, Ecc, Prng, BinData and StringBuilder: EC keys (PEM, JWK) on BouncyCastle.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;

namespace Chilkat
{
    public class PrivateKey
    {
        internal ECPrivateKeyParameters Key;
        internal ECPublicKeyParameters Public;

        internal void Set(ECPrivateKeyParameters key)
        {
            Key = key;
            var q = key.Parameters.G.Multiply(key.D).Normalize();
            Public = key.PublicKeyParamSet != null
                ? new ECPublicKeyParameters("EC", q, key.PublicKeyParamSet)
                : new ECPublicKeyParameters("EC", q, key.Parameters);
        }

        /// <summary>Loads PEM text (EC PRIVATE KEY or PRIVATE KEY).</summary>
        public bool LoadPem(string pemText)
        {
            try
            {
                var o = new PemReader(new StringReader(pemText ?? "")).ReadObject();
                var k = (o as AsymmetricCipherKeyPair)?.Private ?? o as AsymmetricKeyParameter;
                if (!(k is ECPrivateKeyParameters ec)) return false;
                Set(ec);
                return true;
            }
            catch (IOException) { return false; }
        }

        /// <summary>Loads an EC JWK: {"kty":"EC","crv":...,"d":...}.</summary>
        public bool LoadJwk(string jwkJson)
        {
            try
            {
                var j = JObject.Parse(jwkJson);
                var oid = ECNamedCurveTable.GetOid((string)j["crv"]);
                if ((string)j["kty"] != "EC" || oid == null) return false;
                Set(new ECPrivateKeyParameters("EC", new BigInteger(1, UrlBase64((string)j["d"])), oid));
                return true;
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is ArgumentException || e is FormatException) { return false; }
        }

        public string GetJwk()
        {
            if (Key == null) return null;
            int n = (Key.Parameters.Curve.FieldSize + 7) / 8;
            return new JObject
            {
                ["kty"] = "EC",
                ["crv"] = ECNamedCurveTable.GetName(Key.PublicKeyParamSet),
                ["x"] = UrlBase64(Public.Q.AffineXCoord.GetEncoded()),
                ["y"] = UrlBase64(Public.Q.AffineYCoord.GetEncoded()),
                ["d"] = UrlBase64(BigIntegers.AsUnsignedByteArray(n, Key.D))
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>Loads a key given as JWK, PEM or DER (PKCS#8); the password is for encrypted forms, which are not used here.</summary>
        public bool LoadAnyFormat(BinData keyData, string password)
        {
            // The password is never read, so an encrypted key cannot load. Only EC keys are kept,
            // so an RSA key gives false here, while Chilkat's LoadAnyFormat decrypts with the
            // password and loads RSA keys too.
            var bytes = keyData.Data.ToArray();
            var text = Encoding.UTF8.GetString(bytes).Trim();
            if (text.StartsWith("{")) return LoadJwk(text);
            if (text.Contains("-----BEGIN")) return LoadPem(text);
            try
            {
                if (!(PrivateKeyFactory.CreateKey(bytes) is ECPrivateKeyParameters ec)) return false;
                Set(ec);
                return true;
            }
            catch (Exception e) when (e is ArgumentException || e is IOException || e is InvalidCastException) { return false; }
        }

        internal string GetPem()
        {
            var w = new StringWriter();
            new PemWriter(w).WriteObject(Key);
            return w.ToString();
        }

        private static string UrlBase64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] UrlBase64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }

    public class Prng
    {
        internal readonly SecureRandom Random = new SecureRandom();
    }

    public class Ecc
    {
        public bool LastMethodSuccess { get; private set; }

        /// <summary>New key on a named curve such as "secp256k1".</summary>
        public PrivateKey GenEccKey(string curveName, Prng prng)
        {
            var oid = ECNamedCurveTable.GetOid(curveName);
            LastMethodSuccess = oid != null;
            if (oid == null) return null;
            var gen = new ECKeyPairGenerator("EC");
            gen.Init(new ECKeyGenerationParameters(oid, prng.Random));
            var key = new PrivateKey();
            key.Set((ECPrivateKeyParameters)gen.GenerateKeyPair().Private);
            return key;
        }
    }

    public class BinData
    {
        internal MemoryStream Data = new MemoryStream();

        public bool LoadBinary(byte[] data)
        {
            Data = new MemoryStream();
            Data.Write(data, 0, data.Length);
            return true;
        }

        public bool AppendString(string s, string charset)
        {
            var b = Encoding.GetEncoding(charset).GetBytes(s);
            Data.Write(b, 0, b.Length);
            return true;
        }

        /// <summary>The bytes as "base64" or "hex" text.</summary>
        public string GetEncoded(string encoding)
        {
            var b = Data.ToArray();
            switch (encoding.ToLowerInvariant())
            {
                case "base64": return Convert.ToBase64String(b);
                case "hex": return Hex.ToHexString(b).ToUpperInvariant();
                // Only "base64" and upper-case "hex" are known, and any other name gives null
                // here, while Chilkat's BinData also accepts other encodings such as "base64url".
                default: return null;
            }
        }
    }

    public class StringBuilder
    {
        private string text = "";

        public bool LoadFile(string path, string charset)
        {
            try { text = File.ReadAllText(path, Encoding.GetEncoding(charset)); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
            return true;
        }

        public string GetAsString() => text;
    }
}
