/*
 * Talks to the EMS web-service API over one HttpClient to log a customer in by product key, log
 * out, create a customer, and activate a C2V fingerprint either against a product key or as a
 * target activation. Each public method builds request content, sends it to a path resolved
 * against Address, and passes the response to a private handler. That handler accepts one expected
 * status code and builds a Result. Login stores the returned session id in SessionId and a
 * successful logout clears it, so IsLogin reflects the last such outcome. Activation handlers
 * return V2C text plus a software Key parsed from its hasp id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Caldato.Sentinel
{
    /// <summary>
    /// Wraps a product key as a Guid. The string constructor uses Guid.Parse, so a malformed string
    /// throws FormatException and null throws ArgumentNullException.
    /// </summary>
    public class ProductKey
    {
        public ProductKey(string key) : this(Guid.Parse(key)) { }

        public ProductKey(Guid key) => Value = key;

        public Guid Value { get; set; }
    }

    public class EmsActivationResult : Result
    {
        public string V2C { get; private set; }

        public Key Key { get; private set; }

        public static new EmsActivationResult Failed(params Error[] errors)
        {
            var result = new EmsActivationResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public static EmsActivationResult Success(string v2c, Key key) => new EmsActivationResult()
        {
            Succeeded = true,
            V2C = v2c,
            Key = key
        };
    }

    /// <summary>
    /// The login handler below passes only the session id, so the redirect flag and registration
    /// level keep their defaults, false and Desired.
    /// </summary>
    public class EmsCustomerLoginResult : Result
    {
        public Guid SessionId { get; private set; }

        public bool RedirectToRegistration { get; private set; }

        public RegistrationRequireds RegistrationRequired { get; private set; }

        public static new EmsCustomerLoginResult Failed(params Error[] errors)
        {
            var result = new EmsCustomerLoginResult() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public static EmsCustomerLoginResult Success(Guid sessionId, bool redirectToRegistration = false, RegistrationRequireds registrationRequired = RegistrationRequireds.Desired) => new EmsCustomerLoginResult()
        {
            Succeeded = true,
            SessionId = sessionId,
            RedirectToRegistration = redirectToRegistration,
            RegistrationRequired = registrationRequired
        };
    }
    public class EmsCustomer
    {
        public string Email { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }
    }

    public class EmsService
    {
        private HttpClient _client = new HttpClient();

        /// <summary>
        /// Paths beginning with "/" resolve from the host root of Address, while those without it
        /// resolve relative to its path. A base address with a path prefix keeps that prefix only
        /// for the latter.
        /// </summary>
        private string CustomerLoginByProductKeyRequestUri => "/ems/v78/ws/loginByProductKey.ws";

        private string LogOutRequestUri => "/ems/v78/ws/logout.ws";

        private string CustomerRequestUri => "ems/v78/ws/customer.ws";

        private string ActivationUri(ProductKey key) => $"ems/v78/ws/productKey/{key.Value.ToString()}/activation.ws";

        private string ActivationTarget => "/ems/v78/ws/activation/target.ws";

        public EmsErrorDescriber ErrorDescriber { get; set; } = new EmsErrorDescriber();

        public System.Uri Address
        {
            get => _client.BaseAddress;
            set => _client.BaseAddress = value;
        }

        /// <summary>
        /// Guid.Empty means no session. It is set only by a successful login and reset only by a
        /// successful logout.
        /// </summary>
        public Guid SessionId { get; private set; } = Guid.Empty;

        public bool IsLogin { get => SessionId != Guid.Empty; }


        /// <summary>
        /// Авторизация по ключу
        /// </summary>
        public async Task<EmsCustomerLoginResult> CustomerLoginAsync(ProductKey key)
        {
            var response = await _client.PostAsync(CustomerLoginByProductKeyRequestUri, CreateLoginHttpContent(key));

            return await CustomerLoginResultAsync(response);
        }

        /// <summary>
        /// Разлогинивание
        /// </summary>
        public async Task<Result> LogoutAsync()
        {
            var response = await _client.PostAsync(LogOutRequestUri, null);
            return await LogoutResultAsync(response);
        }

        /// <summary>
        /// Создание пользователя
        /// </summary>
        public async Task<Result> CreateCustomerAsync(EmsCustomer customer)
        {
            // Uses PUT, and only a 201 Created reply is treated as success.
            var response = await _client.PutAsync(CustomerRequestUri, CreateCreateCustomerHttpContent(customer));
            return await CreateCustomerResultAsync(response);
        }

        /// <summary>
        /// Активация фингерпринта с заданным ключом
        /// </summary>
        public async Task<EmsActivationResult> Activate(ProductKey key, string c2v)
        {
            // The C2V travels wrapped in an activation XML envelope, unlike ActivateTarget, which
            // posts it as the bare body.
            var response = await _client.PostAsync(ActivationUri(key), CreateActivationHttpContent(c2v));
            return await CreateActivationResultAsync(response);
        }

        /// <summary>
        /// Активация для фингерпринта
        /// </summary>
        public async Task<EmsActivationResult> ActivateTarget(string c2v)
        {
            var response = await _client.PostAsync(ActivationTarget, CreateActivationTargetHttpContent(c2v));
            return await CreateActivationTargetResultAsync(response);
        }

        private HttpContent CreateLoginHttpContent(ProductKey key)
        {
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("productKey", key.Value.ToString())
            };

            // Encodes as application/x-www-form-urlencoded, giving a body of
            // productKey=<hyphenated guid>.
            return new FormUrlEncodedContent(values);
        }

        private HttpContent CreateCreateCustomerHttpContent(EmsCustomer customer)
        {
            // Produces <customer><type>ind</type><defaultContact>…</defaultContact></customer>.
            // Null contact fields are left out, but empty strings still yield empty elements. For
            // example, with only Email set, defaultContact holds just emailId.
            var xml = new XDocument();
            xml.Add(new XElement("customer"));
            xml.Root.Add(new XElement("type", "ind"));

            var defaultContact = new XElement("defaultContact");

            if (customer.Email != null)
            {
                defaultContact.Add(new XElement("emailId", customer.Email));
            }

            if (customer.FirstName != null)
            {
                defaultContact.Add(new XElement("firstName", customer.FirstName));
            }

            if (customer.MiddleName != null)
            {
                defaultContact.Add(new XElement("middleName", customer.MiddleName));
            }

            if (customer.LastName != null)
            {
                defaultContact.Add(new XElement("lastName", customer.LastName));
            }

            xml.Root.Add(defaultContact);

            return new StringContent(xml.ToString(), Encoding.UTF8, "application/xml");
        }

        private HttpContent CreateActivationHttpContent(string c2v)
        {
            var xml = new XDocument();
            // XCData keeps the C2V's own markup as text inside attributeValue instead of nesting
            // it as child elements.
            xml.Add(new XElement("activation",
                new XElement("activationInput",
                    new XElement("activationAttribute",
                        new XElement("attributeName", "C2V"),
                        new XElement("attributeValue", new XCData(c2v))),
                    new XElement("comments", "Утилита активации Далион. Activation"))));

            return new StringContent(xml.ToString(), Encoding.UTF8, "application/xml");
        }

        private HttpContent CreateActivationTargetHttpContent(string c2v)
        {
            // The C2V is the entire body here, sent as application/xml with a UTF-8 charset
            // parameter.
            return new StringContent(c2v, Encoding.UTF8, "application/xml");
        }

        // LOGIN
        private async Task<EmsCustomerLoginResult> CustomerLoginResultAsync(HttpResponseMessage response)
        {
            // Any status other than 200 becomes an EmsError carrying the response body and leaves
            // SessionId unchanged.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var message = await response.Content.ReadAsStringAsync();
                return EmsCustomerLoginResult.Failed(ErrorDescriber.EmsError(message));
            }

            // Unlike the activation handlers there is no catch here. Unparsable XML, a missing
            // /EMSResponse/sessionId or a value that is not a GUID throws to the caller.
            var root = XDocument.Parse(await response.Content.ReadAsStringAsync());

            var sessionId = root.XPathSelectElement("/EMSResponse/sessionId").Value;
            var sessionIdGuid = Guid.Parse(sessionId);

            // Stored before returning so IsLogin turns true for later calls on this instance.
            SessionId = sessionIdGuid;

            return EmsCustomerLoginResult.Success(sessionIdGuid);
        }

        // LOGOUT
        private async Task<Result> LogoutResultAsync(HttpResponseMessage response)
        {
            // Only 204 No Content counts as a logout; on any other status SessionId keeps its
            // value.
            if (response.StatusCode != System.Net.HttpStatusCode.NoContent)
            {
                var message = await response.Content.ReadAsStringAsync();
                return Result.Failed(ErrorDescriber.EmsError(message));
            }

            SessionId = Guid.Empty;

            // Returns the shared Result.Success instance rather than a new object.
            return Result.Success;
        }

        private async Task<Result> CreateCustomerResultAsync(HttpResponseMessage response)
        {
            if (response.StatusCode != System.Net.HttpStatusCode.Created)
            {
                var message = await response.Content.ReadAsStringAsync();
                return Result.Failed(ErrorDescriber.EmsError(message));
            }

            return Result.Success;
        }

        private async Task<EmsActivationResult> CreateActivationResultAsync(HttpResponseMessage response)
        {
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var message = await response.Content.ReadAsStringAsync();
                return EmsActivationResult.Failed(ErrorDescriber.EmsError(message));
            }

            try
            {
                var root = XDocument.Parse(await response.Content.ReadAsStringAsync());

                // The reply carries the V2C as text in activationString, and that text is parsed a
                // second time to read the hasp id. Any missing element or bad id lands in the
                // catch as "XML error".
                var content = root.Root.Element("activationOutput").Element("activationString").Value;

                var uidRoot = XDocument.Parse(content);
                var id = uidRoot.Root.Element("haspscope").Element("vendor").Element("hasp").Attribute("id").Value;

                // Returns the inner V2C string as received, not the outer reply. For example, hasp
                // id "77" yields Key.Number 77 of type Software.
                return EmsActivationResult.Success(content, new Key() { Number = ulong.Parse(id), Type = KeyType.Software });
            }
            catch (System.Exception ex)
            {
                return EmsActivationResult.Failed(new Error { Code = "XML error", Description = ex.Message });
            }
        }

        private async Task<EmsActivationResult> CreateActivationTargetResultAsync(HttpResponseMessage response)
        {
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var message = await response.Content.ReadAsStringAsync();
                return EmsActivationResult.Failed(ErrorDescriber.EmsError(message));
            }

            try
            {
                // The whole body is the V2C, returned unchanged after being parsed only to extract
                // the key number.
                var content = await response.Content.ReadAsStringAsync();

                var root = XDocument.Parse(content);

                var id = root.Root.Element("haspscope").Element("vendor").Element("hasp").Attribute("id").Value;

                return EmsActivationResult.Success(content, new Key() { Number = ulong.Parse(id), Type = KeyType.Software });
            }
            catch (System.Exception ex)
            {
                return EmsActivationResult.Failed(new Error { Code = "XML error", Description = ex.Message });
            }
        }
    }
}
