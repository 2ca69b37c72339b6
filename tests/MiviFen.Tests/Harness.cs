using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using MiviFen.Phone;
using MiviFen.Server;
using Xunit;

// One phone per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiviFen.Tests
{
    /// <summary>
    /// A fresh server stand-in on a loopback port and the app started on the phone stand-in against it,
    /// with its own properties file and an empty cart.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public const string Mobile = "9876543210";
        public const string Hyderabad = "17.385044,78.486671";

        readonly WebApplication server;
        readonly string folder = Path.Combine(Path.GetTempPath(), "mivifen-tests", Guid.NewGuid().ToString("N"));
        public PhoneHost Phone { get; private set; }
        public Store Store => server.Services.GetRequiredService<Store>();

        public Harness(bool loggedIn = false)
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            var address = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Environment.SetEnvironmentVariable("MIVIFEN_SERVER", address);
            StandIn.PhoneDevice.LocationOn = true;
            StandIn.PhoneDevice.LocationPermitted = true;
            StandIn.PhoneDevice.Latitude = 17.385044;
            StandIn.PhoneDevice.Longitude = 78.486671;
            App.SQLiteDb.ClearAllAsync().Wait();
            Restart();
            if (loggedIn)
            {
                Run("type usernameTxt " + Mobile);
                Run("tap Login");
            }
        }

        /// <summary>The app started again on the same properties file, as after the phone restarts it.</summary>
        public string Restart()
        {
            Phone = PhoneHost.Start(Path.Combine(folder, "properties.json"));
            return Phone.Screen();
        }

        public string Run(string command) => Phone.Run(command);

        /// <summary>The server stops answering, as when it goes down under the app.</summary>
        public void StopServer() => server.StopAsync().GetAwaiter().GetResult();

        public void Dispose()
        {
            Phone.Stop();
            server.StopAsync().GetAwaiter().GetResult();
            server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
