using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    public static class ApplicationLogHashHelper
    {
        /// <summary>
        /// The first four bytes of the text's SHA-256 as eight hex digits: the same text gives the
        /// same hash in every run.
        /// </summary>
        public static string GetHash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)), 0, 4);
        }
    }
}
