// Stand-in for the NT158 USB dongle SDK (NT.Net / NT.Net.App): no dongle is present, so every call refuses.
namespace NT.Net.App
{
    public static class NT158App
    {
        // 未找到加密锁
        public const long NT_ERR_NO_KEY = 0x0F000001;

        public static long NT158Find(string appId, out long[] keyHandles, ref long keyNum)
        {
            keyHandles = new long[8];
            keyNum = 0;
            return NT_ERR_NO_KEY;
        }

        public static long NT158Login(long keyHandle, long pin0, long pin1, long pin2, long pin3) => NT_ERR_NO_KEY;
        public static long NT158GetActiveState(long keyHandle, ref long len) => NT_ERR_NO_KEY;
        public static long NT158Led(long keyHandle, int on) => NT_ERR_NO_KEY;
        public static long NT158ReadFile(long keyHandle, int partition, int offset, byte[] data) => NT_ERR_NO_KEY;
    }
}
