/*
 * Verifies an RSA signature with SHA-256 over an app prefix followed by this machine's MAC
 * address, using the embedded public key, so a token is valid on one machine only. Any exception
 * during verification counts as a failed check.
 */
using System;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Ralrarix.Kernel.Safe
{
    class MacAddrHelper
    {
        /// <summary>
        /// RSA public key in XML form, loaded by VerifyMacAddr.
        /// </summary>
        const string MacAddrPublicKey = "<RSAKeyValue><Modulus>o+F7aE0LeZbTlDLwNeGXWenwMS26YrWb3nYKuPR29PGTKtI5mBSccQ/5MRkSJkNVHqmxgIGcV0QhGTMcOQTbB7Sq4o55FHWvn9v/dGCj4AK1M4lcn00YH92T3DYS45f+NosAsrq/sCkktFDLnkHWbRed5RmPOPyYODSm/cRRqLc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Returns the physical address of the first interface, in GetAllNetworkInterfaces order,
        /// that has a non-empty one. PhysicalAddress.ToString gives hex digits without separators.
        /// Returns an empty string if no interface has an address.
        /// </summary>
        public static string GetMACAddress()
        {
            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
            string mac = string.Empty;
            foreach (NetworkInterface n in networks)
            {
                if (mac != string.Empty)
                {
                    break;
                }

                IPInterfaceProperties ip = n.GetIPProperties();
                mac = n.GetPhysicalAddress().ToString();
            }

            return mac;
        }

        /// <summary>
        /// The signed text is appPrefix followed directly by the MAC address, encoded as UTF-8. Bad
        /// Base64, a bad key or any other exception gives false.
        /// </summary>
        public static bool VerifyMacAddr(string appPrefix, string strToken)
        {
            try
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

                // RSA算法验证数据的方式
                rsa.FromXmlString(MacAddrPublicKey);

                string macAdd = GetMACAddress();
                macAdd = appPrefix + macAdd;

                byte[] decryptSql = Encoding.UTF8.GetBytes(macAdd);
                byte[] rgbSignature = System.Convert.FromBase64String(strToken);

                return rsa.VerifyData(decryptSql, SHA256.Create(), rgbSignature);
            }
            catch
            {
                return false;
            }
        }
    }
}
