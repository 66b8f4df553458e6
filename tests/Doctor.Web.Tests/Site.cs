/*
 * Starts the built site once for all tests of the "site" collection and sends requests to it as a
 * chosen customer. The constructor finds the repository root, picks a free loopback port, launches
 * the launcher under mono on that port, and waits until the port accepts connections. Each Send
 * uses a fresh HttpClient that names the customer in a "customer" cookie and neither follows
 * redirects nor keeps cookies; Get adds a 200 check. Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Doctor.Web.Tests
{
    /// <summary>The built site started with the launcher on a free 127.0.0.1 port, once for all the tests.</summary>
    public sealed class Site : IDisposable
    {
        private readonly Process process;
        public Uri Root { get; }

        public Site()
        {
            // The loop climbs from the test output folder until it finds Doctor.slnx; TrimEnd('/')
            // is needed because GetDirectoryName of "a/b/" returns "a/b" rather than "a".
            var repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Doctor.slnx"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            // Binding to port 0 makes the OS pick a free port, and the listener is stopped so the
            // launcher can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Root = new Uri("http://127.0.0.1:" + port + "/");
            process = Process.Start(new ProcessStartInfo("mono", $"web/bin/Launcher.exe web {port}")
            {
                WorkingDirectory = repo,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Tries 0 to 119 swallow the SocketException and sleep 500 ms, about a minute in all;
            // at try 120 the filter is false and the exception ends the fixture's construction.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    // A successful connect means the site is listening, so the loop ends.
                    using (var client = new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException) when (tries < 120)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>A GET or, with a form, a POST as the customer with that id; redirects are not followed.</summary>
        public HttpResponseMessage Send(string path, int customer, IDictionary<string, string> form = null) =>
            Send(path, customer, form == null ? null : new FormUrlEncodedContent(form));

        /// <summary>A GET or, with a body (e.g. multipart or raw bytes), a POST as the customer with that id.</summary>
        public HttpResponseMessage Send(string path, int customer, HttpContent content)
        {
            // Turning off cookies lets the manual Cookie header go out unchanged and leaves
            // Set-Cookie on the response for tests to read.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
            using (var client = new HttpClient(handler) { BaseAddress = Root, Timeout = TimeSpan.FromMinutes(3) })
            {
                var request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, path);
                request.Headers.Add("Cookie", "customer=" + customer);
                request.Content = content;
                var response = client.SendAsync(request).Result;
                // Buffering the body lets callers read the content after the client is disposed.
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }

        /// <summary>
        /// Without a customer id, requests go as Customers.Doctor.
        /// </summary>
        public string Get(string path, int customer = Customers.Doctor)
        {
            var response = Send(path, customer);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
        }
    }

    /// <summary>
    /// ICollectionFixture makes xUnit create one Site for every test class in the "site" collection
    /// and dispose it after they all finish.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    /// <summary>Customers of stubs/data.json.</summary>
    public static class Customers
    {
        public const int Doctor = 1, Patient = 2, NoDoctor = 3, Guest = 4;
    }
}
