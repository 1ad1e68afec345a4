/*
 * Turns off the console's quick-edit mode on Windows by reading the standard-input console mode,
 * clearing one flag and writing the mode back through kernel32. On Linux and other platforms it
 * only prints which platform it is running on.
 */
using System.Runtime.InteropServices;

namespace JalmeBex {
    public class ConsoleMode {
        private const int STD_INPUT_HANDLE = -10;
        private const uint ENABLE_QUICK_EDIT_MODE = 0x0040;

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll")]
        private static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);

        /// <summary>
        /// 禁用控制台快速编辑模式
        /// </summary>
        public static void DisableQuickEditMode()
        {
            // 判断当前操作系统
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var handle = GetStdHandle(STD_INPUT_HANDLE);
                GetConsoleMode(handle, out var mode);
                // AND with the inverted flag clears only that bit and keeps every other flag read
                // above, for example mode 0x00E7 becomes 0x00A7.
                mode &= ~ENABLE_QUICK_EDIT_MODE;
                // The whole mask is written back, so the other input settings stay as they were.
                SetConsoleMode(handle, mode);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Linux 操作系统没有需要进行配置的解锁模式
                Console.WriteLine("当前运行在 Linux 平台");    
            }
            else
            {
                // 其他平台
                Console.WriteLine("运行在其他平台");
            }
        }
    }
}
