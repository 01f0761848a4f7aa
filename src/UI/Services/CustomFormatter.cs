using System;
using System.Globalization;
using SSH.Eula.Util;

namespace TallaNix.UI.Services
{
    /// <summary>
    /// Display format of the map columns: a byte[] map shows as hex, two digits a byte.
    /// </summary>
    public class CustomFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            var bytes = arg as byte[];
            if (bytes != null) return CommonUtils.ToBase16String(bytes, false);
            var formattable = arg as IFormattable;
            if (formattable != null) return formattable.ToString(format, CultureInfo.CurrentCulture);
            return arg != null ? arg.ToString() : string.Empty;
        }
    }
}
