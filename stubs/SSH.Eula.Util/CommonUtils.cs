// Stand-in for the maker's SSH.Eula.Util library: only the members TallaNix calls.
using System;
using System.Text;

namespace SSH.Eula.Util
{
    public static class CommonUtils
    {
        /// <summary>Two hex digits per byte, upper-case unless lowerCase is true.</summary>
        public static string ToBase16String(byte[] bytes, bool lowerCase)
        {
            string format = lowerCase ? "x2" : "X2";
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString(format));
            return sb.ToString();
        }

        /// <summary>One byte from hex text such as "7F"; throws FormatException on bad text.</summary>
        public static byte Base16StringToByte(string text)
        {
            return Convert.ToByte(text.Trim(), 16);
        }

        /// <summary>Bytes from hex text, two digits per byte; throws FormatException on an odd length.</summary>
        public static byte[] Base16StringToBytes(string text)
        {
            text = text.Trim();
            if (text.Length % 2 != 0)
                throw new FormatException("Нечётное число шестнадцатеричных цифр: " + text);
            var bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
