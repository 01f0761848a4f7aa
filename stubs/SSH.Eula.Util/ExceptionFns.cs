// Stand-in for the maker's SSH.Eula.Util library: only the members TallaNix calls.
using System;
using System.Text;

namespace SSH.Eula.Util
{
    public static class ExceptionFns
    {
        /// <summary>
        /// The messages of the exception and its inner exceptions, one a line; with details also
        /// each exception's type name and stack trace.
        /// </summary>
        public static string ParseException(Exception exception, bool details)
        {
            var sb = new StringBuilder();
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                sb.AppendLine(ex.Message);
                if (!details) continue;
                sb.AppendLine("[" + ex.GetType().FullName + "]");
                if (ex.StackTrace != null) sb.AppendLine(ex.StackTrace);
            }
            return sb.ToString().TrimEnd();
        }
    }
}
