/*
 * Checks LmService against a Licensing API implementation that reads its keys from the XML file
 * named by the SENTINEL_STANDIN_KEYS environment variable. The constructor rewrites that file
 * before every test with five keys, one for each branch of KeyTypeOf. Each test therefore sees the
 * same data whatever order the tests run in.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Caldato.Sentinel.Tests
{
    /// <summary>
    /// LmService as the pages call it, against the Licensing API stand-in with a keys file of its own.
    /// </summary>
    public class LmServiceTests
    {
        /// <summary>
        /// This is the same vendor code the bootstrapper gives the program's LmService.
        /// </summary>
        private readonly LmService _lmService = new LmService(new SbVendorCode());

        public LmServiceTests()
        {
            var keysFile = Path.Combine(Path.GetTempPath(), "sentinel-standin-keys.xml");
            // Ids descend from 500 to 100, so the expected sequence below follows the file order
            // rather than a sorted order.
            File.WriteAllText(keysFile,
                "<hasp_info>" +
                "<hasp id=\"500\" type=\"HASP-HL\"><configuration>hasphl</configuration></hasp>" +
                "<hasp id=\"400\" type=\"HASP-SL\"><configuration>haspsl-adminmode</configuration></hasp>" +
                "<hasp id=\"300\" type=\"HASP-SL\"><configuration>haspsl-usermode</configuration></hasp>" +
                "<hasp id=\"200\" type=\"HASP-SL\"><configuration>haspsl-legacy</configuration></hasp>" +
                "<hasp id=\"100\" type=\"HASP-SL\"><configuration>other</configuration></hasp>" +
                "</hasp_info>");
            // The variable is set for the whole process, so every test in it reads this one file
            // path.
            Environment.SetEnvironmentVariable("SENTINEL_STANDIN_KEYS", keysFile);
        }

        [Fact]
        public async Task FindKeysMapsEachKeyTypeAndConfiguration()
        {
            var result = await _lmService.FindKeysAsync();

            Assert.True(result.Succeeded);
            // Key 500 is HASP-HL, so it maps to Hardware despite configuration hasphl; key 100,
            // with configuration other, falls through to Unknown.
            Assert.Equal(
                new[] { (500UL, KeyType.Hardware), (400UL, KeyType.SoftwareAdminMode), (300UL, KeyType.SoftwareUserMode), (200UL, KeyType.Software), (100UL, KeyType.Unknown) },
                result.Keys.Select(k => (k.Number, k.Type)));
        }

        [Fact]
        public async Task C2VIsReadForAHeldKeyOnly()
        {
            var held = await _lmService.GetC2VAsync(400);
            // 999 matches no hasp element, so this call fails with KeyIdNotFound as its only error
            // code.
            var unknown = await _lmService.GetC2VAsync(999);

            Assert.True(held.Succeeded);
            Assert.Contains("id=\"400\"", held.C2V);
            Assert.False(unknown.Succeeded);
            Assert.Equal("KeyIdNotFound", unknown.Errors.Single().Code);
        }

        [Fact]
        public async Task FingerprintAndHostIdDescribeThisMachine()
        {
            var fingerprint = await _lmService.GetFingerprintAsync();
            var hostId = await _lmService.GetHostIdAsync();

            Assert.True(fingerprint.Succeeded);
            Assert.Contains("<host_fingerprint", fingerprint.Fingerprint);
            Assert.True(hostId.Succeeded);
            // HostName comes from the hostname element, while HostId holds the whole location
            // reply.
            Assert.Equal(Environment.MachineName, hostId.HostName);
            Assert.Contains("<location>", hostId.HostId);
        }

        [Fact]
        public async Task UpdateAndTransferAreRefusedWithTheStatusText()
        {
            var update = await _lmService.UpdateAsync("<hasp_info />");
            var transfer = await _lmService.GetH2HAsync("<location />", 400);

            // A failed result prints the Ошибка: prefix followed by StatusError's description,
            // which ends with the status name.
            Assert.Equal("Ошибка: Менеджер лицензий вернул ошибку InvalidUpdateData", update.ToString());
            Assert.Equal("Ошибка: Менеджер лицензий вернул ошибку RehostNotAllowed", transfer.ToString());
        }

        [Fact]
        public void VersionsAreReadFromTheApiAndTheLicenceManager()
        {
            // GetApiVersion joins major, minor and build, while GetLmVersion returns the version
            // element's text as given.
            Assert.Equal("1.0.0", _lmService.GetApiVersion());
            Assert.Equal("1.0", _lmService.GetLmVersion());
        }
    }
}
