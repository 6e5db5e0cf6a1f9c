/*
 * Entry points of the application licence check. Vtk verifies a token taken either from the
 * registry or from the caller. A caller's token must carry an expiry date exactly one year after
 * today's internet date. Once verified, it is saved and the sign count is reset to 10. If
 * verification fails, AppTokenRegisterForm is shown and the check is repeated once on whatever the
 * registry holds afterwards. RInfos reports the stored values, and Sig passes token creation on to
 * SignHelper.
 */
using System;
using System.Windows.Forms;

using Ralrarix.Kernel.UI;

namespace Ralrarix.Kernel.Safe
{
    public class SV
    {
        /// <summary>
        /// Separators used by ExtractTokenParts.
        /// </summary>
        private static char[] _sepUnderline = new char[] { '_' };
        private static char[] _sepDot = new char[] { '.' };

        /// <summary>
        /// Returns true only after a successful verification. Any exception, including one thrown
        /// by the form or by a registry call, gives false.
        /// </summary>
        public static bool Vtk(string appName, string appToken="")
        {
            try
            {
                string user;
                string expireDate;
                string token;

                bool hasOldToken;
                // A stored token keeps hasOldToken false, so it goes through the full check,
                // including sign count and expiry.
                if (string.IsNullOrEmpty(appToken))
                {
                    RegistryHelper.ReadTokenInfos(appName, out user, out expireDate, out token);
                    hasOldToken = false;
                }
                else
                {
                    hasOldToken = true;

                    // The return value is ignored. For malformed input the outputs stay empty, and
                    // the empty expiry date then fails the date check below.
                    ExtractTokenParts(appToken, out user, out expireDate, out token);

                    // For an internet date with year Y, the expected text is Y+1 followed by the
                    // two-digit month and day. Only that exact string passes.
                    if (!VerifyInitExpireDate(expireDate))
                    {
                        return false;
                    }
                }

                // The form runs modally. The second check keeps the same hasOldToken value, and
                // its result is final.
                if (!CommitTokenVerify(appName, user, expireDate, token, hasOldToken))
                {
                    AppTokenRegisterForm frm = new AppTokenRegisterForm(appName);
                    frm.ShowDialog();

                    RegistryHelper.ReadTokenInfos(appName, out user, out expireDate, out token);
                    return CommitTokenVerify(appName, user, expireDate, token, hasOldToken);
                }

                // Only a caller-supplied token that verified is written, followed by a fresh sign
                // count of 10.
                if (hasOldToken && !string.IsNullOrEmpty(token))
                {
                    RegistryHelper.WriteTokenInfos(appName, user, expireDate, token);

                    SignCountHelper.InitSignCountToken(appName, 10);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A true isNewlyCreate, which Vtk passes for a caller-supplied token, skips the count and
        /// expiry check. The signature check always runs.
        /// </summary>
        private static bool CommitTokenVerify(string appName, string user, string expireDate, string token, bool isNewlyCreate)
        {
            string macAdd = PrepareAppPrefixWithCurrentDate(appName, user, expireDate);
            if (!MacAddrHelper.VerifyMacAddr(macAdd, token))
            {
                return false;
            }

            // 新创建的，一定没有过期
            if (!isNewlyCreate && SignCountHelper.IsCountOrTimeExpired(appName, expireDate))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exceptions are swallowed. Outputs keep whatever was assigned before the failure,
        /// starting from "", "" and 0.
        /// </summary>
        public static void RInfos(string appName, out string user, out string expireDate, out int count)
        {
            user = "";
            expireDate = "";
            count = 0;
            try
            {
                string token;
                // 读取重启前的授权信息
                RegistryHelper.ReadTokenInfos(appName, out user, out expireDate, out token);
                count = SignCountHelper.ReadSignCount(appName);
            }
            catch
            {
            }

            return;
        }

        public static string Sig(string appName, string userName, string ipAddr, string jsLibPath, bool isWebIp, out string jsVersion)
        {
            return SignHelper.GenerateToken(userName, ipAddr, jsLibPath, isWebIp, out jsVersion);
        }

        /// <summary>
        /// Example: user "u", app "a" and expiry "E" give "u.a.E_". VerifyMacAddr then appends the
        /// MAC address to this.
        /// </summary>
        private static string PrepareAppPrefixWithCurrentDate(string appName, string user, string expireDate)
        {
            return user + "." + appName + "." + expireDate + "_";
        }

        private static bool VerifyInitExpireDate(string expireDate)
        {
            DateTime tm = InternetTime.Now();

            string serverYearDate = GetDateString(tm, 1);

            return serverYearDate == expireDate;
        }

        private static string GetDateString(DateTime date, int yearsToUse)
        {
            // The year is not padded, while month and day are padded to two digits. Vtk passes 1,
            // so the year is one ahead.
            return ((date.Year + yearsToUse).ToString()) + string.Format("{0:d2}", date.Month) + string.Format("{0:d2}", date.Day);
        }

        private static bool ExtractTokenParts(string srcToken, out string user, out string expireDate, out string token)
        {
            user = "";
            expireDate = "";
            token = "";

            // Empty entries are removed, so repeated separators make no empty parts. Only parts[1]
            // is kept as the token, so any segments after a second '_' are dropped.
            string[] parts = srcToken.Split(_sepUnderline, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return false;
            }

            token = parts[1];

            string[] userParts = parts[0].Split(_sepDot, StringSplitOptions.RemoveEmptyEntries);
            // The first dot part is taken as the user and the third as the expiry date. The second
            // is read but not used.
            if (userParts.Length < 3)
            {
                return false;
            }

            user = userParts[0];
            expireDate = userParts[2];

            return true;
        }
    }
}
