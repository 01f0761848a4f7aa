// Stand-in for the maker's SSH.Eula.Util library: only the members TallaNix calls.
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SSH.Eula.Util.Xml
{
    public static class XmlFns
    {
        /// <summary>The attribute's value, or null when the node has no such attribute.</summary>
        public static string ReadAttribute(XmlNode node, string name)
        {
            if (node == null || node.Attributes == null) return null;
            XmlNode attr = node.Attributes.GetNamedItem(name);
            return attr != null ? attr.Value : null;
        }

        public static int ToInt(string text, int fallback)
        {
            int result;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : fallback;
        }

        /// <summary>"1" gives true, "0" false, anything else the fallback.</summary>
        public static bool DigitToBool(string text, bool fallback)
        {
            if (text != null) text = text.Trim();
            if (text == "1") return true;
            if (text == "0") return false;
            return fallback;
        }

        /// <summary>Parses with '.' or ',' as the decimal mark, ignoring whitespace; throws FormatException.</summary>
        public static float ParseSingleEx(string text)
        {
            return float.Parse(Normalize(text), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses with '.' or ',' as the decimal mark, ignoring whitespace; throws FormatException.</summary>
        public static decimal ParseDecimalEx(string text)
        {
            return decimal.Parse(Normalize(text), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts value to type (int, decimal, double, float, bool, DateTime, string, enums and
        /// their Nullable forms). Null or "" gives null for a Nullable type; the fallback is
        /// returned when the value cannot be converted.
        /// </summary>
        public static object ChangeType(object value, Type type, object fallback)
        {
            Type target = Nullable.GetUnderlyingType(type);
            bool nullable = target != null;
            if (!nullable) target = type;

            string text = value as string;
            if (value == null) return nullable || !target.IsValueType ? null : fallback;
            if (text != null && text.Trim().Length == 0 && target != typeof(string)) return nullable ? null : fallback;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);

            try
            {
                if (text == null)
                {
                    if (target.IsEnum) return Enum.ToObject(target, value);
                    return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
                text = text.Trim();
                if (target.IsEnum) return Enum.Parse(target, text, true);
                if (target == typeof(bool))
                {
                    if (text == "1") return true;
                    if (text == "0") return false;
                    return bool.Parse(text);
                }
                if (target == typeof(DateTime))
                {
                    DateTime dt;
                    if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) return dt;
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                }
                if (target == typeof(int)) return int.Parse(Normalize(text), NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (target == typeof(decimal)) return ParseDecimalEx(text);
                if (target == typeof(float)) return ParseSingleEx(text);
                if (target == typeof(double)) return double.Parse(Normalize(text), NumberStyles.Float, CultureInfo.InvariantCulture);
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return fallback;
            }
            catch (InvalidCastException)
            {
                return fallback;
            }
            catch (OverflowException)
            {
                return fallback;
            }
            catch (ArgumentException)
            {
                return fallback;
            }
        }

        /// <summary>Writes the element only when value is not null.</summary>
        public static void WriteElementStringIf(this XmlWriter writer, string name, string value)
        {
            if (value != null) writer.WriteElementString(name, value);
        }

        private static string Normalize(string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray()).Replace(',', '.');
        }
    }
}
