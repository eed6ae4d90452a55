using System;
using System.Text;

namespace ZATCA.Zalverix.DBL
{
    public static class Base64
    {
        /// <summary>Text to base64 of its UTF-8 bytes.</summary>
        public static string EncodeTo64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Base64 back to the UTF-8 text it holds (callers parse it as XML).</summary>
        public static string EncodeFrom64(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
