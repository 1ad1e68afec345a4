// Stand-in for the licensing library's hardware facts (Hardware): serial hashed from this machine's id, box type Virtual.
using System.Security.Cryptography;
using System.Text;

namespace IxbeVex
{
    public static class Hardware
    {
        /// <summary>
        /// 本机标识(/etc/machine-id, 无则主机名)的 SHA-256 十六进制串, 取前 len 位(最多 64)。
        /// </summary>
        public static string GetHashedMotherboardSerial(int len)
        {
            string id = new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }
                .Where(File.Exists).Select(f => File.ReadAllText(f).Trim()).FirstOrDefault(s => s != "")
                ?? Environment.MachineName;
            string hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id)));
            return hex.Substring(0, Math.Min(len, hex.Length));
        }

        // 此处不是真盒子硬件, 是虚拟盒子
        public static BoxType GetBoxType() => BoxType.Virtual;
    }
}
