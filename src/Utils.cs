/*
 * Holds shared helpers for tag addressing and trailing-number parsing. A tag id packs channel, RTU
 * and point numbers into one uint: ToTagId builds it, Parse splits it and FormatTagId prints it as
 * "channel:rtu:point". The TryGetIncrementFormat overloads split a value into prefix, trailing
 * number and suffix, so the number can be stepped while the text around it stays. The smaller
 * helpers compare byte arrays, strip non-digits, read a reader to its end and swap "$" with ".24"
 * in names.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using SSH.Eula.Util;
using SSH.Eula.Util.Xml;

namespace TallaNix
{
    public static class Utils
    {
        /// <summary>
        /// These are the upper bounds ToTagId checks: channel and RTU fit in 8 bits each, the point
        /// in 16.
        /// </summary>
        public const int ChannelNumMax = 255;
        public const int RtuNumMax     = 255;
        public const int PointNumMax   = 65535;

        static int _runtimeId = 0;
        /// <summary>
        /// Counts up from 1, and ids are unique only within one run of the process.
        /// </summary>
        public static int GetNextId()
        {
            return ++_runtimeId;
        }

        public static bool Equals(byte[] arr1, byte[] arr2)
        {
            // A null array counts as length zero, so null and an empty array compare equal.
            var len1 = (arr1 != null) ? arr1.Length : 0;
            var len2 = (arr2 != null) ? arr2.Length : 0;
            
            if (len1 != len2) return false;
            if (len1 == 0) return true;

            for (int i = 0; i < len1; i++)
                if (arr1[i] != arr2[i]) return false;

            return true;
        }

        public static void ConsoleWriteLine(string text, bool forceOut = true)
        {
            ConsoleFns.WriteLineWithTime(text, forceOut);
        }
        public static void ConsoleWriteLine2(string text, bool forceOut = true)
        {
            ConsoleFns.WriteLineWithTime2(text, forceOut);
        }

        private static PropertyChangedEventArgs _valueChangedEventArgs;
        public static PropertyChangedEventArgs ValueChangedEventArgs
        {
            // The instance is built on first use and then reused for every Value notification; the
            // two properties below work the same way.
            get { return _valueChangedEventArgs ?? (_valueChangedEventArgs = new PropertyChangedEventArgs("Value")); }
        }
        private static PropertyChangedEventArgs _isModifiedChangedEventArgs;
        public static PropertyChangedEventArgs IsModifiedChangedEventArgs
        {
            get { return _isModifiedChangedEventArgs ?? (_isModifiedChangedEventArgs = new PropertyChangedEventArgs("IsModified")); }
        }
        private static PropertyChangedEventArgs _alarmCountChangedEventArgs;
        public static PropertyChangedEventArgs AlarmCountChangedEventArgs
        {
            get { return _alarmCountChangedEventArgs ?? (_alarmCountChangedEventArgs = new PropertyChangedEventArgs("AlarmCount")); }
        }

        public static bool TryGetIncrementFormat(object value, out int startNum, out string preStr, out string postStr)
        {
            startNum = 0;
            preStr = null;
            postStr = null;

            if (value == null) return false;

            if (value is string) return TryGetIncrementFormat(value as string, out startNum, out preStr, out postStr);

            // A non-string value is taken whole as the start number with null prefix and suffix;
            // Convert.ToInt32 throws if it cannot convert.
            startNum = Convert.ToInt32(value);
            return true;
        }

        public static bool TryGetIncrementFormat(string valueStr, out int startNum, out string preStr, out string postStr)
        {
            startNum = 0;
            preStr = null;
            postStr = null;

            if (string.IsNullOrEmpty(valueStr)) return false;

            int preSize = -1;
            int len = 0;

            // Walks back from the end: non-digits after the last digit run are skipped, and the
            // first non-digit before that run ends the scan. For "Pump12A" the run ends at index 5
            // with length 2.
            for (int i = valueStr.Length - 1; i >= 0; i--)
            {
                var c = valueStr[i];

                if (char.IsNumber(c))
                {
                    if (preSize == -1) preSize = i;
                    len++;
                    continue;
                }
                else if (preSize != -1) break;
            }

            if (len == 0) return false;

            // Continuing "Pump12A": startIndex is 5 - 2 + 1 = 4, giving prefix "Pump", number 12
            // and suffix "A"; a run too long for an int makes Int32.Parse throw.
            int startIndex = preSize - len + 1;

            preStr = valueStr.Substring(0, startIndex);
            startNum = Int32.Parse(valueStr.Substring(startIndex, len));
            postStr = valueStr.Substring(preSize + 1);
            return true;
        }

        public static bool TryGetIncrementFormat(this object value, out decimal startNum, out string preStr, out string postStr)
        {
            startNum = 0;
            preStr = null;
            postStr = null;

            if (value == null) return false;

            if (value is string) return TryGetIncrementFormat(value as string, out startNum, out preStr, out postStr);

            startNum = Convert.ToDecimal(value);
            return true;
        }

        public static bool TryGetIncrementFormat(string valueStr, out decimal startNum, out string preStr, out string postStr)
        {
            startNum = 0;
            preStr = null;
            postStr = null;

            if (string.IsNullOrEmpty(valueStr)) return false;

            int preSize = -1;
            int len = 0;

            for (int i = valueStr.Length - 1; i >= 0; i--)
            {
                var c = valueStr[i];

                if (preSize == -1)
                {
                    if (!char.IsNumber(c)) continue;
                    preSize = i;
                    len++;
                    continue;
                }

                // After the first digit is found, dots, commas and whitespace also count toward
                // the number, so "1,5" or "1 000" stay whole.
                if (char.IsNumber(c) || c == '.' || c == ',' || c == ' ' || char.IsWhiteSpace(c))
                {
                    len++;
                    continue;
                }
                break;
            }

            if (len == 0) return false;

            // Separators or spaces before the first digit go to the prefix.
            int startIndex = preSize - len + 1;
            // For "Val 1,5 kV" the scan stops at 'l' with preSize 6 and len 4. This loop moves the
            // leading space into the prefix, giving startIndex 4, number text "1,5", prefix "Val "
            // and suffix " kV". It always ends because preSize itself is a digit.
            while (!char.IsNumber(valueStr[startIndex])) { startIndex++; len--; }

            preStr = valueStr.Substring(0, startIndex);
            startNum = XmlFns.ParseDecimalEx(valueStr.Substring(startIndex, len));
            postStr = valueStr.Substring(preSize + 1);
            return true;
        }

        public static string RemoveNonDigits(string text)
        {
            if (text == null) return null;
            var list = text.Where(char.IsNumber).ToList();
            // When every character is already a digit, the same instance is returned.
            if (list.Count == text.Length) return text;
            return new string(list.ToArray());
        }

        public static byte[] ReadAllBytes(this BinaryReader reader)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int count;
                // Reads from the reader's current position in 4096-byte chunks until Read returns
                // 0.
                while ((count = reader.Read(buffer, 0, buffer.Length)) != 0)
                    ms.Write(buffer, 0, count);
                return ms.ToArray();
            }
        }

        public static string FromXmlName(string xmlName)
        {
            return xmlName.Replace(".24", "$");
        }

        public static string ToXmlName(string name)
        {
            // ToXmlName("a$b") gives "a.24b", and FromXmlName turns it back.
            return name.Replace("$", ".24");
        }

        public static string ReadAttributeToXmlName(XmlNode xmlNode, string attributeName, string defaultValue)
        {
            if (xmlNode == null) return defaultValue;
            if (xmlNode.Attributes == null) return defaultValue;
            var xmlAttributeNode = xmlNode.Attributes.GetNamedItem(attributeName);
            if (xmlAttributeNode == null) return defaultValue;
            var xmlName = xmlAttributeNode.Value;
            // A missing node, attribute collection or attribute, or an empty value, yields
            // defaultValue unconverted.
            return string.IsNullOrEmpty(xmlName) ? defaultValue : ToXmlName(xmlName);
        }

        public static uint ToTagId(int channel, int rtu, int point)
        {
            // Point must be 1-65535, RTU 1-255 and channel 0-255; anything else yields 0, which
            // Parse reports as invalid.
            if (point > PointNumMax || point < 1) return 0;
            if (rtu > RtuNumMax || rtu < 1) return 0;
            if (channel > ChannelNumMax || channel < 0) return 0;
            // Channel goes in bits 24-31, RTU in 16-23 and point in 0-15, so ToTagId(1, 2, 3) =
            // 16777216 + 131072 + 3 = 16908291.
            return (uint)((channel << 24) + (rtu << 16) + point);
        }

        public static uint ToTagId(string text)
        {
            // Expects "channel:rtu:point" such as "1:2:3". Any other part count gives 0, a null
            // text throws at Trim, and non-numeric parts make Convert.ToInt32 throw.
            var args = text.Trim().Split(':');
            return args.Length.Equals(3) ? ToTagId(Convert.ToInt32(args[0]), Convert.ToInt32(args[1]), Convert.ToInt32(args[2])) : 0;
        }

        public static string FormatTagId(uint tagId)
        {
            int channelNum, rtuNum, pointNum;
            // The validity result is not checked, so an invalid id still formats; for example, 0
            // prints as "0:0:0".
            Parse(tagId, out channelNum, out rtuNum, out pointNum);
            return string.Format("{0}:{1}:{2}", channelNum, rtuNum, pointNum);
        }

        public static bool Parse(uint tagId, out int channelNum, out int rtuNum, out int pointNum)
        {
            pointNum = (int)(tagId & 0x00FFFF);
            rtuNum = (int)((tagId >> 16) & 0x0000FF);
            channelNum = (int)((tagId >> 24) & 0x0000FF);

            // A zero point or RTU field is an id that ToTagId never produces, so the result is
            // false; channel 0 is valid.
            if (pointNum == 0 || rtuNum == 0) return false;
            return true;
        }
    }
}
