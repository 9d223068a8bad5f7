/*
 * Wraps the Sentinel LDK Licensing API for the licence manager on this machine and returns typed
 * results instead of raw statuses. Each public call goes through Hasp.GetInfo, Hasp.Update or
 * Hasp.Transfer with an XML scope and format; the async ones run that blocking call on the thread
 * pool through Task.Run. A status other than OK becomes a failed result built by StatusError. The
 * Result subclasses carry either their payload or their errors: Failed leaves the payload null and
 * Success adds no errors. The only state is the vendor code given to the constructor.
 */
using Aladdin.HASP;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Caldato.Sentinel
{
    public class LmFindKeysResult : Result
    {
        public IList<Key> Keys { get; private set; }

        /// <summary>
        /// This hides Result.Failed with the same shape, so callers of FindKeysAsync get the typed
        /// result; a null errors array gives a failed result with no errors.
        /// </summary>
        public static new LmFindKeysResult Failed(params Error[] errors)
        {
            var result = new LmFindKeysResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public static LmFindKeysResult Success(IList<Key> keys) => new LmFindKeysResult()
        {
            Succeeded = true,
            Keys = keys
        };
    }

    public class LmC2VResult : Result
    {
        public string C2V { get; private set; }

        public static new LmC2VResult Failed(params Error[] errors)
        {
            var result = new LmC2VResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public static LmC2VResult Success(string c2v) => new LmC2VResult()
        {
            Succeeded = true,
            C2V = c2v
        };
    }

    public class LmFingerprintResult : Result
    {
        public string Fingerprint { get; private set; }

        public static new LmFingerprintResult Failed(params Error[] errors)
        {
            var result = new LmFingerprintResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public static LmFingerprintResult Success(string fingerprint) => new LmFingerprintResult()
        {
            Succeeded = true,
            Fingerprint = fingerprint
        };
    }

    public class LmHostIdResult : Result
    {
        public string HostId { get; private set; }

        public string HostName { get; private set; }

        public static new LmHostIdResult Failed(params Error[] errors)
        {
            var result = new LmHostIdResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        /// <summary>
        /// HostId receives the whole reply of the licence manager (the ID file), not a bare id;
        /// HostName is read out of that reply.
        /// </summary>
        public static LmHostIdResult Success(string hostId, string hostName) => new LmHostIdResult()
        {
            Succeeded = true,
            HostId = hostId,
            HostName = hostName
        };
    }

    public class LmH2HResult : Result
    {
        public string H2H { get; private set; }

        public static new LmH2HResult Failed(params Error[] errors)
        {
            var result = new LmH2HResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public static LmH2HResult Success(string h2h) => new LmH2HResult()
        {
            Succeeded = true,
            H2H = h2h
        };
    }

    /// <summary>
    /// Client for the local licence manager, through the Sentinel LDK Licensing API. Every call
    /// carries the vendor code, and a status other than StatusOk becomes a failed result whose
    /// error code is the status's name.
    /// </summary>
    public class LmService
    {
        /// <summary>
        /// This scope addresses the licence manager on this machine as a whole rather than a single
        /// key.
        /// </summary>
        private const string LocalScope = "<haspscope><license_manager hostname=\"localhost\" /></haspscope>";

        /// <summary>
        /// Asks for each key's id and type attributes and its configuration element; FindKeysAsync
        /// and KeyTypeOf read exactly these.
        /// </summary>
        private const string KeysFormat = "<haspformat root=\"hasp_info\"><hasp><attribute name=\"id\" /><attribute name=\"type\" /><element name=\"configuration\" /></hasp></haspformat>";

        private const string UpdateInfoFormat = "<haspformat format=\"updateinfo\" />";

        private const string FingerprintFormat = "<haspformat format=\"host_fingerprint\" />";

        /// <summary>
        /// Both GetLmVersion and GetHostIdAsync use this format: the first reads only the version,
        /// the second keeps the whole reply as the ID file and reads the hostname.
        /// </summary>
        private const string RecipientFormat = "<haspformat root=\"location\"><license_manager><attribute name=\"id\" /><attribute name=\"time\" /><element name=\"hostname\" /><element name=\"version\" /><element name=\"host_fingerprint\" /></license_manager></haspformat>";

        private readonly VendorCode _vendorCode;

        public LmService(VendorCode vendorCode) => _vendorCode = vendorCode;

        /// <summary>
        /// Narrows a query to the one key whose id is keyId; for example, 400 gives &lt;hasp
        /// id="400" /&gt;, the same decimal form that FindKeysAsync parses.
        /// </summary>
        private string KeyScope(ulong keyId) => $"<haspscope><hasp id=\"{keyId}\" /></haspscope>";

        /// <summary>
        /// Версия Licensing API
        /// </summary>
        public string GetApiVersion()
        {
            var version = Hasp.GetVersion(_vendorCode.Code);
            // Formats the version as major.minor.build; for example, 1, 0 and 0 give 1.0.0.
            return $"{version.MajorVersion}.{version.MinorVersion}.{version.BuildNumber}";
        }

        /// <summary>
        /// Версия менеджера лицензий; при ошибке - имя статуса
        /// </summary>
        public string GetLmVersion()
        {
            string info = null;
            var status = Hasp.GetInfo(LocalScope, RecipientFormat, _vendorCode.Code, ref info);
            // Unlike the async methods, an error here comes back as the status name in place of
            // the version text.
            if (status != HaspStatus.StatusOk)
            {
                return status.ToString();
            }

            // Root is the location element named in RecipientFormat, so the version is found at
            // location/license_manager/version.
            return XDocument.Parse(info).Root.Element("license_manager").Element("version").Value;
        }

        /// <summary>
        /// Список ключей
        /// </summary>
        public Task<LmFindKeysResult> FindKeysAsync() => Task.Run(() =>
        {
            // Task.Run keeps the blocking API call off the caller's thread.
            string info = null;
            var status = Hasp.GetInfo(LocalScope, KeysFormat, _vendorCode.Code, ref info);
            if (status != HaspStatus.StatusOk)
            {
                return LmFindKeysResult.Failed(StatusError(status));
            }

            // Builds one Key per hasp element, in document order. A missing type or configuration
            // passes null to KeyTypeOf, which then gives Unknown unless the type is HASP-HL.
            var keys = XDocument.Parse(info).Root.Elements("hasp")
                .Select(x => new Key
                {
                    Number = ulong.Parse(x.Attribute("id").Value),
                    Type = KeyTypeOf(x.Attribute("type")?.Value, x.Element("configuration")?.Value)
                })
                .ToList();

            return LmFindKeysResult.Success(keys);
        });

        /// <summary>
        /// Данные о ключе (C2V)
        /// </summary>
        public Task<LmC2VResult> GetC2VAsync(ulong keyId) => Task.Run(() =>
        {
            string info = null;
            // The key's update info is returned as the C2V text unchanged; an id the manager does
            // not hold gives a failed result coded with that status's name.
            var status = Hasp.GetInfo(KeyScope(keyId), UpdateInfoFormat, _vendorCode.Code, ref info);

            return status == HaspStatus.StatusOk ? LmC2VResult.Success(info) : LmC2VResult.Failed(StatusError(status));
        });

        /// <summary>
        /// Фингерпринт компьютера - запрос на новый программный ключ
        /// </summary>
        public Task<LmFingerprintResult> GetFingerprintAsync() => Task.Run(() =>
        {
            string info = null;
            // The fingerprint reply is returned unchanged as the request for a new software key.
            var status = Hasp.GetInfo(LocalScope, FingerprintFormat, _vendorCode.Code, ref info);

            return status == HaspStatus.StatusOk ? LmFingerprintResult.Success(info) : LmFingerprintResult.Failed(StatusError(status));
        });

        /// <summary>
        /// Применение файла лицензии (V2C) или переноса (H2H)
        /// </summary>
        public Task<Result> UpdateAsync(string v2c) => Task.Run(() =>
        {
            string ack = null;
            // Takes the V2C or H2H text without the vendor code; the acknowledgement written to
            // ack is not used, so only the status decides the result.
            var status = Hasp.Update(v2c, ref ack);

            return status == HaspStatus.StatusOk ? Result.Success : Result.Failed(StatusError(status));
        });

        /// <summary>
        /// Данные о компьютере-получателе (ID файл)
        /// </summary>
        public Task<LmHostIdResult> GetHostIdAsync() => Task.Run(() =>
        {
            string info = null;
            var status = Hasp.GetInfo(LocalScope, RecipientFormat, _vendorCode.Code, ref info);
            if (status != HaspStatus.StatusOk)
            {
                return LmHostIdResult.Failed(StatusError(status));
            }

            // HostId keeps the whole reply as the ID file, and only the hostname is pulled out
            // separately.
            var hostName = XDocument.Parse(info).Root.Element("license_manager").Element("hostname").Value;
            return LmHostIdResult.Success(info, hostName);
        });

        /// <summary>
        /// Перенос лицензии ключа keyId на компьютер, чей ID файл передан в id
        /// </summary>
        public Task<LmH2HResult> GetH2HAsync(string id, ulong keyId) => Task.Run(() =>
        {
            string info = null;
            // The rehost action names keyId in both the action and the scope; id is the
            // recipient's ID file as GetHostIdAsync produces it, and info receives the H2H text
            // that UpdateAsync applies.
            var status = Hasp.Transfer($"<rehost><hasp id=\"{keyId}\" /></rehost>", KeyScope(keyId), _vendorCode.Code, id, ref info);

            return status == HaspStatus.StatusOk ? LmH2HResult.Success(info) : LmH2HResult.Failed(StatusError(status));
        });

        private static KeyType KeyTypeOf(string type, string configuration)
        {
            // The type is checked first, so a HASP-HL key is Hardware whatever its configuration;
            // for example, type HASP-SL with configuration haspsl-usermode gives SoftwareUserMode.
            if (type == "HASP-HL")
            {
                return KeyType.Hardware;
            }

            // Matching is exact and case-sensitive: null or any other text gives Unknown.
            switch (configuration)
            {
                case "haspsl-adminmode":
                    return KeyType.SoftwareAdminMode;
                case "haspsl-usermode":
                    return KeyType.SoftwareUserMode;
                case "haspsl-legacy":
                    return KeyType.Software;
                default:
                    return KeyType.Unknown;
            }
        }

        /// <summary>
        /// Code is the enum name, for example KeyIdNotFound, which callers compare against; the
        /// Description repeats the same name.
        /// </summary>
        private static Error StatusError(HaspStatus status) => new Error
        {
            Code = status.ToString(),
            Description = $"Менеджер лицензий вернул ошибку {status}"
        };
    }
}
