// Stand-in for the maker's licensing library (SoftwareLicensing): licence types, licence files in the cache folder, app settings. No licence validates here.
using System.Text.Json;
using System.Xml.Linq;

namespace SoftwareLicensing
{
    public enum LicenseType
    {
        IDE,
        HardwareLocking,
    }

    /// <summary>
    /// 一个许可证文件的内容。Xyz 只计入通过 Validate 的许可证。
    /// </summary>
    public class LicenseInfoBase
    {
        public int MaxPoint { get; set; }
        public int MaxUser { get; set; }
        public bool Transmitter { get; set; }
        public bool Collector { get; set; }
        public bool GateWay { get; set; }

        // A licence is valid only when the maker's signature checks out against the maker's key.
        // No such key exists here, so no licence validates.
        public bool Validate() => false;
    }

    public static class ProgramData
    {
        static readonly string CacheDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "SoftwareLicensing");

        public static void InitCacheDir() => Directory.CreateDirectory(CacheDir);

        /// <summary>
        /// 读取缓存目录中的所有许可证文件(*.lic, JSON); 无法读取的文件跳过。
        /// </summary>
        public static IEnumerable<LicenseInfoBase> GetAllLicenseInfo()
        {
            var list = new List<LicenseInfoBase>();
            if (!Directory.Exists(CacheDir)) return list;
            foreach (string file in Directory.GetFiles(CacheDir, "*.lic"))
            {
                try { list.Add(JsonSerializer.Deserialize<LicenseInfoBase>(File.ReadAllText(file))); }
                catch (Exception) { }
            }
            return list.Where(l => l != null).ToList();
        }
    }

    public static class AppConfigHelper
    {
        /// <summary>
        /// 写入程序配置文件(&lt;程序&gt;.dll.config)的 appSettings。
        /// </summary>
        public static void SetAppSettings(string key, string value)
        {
            string entry = System.Reflection.Assembly.GetEntryAssembly()?.Location;
            string path = string.IsNullOrEmpty(entry) ? Path.Combine(AppContext.BaseDirectory, "app.config") : entry + ".config";
            XDocument doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"));
            XElement settings = doc.Root.Element("appSettings");
            if (settings == null) doc.Root.Add(settings = new XElement("appSettings"));
            XElement add = settings.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
            if (add == null) settings.Add(add = new XElement("add", new XAttribute("key", key)));
            add.SetAttributeValue("value", value);
            doc.Save(path);
        }
    }
}
