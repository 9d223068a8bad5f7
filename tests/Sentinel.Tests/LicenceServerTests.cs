/*
 * Runs EmsProxyService and EmsService over HTTP against a StandInServer and checks that each
 * refused request comes back as a failed result carrying the refusal text. xUnit creates a new
 * instance of this class for every test, so each test gets its own port and its own server.
 * Dispose shuts that server down afterwards.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EmsStandIn;
using Xunit;

namespace Caldato.Sentinel.Tests
{
    /// <summary>
    /// EmsProxyService and EmsService against the licence-server stand-in on a free localhost port.
    /// </summary>
    public class LicenceServerTests : IDisposable
    {
        /// <summary>
        /// This code is sent as the key and also interpolated into the expected request paths, so
        /// both sides always agree.
        /// </summary>
        private const string ActivationCode = "0b5c3f7a-1d2e-4f60-8a9b-0c1d2e3f4a5b";

        private readonly Uri _address;
        private readonly StandInServer _server;

        public LicenceServerTests()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped at once so
            // the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The same address goes to the server and to each service, so both sides use the
            // chosen port.
            _address = new Uri($"http://localhost:{port}/");
            _server = new StandInServer(_address.ToString());
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public async Task ProxyActivationFailsWithTheRefusalText()
        {
            var proxy = new EmsProxyService { Address = _address };

            // Expects a single EmsProxyError whose description names the method and path, which
            // shows that the key and registration number 12345678 are placed in the URL path.
            var result = await proxy.Activate(new ProductKey(Guid.Parse(ActivationCode)), 12345678, "<hasp_info />");

            var error = Assert.Single(result.Errors);
            Assert.False(result.Succeeded);
            Assert.Equal("EmsProxyError", error.Code);
            Assert.Equal($"Запрос отклонён: POST /sentinelproxy/api/v1.0/productkey/{ActivationCode}/regnum/12345678", error.Description);
        }

        [Fact]
        public async Task ProxyUpdateWithoutContentMeansNoUpdates()
        {
            var proxy = new EmsProxyService { Address = _address };

            // A refused update with no content is reported as NoUpdates in the first error code.
            var result = await proxy.Update("<hasp_info />");

            Assert.False(result.Succeeded);
            Assert.Equal("NoUpdates", result.Errors.First().Code);
        }

        [Fact]
        public async Task RefusedLoginHoldsNoSession()
        {
            var ems = new EmsService { Address = _address };

            var result = await ems.CustomerLoginAsync(new ProductKey(ActivationCode));

            Assert.False(result.Succeeded);
            // A refused login must leave SessionId at Guid.Empty and IsLogin false.
            Assert.Equal(Guid.Empty, ems.SessionId);
            Assert.False(ems.IsLogin);
        }

        [Fact]
        public async Task CustomerCreationAndActivationsAreRefused()
        {
            var ems = new EmsService { Address = _address };

            var customer = await ems.CreateCustomerAsync(new EmsCustomer { Email = "user@example.com" });
            var activation = await ems.Activate(new ProductKey(ActivationCode), "<hasp_info />");
            var target = await ems.ActivateTarget("<hasp_info />");

            // The text of a failed result is the Ошибка: prefix followed by the description naming
            // the refused method and path.
            Assert.Equal("Ошибка: Запрос отклонён: PUT /ems/v78/ws/customer.ws", customer.ToString());
            Assert.Equal($"Ошибка: Запрос отклонён: POST /ems/v78/ws/productKey/{ActivationCode}/activation.ws", activation.ToString());
            Assert.Equal("Ошибка: Запрос отклонён: POST /ems/v78/ws/activation/target.ws", target.ToString());
        }
    }
}
