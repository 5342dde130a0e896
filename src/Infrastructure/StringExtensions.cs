using System.Globalization;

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
    }
}
