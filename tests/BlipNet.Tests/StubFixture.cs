using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace BlipNet.Tests
{
    /// <summary>Starts the API server stand-in (stubs/BlipApi, with its seed file) in-process on a free port.</summary>
    public sealed class StubFixture : IDisposable
    {
        readonly WebApplication app = BlipApi.Program.Create(new[] { "--urls", "http://127.0.0.1:0",
            "--seed", Path.Combine(AppContext.BaseDirectory, "seed.json"), "--Logging:LogLevel:Default=Warning" });

        public StubFixture()
        {
            app.Start();
        }

        /// <summary>A BlipService pointed at the stub, signed in as login (password "secret"), or anonymous.</summary>
        public BlipService Service(string login = null)
        {
            var service = login == null ? new BlipService() : new BlipService(login, "secret");
            service.ApiUri = app.Urls.First();
            return service;
        }

        public void Dispose() => app.StopAsync().Wait();
    }

    [CollectionDefinition("stub")]
    public class StubCollection : ICollectionFixture<StubFixture>
    {
    }
}
