// Stand-in for the ZATCA Fatoora API (v2): the stand-in's own test CA. It issues the CSIDs (X.509 certificates)
// from the taxpayer's CSR, as ZATCA does: same subject, same secp256k1 key, the CSR's requested extensions.
using System.Collections.Concurrent;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Zatca;

/// <summary>One issued CSID: the certificate, the Basic-auth pair and the CSR it came from.</summary>
public sealed record Csid(long RequestId, string BinarySecurityToken, string Secret, X509Certificate Cert,
                          Pkcs10CertificationRequest Csr, bool Production);

public sealed class TestCa
{
    readonly SecureRandom rnd = new();
    readonly AsymmetricCipherKeyPair key;
    public X509Certificate Cert { get; }
    readonly ConcurrentDictionary<string, Csid> byToken = new();
    readonly ConcurrentDictionary<long, Csid> byRequest = new();
    long lastRequestId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public TestCa()
    {
        var gen = new ECKeyPairGenerator();
        gen.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256k1, rnd));
        key = gen.GenerateKeyPair();
        var name = new X509Name("CN=Fatoora Stand-in Test CA, O=Stand-in, C=SA");
        var g = new X509V3CertificateGenerator();
        g.SetSerialNumber(BigInteger.One);
        g.SetIssuerDN(name);
        g.SetSubjectDN(name);
        g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        g.SetNotAfter(DateTime.UtcNow.AddYears(10));
        g.SetPublicKey(key.Public);
        g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
        g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
        Cert = g.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", key.Private, rnd));
    }

    /// <summary>Parses the CSR as /compliance receives it (base64 of the PEM text); null with a reason when
    /// it does not parse, its self-signature does not verify, or its key is not secp256k1.</summary>
    public static Pkcs10CertificationRequest? ReadCsr(string? csrBase64, out string why)
    {
        why = "";
        try
        {
            string pem = Encoding.UTF8.GetString(Convert.FromBase64String(csrBase64 ?? ""));
            if (new PemReader(new StringReader(pem)).ReadObject() is not Pkcs10CertificationRequest csr)
            { why = "The CSR is not a PEM certificate signing request"; return null; }
            if (!csr.Verify()) { why = "The CSR signature does not verify"; return null; }
            if (csr.GetPublicKey() is not ECPublicKeyParameters ec || !SecObjectIdentifiers.SecP256k1.Equals(ec.PublicKeyParamSet))
            { why = "The CSR key must be an ECDSA secp256k1 key"; return null; }
            return csr;
        }
        catch (Exception e) { why = "The CSR cannot be read: " + e.Message.Split('\n')[0]; return null; }
    }

    public Csid Issue(Pkcs10CertificationRequest csr, bool production)
    {
        var info = csr.GetCertificationRequestInfo();
        var g = new X509V3CertificateGenerator();
        g.SetSerialNumber(new BigInteger(64, rnd).Add(BigInteger.One));
        g.SetIssuerDN(Cert.SubjectDN);
        g.SetSubjectDN(info.Subject);
        g.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
        g.SetNotAfter(DateTime.UtcNow.AddYears(production ? 5 : 2));
        g.SetPublicKey(csr.GetPublicKey());
        X509Extensions? ext = csr.GetRequestedExtensions();
        if (ext != null)
            foreach (DerObjectIdentifier oid in ext.ExtensionOids)
            {
                var e = ext.GetExtension(oid);
                g.AddExtension(oid, e.IsCritical, e.GetParsedValue());
            }
        if (ext?.GetExtension(X509Extensions.KeyUsage) == null)
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
        X509Certificate cert = g.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", key.Private, rnd));

        // binarySecurityToken: base64 of the base64-DER text, as ZATCA sends it
        string token = Convert.ToBase64String(Encoding.ASCII.GetBytes(Convert.ToBase64String(cert.GetEncoded())));
        var secret = new byte[32];
        rnd.NextBytes(secret);
        var csid = new Csid(Interlocked.Increment(ref lastRequestId), token, Convert.ToBase64String(secret), cert, csr, production);
        byToken[token] = csid;
        byRequest[csid.RequestId] = csid;
        return csid;
    }

    public Csid? ByRequestId(long id) => byRequest.TryGetValue(id, out var c) ? c : null;

    /// <summary>The CSID of an "Authorization: Basic base64(binarySecurityToken:secret)" header, or null.</summary>
    public Csid? Authenticate(string? authorization)
    {
        if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
        string pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim())); }
        catch (FormatException) { return null; }
        int colon = pair.IndexOf(':');
        if (colon < 0 || !byToken.TryGetValue(pair[..colon], out var c)) return null;
        return c.Secret == pair[(colon + 1)..] ? c : null;
    }

    /// <summary>True when the certificate was signed by this CA.</summary>
    public bool Issued(X509Certificate cert)
    {
        try { return cert.IssuerDN.Equivalent(Cert.SubjectDN) && cert.IsSignatureValid(key.Public); }
        catch (Exception) { return false; }
    }
}
