/*
 * Checks a USB license key through the NT158App calls. The application ID, the four-part PIN and
 * the found key handles are kept in static fields. GetStatus finds a key, logs in with the PIN,
 * reads its active state and turns on its LED. GetAuth reads partition 0 of the first key and
 * compares a 16-bit count. SetInfo must run before GetStatus, and GetStatus before GetAuth,
 * because each step depends on state the earlier one stored. On Linux both checks return true
 * without touching a key.
 */
using NT.Net;
using NT.Net.App;
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


namespace IxbeVex
{
    public  class NetDriver
    {
        static string AppId = "SoldaDor";
        static long[] m_keyHandles = new long[8];
        static long[] m_upin = new long[4];
        static long keyNum = 0;
        static long Rtn = 0;

        /// <summary>
        /// pin needs at least four elements, and only the first four are copied.
        /// </summary>
        public static void SetInfo(string appid, long[] pin)
        {
            AppId= appid;
            m_upin[0] = pin[0];
            m_upin[1] = pin[1];
            m_upin[2] = pin[2];
            m_upin[3] = pin[3];
        }


        public static bool GetStatus()
        {
            
            #region 使用NT158操作USB加密锁

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Console.WriteLine("当前运行在 Windows 平台");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Console.WriteLine("当前运行在 Linux 平台");
                return true;
            }
            else
            {
                Console.WriteLine("运行在其他平台");
            }

            // A nonzero return counts as failure here and in each later call.
            Rtn = NT158App.NT158Find(AppId, out m_keyHandles, ref keyNum);

            if (Rtn != 0)
            {
                return false;
            }


            // Only the first key found is used, both here and in GetAuth.
            Rtn = NT158App.NT158Login(m_keyHandles[0], m_upin[0], m_upin[1], m_upin[2], m_upin[3]);

            if (Rtn != 0)
            {
                return false;
            }

            //获取设备状态
            long nLen = 0;
            Rtn = NT158App.NT158GetActiveState(m_keyHandles[0], ref nLen);

            if (Rtn != 0)
            {
                return false;
            }

            //打开LED灯
            Rtn = NT158App.NT158Led(m_keyHandles[0], 1);
       
            #endregion

            return true;

        }

        public static bool GetAuth()
        {
           

            #region 使用NT158操作USB加密锁

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Console.WriteLine("当前运行在 Windows 平台");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Console.WriteLine("当前运行在 Linux 平台");
                return true;
            }
            else
            {
                Console.WriteLine("运行在其他平台");
            }

            // Handles start at zero, so this check fails until GetStatus has stored a found
            // handle.
            if (m_keyHandles[0] == 0)  // 无加密锁
            {
                return false;
            }

            byte[] data = new byte[10];

            //读分区0
            if (NT158App.NT158ReadFile(m_keyHandles[0], 0, 0, data) != 0)
            {
                return true;
            }

            // The first two bytes form a big-endian count. Bytes 4 and 0 give 1024, which passes
            // the check below.
            int numUses = (data[0] << 8) | data[1];

            if (numUses >= 1024)
            {
                return true;
            }
            else
            {
                return false;
            }

            #endregion

        }



    }
}
