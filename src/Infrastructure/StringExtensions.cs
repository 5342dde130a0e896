using System.Data.Common;
using System.Globalization;
using System.Text;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure
{
    public static class StringExtensions
    {
        /// <summary>
        /// Formats with the invariant culture. With no arguments the text is returned as it is, so
        /// plain text holding braces is never parsed as a format.
        /// </summary>
        public static string WithArgs(this string format, params object[] args)
        {
            if (args == null || args.Length == 0)
                return format;

            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Example: "Setup.dll".RemoveFromEnd(".dll") gives "Setup"; a text without the suffix is
        /// returned unchanged.
        /// </summary>
        public static string RemoveFromEnd(this string text, string suffix)
        {
            return text.EndsWith(suffix) ? text.Substring(0, text.Length - suffix.Length) : text;
        }

        /// <summary>
        /// Never throws: text that is not a whole number gives 0.
        /// </summary>
        public static int AsInt32(this string text)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        /// <summary>
        /// The value as a connection string holds it: quoted where it has a ';', '=', a quote or
        /// outer white space, so it stays one value. The framework's builder quotes it after a
        /// keyword "x=", which is cut off.
        /// </summary>
        public static string AsConnectionStringValue(this string value)
        {
            var builder = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(builder, "x", value);
            return builder.ToString(2, builder.Length - 2);
        }
    }
}
