using System;
using System.IO;
using AndroidHost;
using BriveRa.Configuration;
using BriveRa.Tests.Cloud;
using CityCloud;

namespace BriveRa.Tests.App
{
    /// <summary>What the app's tests share: a device folder of their own, the app started on the stand-in against CityCloud, and the settings given back.</summary>
    public abstract class AppTests : IDisposable
    {
        protected readonly CloudFixture _cloud;
        protected readonly string _data = Path.Combine(Path.GetTempPath(), "brivera-app-" + Guid.NewGuid().ToString("N"));
        private readonly Config _config = ConfigManager.Instance.Config;

        protected AppTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        public void Dispose()
        {
            ConfigManager.Instance.Config = _config;
            Directory.Delete(_data, true);
        }

        /// <summary>Starts the app on the device in <paramref name="device"/> (a folder under this test's), against CityCloud unless <paramref name="cloud"/> names another address.</summary>
        protected Phone Start(string device = "", string cloud = null) => Phone.Start(Path.Combine(_data, device), cloud: cloud ?? _cloud.App.BaseUrl());

        /// <summary>Started, the city of <paramref name="code"/> chosen, terms accepted, the location permission answered: the map.</summary>
        protected Phone OnTheMap(string code = "D9307", string permission = "positive", string device = "")
        {
            var phone = Start(device);
            phone.Do("type edittext " + code);
            phone.Do("tap abuttonAccept");
            phone.Do("dialog " + permission);
            return phone;
        }
    }
}
