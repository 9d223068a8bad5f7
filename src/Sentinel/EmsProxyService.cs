/*
 * Sends a client C2V document to a proxy endpoint over one HttpClient, either to activate a
 * product key for a registration number or to request an update. The HTTP reply becomes an
 * EmsProxyActivationResult. Each public call builds its content and posts it to a path resolved
 * against Address. It then hands the response to a result builder that maps status codes to errors
 * and, on 200, parses the returned XML for the key id. Address and Authentication live on the
 * shared client.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace Caldato.Sentinel
{
    public class EmsProxyService
    {
        /// <summary>
        /// There is one client per service instance, and HttpClient rejects a change to BaseAddress
        /// once it has sent a request, so Address must be set before the first call.
        /// </summary>
        private HttpClient _client = new HttpClient();

        public EmsProxyErrorDescriber ErrorDescriber { get; set; } = new EmsProxyErrorDescriber();

        /// <summary>
        /// Example: a key GUID and regNumber 42 give
        /// "sentinelproxy/api/v1.0/productkey/&lt;hyphenated guid&gt;/regnum/42", resolved against
        /// Address.
        /// </summary>
        private string ActivationUri(ProductKey key, ulong regNumber) => $"sentinelproxy/api/v1.0/productkey/{key.Value.ToString()}/regnum/{regNumber}";

        private string UpdateUri => "sentinelproxy/api/v1.0/updatekey";

        public System.Uri Address
        {
            get => _client.BaseAddress;
            set => _client.BaseAddress = value;
        }


        /// <summary>
        /// Goes out as the Authorization header on every request made through this instance.
        /// </summary>
        public AuthenticationHeaderValue Authentication
        {
            get => _client.DefaultRequestHeaders.Authorization;
            set => _client.DefaultRequestHeaders.Authorization = value;
        }

        public async Task<EmsProxyActivationResult> Activate(ProductKey key, ulong regNumber, string c2v)
        {
            var response = await _client.PostAsync(ActivationUri(key, regNumber), CreateActivationHttpContent(c2v));
            return await CreateActivationResultAsync(response);
        }

        public async Task<EmsProxyActivationResult> Update(string c2v)
        {
            var response = await _client.PostAsync(UpdateUri, CreateUpdateHttpContent(c2v));
            return await CreateUpdateResultAsync(response);
        }

        private HttpContent CreateActivationHttpContent(string c2v)
        {
            // Clearing CharSet removes the charset parameter, so Content-Type is sent as plain
            // "application/xml" while the body is still UTF-8 encoded.
            return new StringContent(c2v, Encoding.UTF8, "application/xml")
            {
                Headers = { ContentType = { CharSet = null } }
            };
        }

        private HttpContent CreateUpdateHttpContent(string c2v)
        {
            return new StringContent(c2v, Encoding.UTF8, "application/xml")
            {
                Headers = { ContentType = { CharSet = null } }
            };
        }

        private async Task<EmsProxyActivationResult> CreateActivationResultAsync(HttpResponseMessage response)
        {
            // Any non-200 status, including 204, becomes an EmsProxyError whose description is the
            // raw response body.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var message = await response.Content.ReadAsStringAsync();
                return EmsProxyActivationResult.Failed(ErrorDescriber.EmsProxyError(message));
            }

            try
            {
                var root = XDocument.Parse(await response.Content.ReadAsStringAsync());
                // A missing element or attribute anywhere in this chain throws
                // NullReferenceException, which the catch below turns into an "XML error" result.
                // The same happens when ulong.Parse meets a non-numeric or negative id.
                var id = root.Root.Element("haspscope").Element("vendor").Element("hasp").Attribute("id").Value;

                // V2C is the re-serialised document, so it lacks any XML declaration and may
                // differ in whitespace from the received body. For example, hasp id "123" gives
                // Key.Number 123.
                return EmsProxyActivationResult.Success(root.ToString(), new Key() { Number = ulong.Parse(id), Type = KeyType.Software });
            }
            catch (System.Exception ex)
            {
                return EmsProxyActivationResult.Failed(new Error { Code = "XML error", Description = ex.Message });
            }
        }

        private async Task<EmsProxyActivationResult> CreateUpdateResultAsync(HttpResponseMessage response)
        {
            // For updates a 204 reply is checked first and reported as "NoUpdates" rather than as
            // a proxy error.
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                var error = new Error { Code = "NoUpdates", Description = "Нет обновлений для ключа" };
                return EmsProxyActivationResult.Failed(error);
            }

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var message = await response.Content.ReadAsStringAsync();
                return EmsProxyActivationResult.Failed(ErrorDescriber.EmsProxyError(message));
            }

            try
            {
                var root = XDocument.Parse(await response.Content.ReadAsStringAsync());
                var id = root.Root.Element("haspscope").Element("vendor").Element("hasp").Attribute("id").Value;

                return EmsProxyActivationResult.Success(root.ToString(), new Key() { Number = ulong.Parse(id), Type = KeyType.Software });
            }
            catch (System.Exception ex)
            {
                return EmsProxyActivationResult.Failed(new Error { Code = "XML error", Description = ex.Message });
            }
        }
    }

    public class EmsProxyErrorDescriber
    {
        public virtual Error DefaultError() => new Error { Code = "DefaultError", Description = "Неизвестная ошибка" };

        public virtual Error EmsProxyError(string message) => new Error { Code = "EmsProxyError", Description = message };
    }

    /// <summary>
    /// Failed hides Result.Failed so callers get the derived type, with V2C and Key left null.
    /// </summary>
    public class EmsProxyActivationResult : Result
    {
        public string V2C { get; private set; }

        public Key Key { get; private set; }

        public static new EmsProxyActivationResult Failed(params Error[] errors)
        {
            var result = new EmsProxyActivationResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public static EmsProxyActivationResult Success(string v2c, Key key) => new EmsProxyActivationResult()
        {
            Succeeded = true,
            V2C = v2c,
            Key = key
        };
    }

}
