using System;
using System.Text;
using C = Ralrarix.Kernel.Mat.DogConsts;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// Holds one GrandDog and the handle of the lock it has open. Open, verify, read and close all
    /// go through ulDogHandle, so they must run in that order on the same instance.
    /// </summary>
    internal class DogReader
    {
        /// <summary>
        ///使用该功能打开第一个match_id符合指定值的hasp/SenseLok加密锁。
        /// </summary>
        internal const uint RC_OPEN_FIRST_IN_LOCAL = 1;

        /// <summary>
        ///使用该功能打开当前所打开#GrandDog对象下的下一个haps/SenseLok加密锁。
        /// </summary>
        internal const uint RC_OPEN_NEXT_IN_LOCAL = 2;

        //! Open the first match_id hasp/SenseLok in lan.
        /*!
          Open the first match_id hasp/SenseLok in lan.
        */
        internal const uint RC_OPEN_IN_LAN = 3;

        //! 忽略match_id搜索本地锁.
        /*!
          忽略match_id搜索本地锁.
        */
        internal const uint RC_OPEN_LOCAL_FIRST = 4;

        //! 忽略match_id搜索网络锁.
        /*!
          忽略match_id搜索网络锁.
        */
        internal const uint RC_OPEN_LAN_FIRST = 5;

        /// <summary>
        ///用户密码类型。
        /// </summary>
        internal const byte RC_PASSWORDTYPE_USER = 1;

        /// <summary>
        ///开发者密码类型。
        /// </summary>
        internal const byte RC_PASSWORDTYPE_DEVELOPER = 2;

        /// <summary>
        ///#GrandetDog单机版加密锁。
        /// </summary>
        internal const byte RC_DOGTYPE_LOCAL = 1;

        /// <summary>
        ///#GrandNetDog网络版加密锁。
        /// </summary>
        internal const byte RC_DOGTYPE_NET = 2;

        /// <summary>
        ///数据文件。
        /// </summary>
        internal const byte RC_TYPEFILE_DATA = 1;

        /// <summary>
        ///授权文件。
        /// </summary>
        internal const byte RC_TYPEFILE_LICENSE = 2;

        /// <summary>
        ///算法文件。
        /// </summary>
        internal const byte RC_TYPEFILE_ALGORITHMS = 3;

        #region 结构成员变量的定义

        // Dog句柄
        internal GrandDog grandDog;

        /// <summary>
        /// OpenDog writes this through a pinned pointer. CloseDog and ReadFile use whatever value
        /// it last holds.
        /// </summary>
        internal uint ulDogHandle;

        #endregion

        #region 初始化和释放类对象资源

        /*! 构造一个空的GrandDog对象
        */

        internal DogReader()
        {
            this.grandDog = new GrandDog();
        }

        #endregion

        #region 对加密锁进行操作

        /*! Verify the user privileges's exactitude.
          Verify the user privileges's exactitude. */

        internal bool VerifyPassword()
        {
            // 校验用户密码
            if (!VerifyUserPassword(C.GetUserPassword("")))
            {
                // A failed user password returns at once, so the developer password is then never
                // checked.
                return false;
            }

            // 校验开发密码
            if (!VerifyDevPassword(C.GetDevPassword("")))
            {
                return false;
            }

            return true;
        }

        /*! Verify the  user  privileges's exactitude.pwd is the password that user inputed.
          Verify the  user  privileges's exactitude.
          pwd is the password that user inputed. */

        internal bool VerifyPasswordInnder(byte bPasswordType, string pwd)
        {
            // The lock writes a count back through this pointer, but only the return code decides
            // the result.
            byte _PasswordTimes = 0xff;

            uint ret;
            unsafe
            {
                ret = grandDog.VerifyPassword(ulDogHandle, bPasswordType, pwd, &_PasswordTimes);
            }

            // Any non-zero return code from the lock counts as a failed password.
            if (ret != 0)
            {
                return false;
            }
            return true;
        }

        /*! Verify the  Userer  privileges's exactitude.
          Verify the user privileges's exactitude.*/

        internal bool VerifyUserPassword(string userPassword)
        {
            return VerifyPasswordInnder(C.PasswordType_User, userPassword);
        }


        /*! Verify the  Userer  privileges's exactitude.
          Verify the user privileges's exactitude.*/

        internal bool VerifyDevPassword(string devPassword)
        {
            return VerifyPasswordInnder(C.PasswordType_Dev, devPassword);
        }

        /*! open the dog privileges's exactitude. */

        internal bool OpenDog(string strProductName)
        {
            uint ret;
            unsafe
            {
                fixed (uint* pUlDogHandle = &ulDogHandle)
                {
                    // The product name goes to SCB with a 16-byte buffer, and the lock is opened
                    // by what SCB writes there.
                    fixed (byte* c = new byte[16])
                    {
                        Ralrarix.Kernel.Mat.WpfSystemHelper.SCB(strProductName, c, 16);
                        // Only the first matching local lock is tried.
                        ret = grandDog.OpenDog(RC_OPEN_FIRST_IN_LOCAL, c, pUlDogHandle);
                    }
                }
            }

            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /*! 验证服务狗。
         * 增加打开桌面狗，这样验证桌面软件也支持服务狗
         */

        #region 验证服务狗

        /// <summary>
        /// 验证基础研编辑用的服务狗
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool IsMapServerDog(int version)
        {
            if (!OpenDog(DogConsts.Product_MapServer))
            {
                return false;
            }

            bool ret = VerifyPassword();

            // The handle is closed whether or not the passwords passed.
            CloseDog();

            return ret;
        }

        /// <summary>
        /// 验证指定应用的桌面狗，打开失败时视其为服务狗，并校验狗内文件内容
        /// </summary>
        /// <returns></returns>
        private bool IsAppDeskDog(int version, string appProductName, string appDir, string appFileName, string appFileContents)
        {
            // If the lock does not open under the app's product name, the server product name is
            // tried. Either way the same passwords and stored file must match.
            if (!OpenDog(appProductName))
            {
                if (!OpenDog(DogConsts.Product_MapServer))
                {
                    return false;
                }
            }

            bool ret = VerifyPassword();

            // The stored file must equal appFileContents exactly. It is read even after a password
            // failure, and the lock is closed afterwards on every path that opened it.
            if (ReadFile(appDir, appFileName) != appFileContents)
            {
                ret = false;
            }

            CloseDog();

            return ret;
        }

        /// <summary>
        /// 验证图纸编辑软件专用的服务狗，亦可验证桌面软件用服务狗
        /// </summary>
        /// <returns></returns>
        public bool IsImageDeskDog(int version)
        {
            return IsAppDeskDog(version, DogConsts.Product_MapDesk, DogConsts.MapAppDir, DogConsts.ImageDeskFile, DogConsts.ImageDeskFileContents);
        }


        /// <summary>
        /// 验证御图软件专用的服务狗，亦可验证桌面软件用的服务狗
        /// </summary>
        /// <returns></returns>
        public bool IsMapDeskDog(int version)
        {
            // 使用桌面狗产品名尝试打开加密狗
            if (!OpenDog(DogConsts.Product_MapDesk))
            {
                // 使用桌面狗产品名尝试打开加密狗失败，则视其为服务狗，为基础研编辑打开该狗
                if (!OpenDog(DogConsts.Product_MapServer))
                {
                    // Unlike IsAppDeskDog, no stored file is compared here, so only the passwords
                    // decide.
                    return false;
                }
            }

            bool ret = VerifyPassword();

            CloseDog();

            return ret;
        }
        #endregion

        /*! close the dog privileges's exactitude. */

        internal void CloseDog()
        {
            grandDog.CloseDog(ulDogHandle);
        }

        /*! Read file from the dog privileges's exactitude. */

        internal string ReadFile(string strDir, string strFileName)
        {
            //C# UInt16 ==  C++ WORD
            UInt16 wDir = Convert.ToUInt16(strDir);
            // Convert.ToUInt16 throws FormatException or OverflowException for a non-numeric or
            // out-of-range id, rather than returning an empty string.
            UInt16 wFileName = Convert.ToUInt16(strFileName);
            var dwOffset = (UInt32)0;
            // At most 0x40 (64) bytes are read, starting at offset 0.
            var dwLength = (UInt32)(0x40);
            var readLength = 0;
            byte[] pBuffer;

            uint ret;
            unsafe
            {
                fixed (byte* pTemp = new byte[0x40])
                {
                    ret = grandDog.ReadFile(ulDogHandle, wDir, wFileName, dwOffset, dwLength, pTemp);
                    pBuffer = new byte[0x40];
                    // The bytes are copied out while the buffer is still pinned.
                    Ralrarix.Kernel.Mat.WpfSystemHelper.PBCB(pTemp, pBuffer);
                }
            }

            if (ret != 0)
            {
                return "";
            }
            // Encoding.Default is the machine's ANSI code page, so decoding depends on the system
            // locale.
            return new string(Encoding.Default.GetChars(pBuffer), 0, readLength);
        }

        #endregion
    }
}
