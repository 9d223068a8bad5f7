// Stand-in for the Sentinel LDK Licensing API for .NET (Aladdin.HASP). No package registry serves that
// API, and the run-time and keys it talks to are a device this machine lacks, so this holds only what
// Caldato.Sentinel.LmService calls. It tells each GetInfo query by its format XML and answers from its
// keys: those listed in the XML file named by the environment variable SENTINEL_STANDIN_KEYS
// (<hasp_info><hasp id="..." type="..."><configuration>...</configuration></hasp>...</hasp_info>).
// It can check no vendor's signature, so it refuses every licence change. On the program's Windows
// host the vendor's assembly replaces it.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk,
        InvalidFormat,
        KeyIdNotFound,
        InvalidUpdateData,
        RehostNotAllowed
    }

    public class HaspVersion
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int BuildNumber { get; set; }
    }

    public class Hasp
    {
        public static HaspVersion GetVersion(string vendorCode)
        {
            var version = typeof(Hasp).Assembly.GetName().Version;
            return new HaspVersion { MajorVersion = version.Major, MinorVersion = version.Minor, BuildNumber = version.Build };
        }

        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            var query = XElement.Parse(format);
            switch ((string)query.Attribute("format") ?? (string)query.Attribute("root"))
            {
                case "updateinfo":
                    var key = FindKey(XElement.Parse(scope));
                    if (key == null)
                    {
                        return HaspStatus.KeyIdNotFound;
                    }
                    info = new XElement("hasp_info",
                        new XElement("haspscope", new XElement("hasp", key.Attribute("id"))),
                        new XElement("c2v", Base64(key.ToString()))).ToString();
                    return HaspStatus.StatusOk;
                case "host_fingerprint":
                    info = new XElement("hasp_info",
                        new XElement("host_fingerprint", new XAttribute("type", "SL-AdminMode"), Base64(Environment.MachineName))).ToString();
                    return HaspStatus.StatusOk;
                case "location":
                    var version = GetVersion(vendorCode);
                    info = new XElement("location",
                        new XElement("license_manager",
                            new XElement("hostname", Environment.MachineName),
                            new XElement("version", $"{version.MajorVersion}.{version.MinorVersion}"))).ToString();
                    return HaspStatus.StatusOk;
                case "hasp_info" when query.Element("hasp") != null:
                    info = new XElement("hasp_info", Keys()).ToString();
                    return HaspStatus.StatusOk;
                default:
                    return HaspStatus.InvalidFormat;
            }
        }

        public static HaspStatus Update(string updateData, ref string ackData) => HaspStatus.InvalidUpdateData;

        public static HaspStatus Transfer(string action, string scope, string vendorCode, string recipient, ref string info) =>
            FindKey(XElement.Parse(action)) == null ? HaspStatus.KeyIdNotFound : HaspStatus.RehostNotAllowed;

        private static XElement[] Keys()
        {
            var path = Environment.GetEnvironmentVariable("SENTINEL_STANDIN_KEYS");
            return File.Exists(path) ? XDocument.Load(path).Root.Elements("hasp").ToArray() : new XElement[0];
        }

        /// <summary>
        /// The key named by the hasp element of a scope or a rehost action, or null when none is held.
        /// </summary>
        private static XElement FindKey(XElement scopeOrAction)
        {
            var id = (string)scopeOrAction.Element("hasp")?.Attribute("id");
            return Keys().FirstOrDefault(k => (string)k.Attribute("id") == id);
        }

        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }
}
