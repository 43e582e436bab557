/*
 * Checks that ConfigManager.LoadConfiguration reads every setting from an XML stream and rejects a
 * setting that cannot be parsed, and that Tools.ComputeSha1 returns an uppercase hex digest.
 */
using System;
using System.IO;
using System.Text;
using BriveRa.Configuration;
using BriveRa.Utils;
using Ralvaza.Open311.Models;
using Xunit;

namespace BriveRa.Tests.Core
{
    public class ConfigAndTenantTests
    {
        [Fact]
        public void LoadConfiguration_ReadsEverySetting()
        {
            // Sets each configuration element once with a distinct value, so a setting read from
            // the wrong element would fail the assertions.
            const string xml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Config>
  <TenantType>Production</TenantType>
  <PrinetorCloudApiKey>citycloud-demo-key</PrinetorCloudApiKey>
  <PrinetorCloudBaseUrl>http://127.0.0.1:5311</PrinetorCloudBaseUrl>
  <GoogleApisBaseUrl>http://127.0.0.1:5312</GoogleApisBaseUrl>
  <TenantId>brive</TenantId>
  <TermsOfServiceVersion>3</TermsOfServiceVersion>
  <CityName>Brive</CityName>
  <DpoEmail>dpo@brive.example</DpoEmail>
  <CityHallLatitude>45.1589</CityHallLatitude>
  <CityHallLongitude>1.5331</CityHallLongitude>
  <GoogleLoginScope>email,profile</GoogleLoginScope>
</Config>";

            // LoadConfiguration takes a stream, so the XML is encoded to UTF-8 bytes in memory
            // instead of being written to a file.
            var config = ConfigManager.LoadConfiguration(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            Assert.Equal((TenantKindDTO.Production, "citycloud-demo-key", "http://127.0.0.1:5311", "http://127.0.0.1:5312", "brive", 3),
                (config.TenantType, config.PrinetorCloudApiKey, config.PrinetorCloudBaseUrl, config.GoogleApisBaseUrl, config.TenantId, config.TermsOfServiceVersion));
            Assert.Equal(("Brive", "dpo@brive.example", 45.1589, 1.5331, "email,profile"),
                (config.CityName, config.DpoEmail, config.CityHallLatitude, config.CityHallLongitude, config.GoogleLoginScope));
            // A non-numeric TermsOfServiceVersion makes loading throw InvalidOperationException
            // rather than giving a default value.
            Assert.Throws<InvalidOperationException>(() => ConfigManager.LoadConfiguration(new MemoryStream(Encoding.UTF8.GetBytes("<Config><TermsOfServiceVersion>x</TermsOfServiceVersion></Config>"))));
        }

        [Fact]
        public void ComputeSha1_IsUpperCaseHexOfUtf8()
        {
            // The digest must be 40 uppercase hex characters; its first five match the tenant code
            // "D9307" used in the cloud tests.
            Assert.Equal("D9307DF7E95404DA1407AE0BF07C724E581AD0E4", Tools.ComputeSha1("brive"));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Tools.ComputeSha1("abc"));
        }
    }
}
