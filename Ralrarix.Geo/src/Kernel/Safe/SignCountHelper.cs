/*
 * Keeps a usage counter in the registry as "count_token", where token is a HashHelper token of
 * "signCount_<count>". A count edited without a matching token fails verification and reads as
 * zero. InitSignCountToken writes a counter, ReadSignCount verifies it, DecreaseSignCount rewrites
 * it one lower, and IsCountOrTimeExpired combines the count with an expiry check against the
 * internet date.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace Ralrarix.Kernel.Safe
{
    class SignCountHelper
    {
        private static char[] _sepUnderline = new char[] { '_' };

        public static void InitSignCountToken(string appName, int signCount)
        {
            string signCountPrefix = GetSignCountPrefix(signCount);

            HashHelper helper = new HashHelper();
            string token = helper.GenerateToken(signCountPrefix);

            // Example: a count of 10 gives "10_" followed by the token. Base64 contains no '_', so
            // ReadSignCount's split yields exactly two parts.
            string countString = signCount.ToString() + "_" + token;

            RegistryHelper.WriteSignCount(appName, countString);
        }

        public static int ReadSignCount(string appName)
        {
            string token = RegistryHelper.ReadSignCount(appName);
            if (string.IsNullOrEmpty(token))
            {
                return 0;
            }

            string[] parts = token.Split(_sepUnderline);
            if (parts.Length < 2)
            {
                return 0;
            }

            // A non-numeric count throws FormatException to the caller instead of returning 0.
            int count = int.Parse(parts[0]);

            if (!VerifySignCountToken(count, parts[1]))
            {
                return 0;
            }

            return count;
        }

        /// <summary>
        /// The expiry date must be exactly 8 characters, year then two-digit month and day; any
        /// other length counts as expired. Otherwise the result is expired when the count is zero
        /// or less, or when the internet date lies after the expiry day. The expiry day itself is
        /// still valid.
        /// </summary>
        public static bool IsCountOrTimeExpired(string appName, string expireDate)
        {
            if (expireDate.Length != 8)
            {
                return true;
            }

            bool isCountExpiered = (ReadSignCount(appName) <= 0);

            DateTime tm = InternetTime.Now();
            int expYear = int.Parse(expireDate.Substring(0, 4));
            int expMonth = int.Parse(expireDate.Substring(4, 2));
            int expDay = int.Parse(expireDate.Substring(6, 2));

            bool isTimeExpiered = ((tm.Year > expYear) || 
                (tm.Year == expYear && tm.Month > expMonth) || 
                (tm.Year == expYear && tm.Month == expMonth && tm.Day > expDay));

            return isCountExpiered || isTimeExpiered;
        }

        public static void DecreaseSignCount(string appName)
        {
            // Nothing is written once the count reaches zero, so it never goes negative. Each
            // decrease writes a newly generated token.
            int count = ReadSignCount(appName);
            if (count <= 0)
            {
                return;
            }

            SignCountHelper.InitSignCountToken(appName, count - 1);
        }

        private static string GetSignCountPrefix(int signCount)
        {
            return "signCount_" + signCount.ToString();
        }

        private static bool VerifySignCountToken(int signCount, string signountToken)
        {
            string prefix = GetSignCountPrefix(signCount);
            HashHelper helper = new HashHelper();
            return helper.VerifyToken(prefix, signountToken);
        }
    }
}
