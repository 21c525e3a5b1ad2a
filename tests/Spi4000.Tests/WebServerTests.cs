/*
 * Runs the web server on a free loopback port against a temporary root that holds two served
 * folders and a file outside them, then drives it with HttpClient. The server's constructor
 * reports its base address through a callback, and the client takes that address as its
 * BaseAddress, so requests can use paths such as /PDB_TagMap/. The tests cover the index and
 * folder pages, file downloads, and which uploads are taken or refused. Dispose stops the server
 * before the folders are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using PelneRix.WebServer;

namespace Spi4000.Tests
{
    public class WebServerTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "WebServerTests" + Guid.NewGuid().ToString("N"));
        private readonly CustomHttpListener m_Server;
        private readonly HttpClient m_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private string m_Reported;

        public WebServerTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Root, "PDB_TagMap"));
            Directory.CreateDirectory(Path.Combine(m_Root, "Logs"));
            File.WriteAllText(Path.Combine(m_Root, "PDB_TagMap", "map one.csv"), "a,b");
            // This file sits in the root, outside both served folders, so no request may return
            // it.
            File.WriteAllText(Path.Combine(m_Root, "secret.txt"), "outside");

            // Binding to port 0 lets the system pick a free port. The probe is then stopped so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // Logs is built with true and no extensions, PDB_TagMap with false and .csv .pdbxml.
            // The tests show that Logs refuses uploads and that PDB_TagMap takes only those
            // extensions, in any letter case.
            var folders = new List<WebserverItem>
            {
                new WebserverItem("Logs", Path.Combine(m_Root, "Logs"), "Log files", true),
                new WebserverItem("PDB_TagMap", Path.Combine(m_Root, "PDB_TagMap"), "This is for mapping", false, ".csv .pdbxml")
            };
            m_Server = new CustomHttpListener(folders, ip => m_Reported = ip, _ => { }, "http://127.0.0.1:" + port + "/");
            m_Server.SoftwareVersionNumber = "1.2.3";
            m_Server.InstrumentSN = "SN4711";
            // m_Reported is set by the server's callback during construction, and this line
            // depends on that callback having already run.
            m_Client.BaseAddress = new Uri(m_Reported);
        }

        public void Dispose()
        {
            m_Server.Stop();
            m_Client.Dispose();
            Directory.Delete(m_Root, true);
        }

        private Task<HttpResponseMessage> Upload(string folder, string fileName, string text)
        {
            var form = new MultipartFormDataContent();
            // The file goes in a form field named file, with the given name as its file name.
            form.Add(new StringContent(text), "file", fileName);
            return m_Client.PostAsync(folder + "/", form);
        }

        [Fact]
        public async Task ListsFoldersAndFilesAndServesAFile()
        {
            string index = await m_Client.GetStringAsync("/");
            Assert.Contains("1.2.3", index);
            Assert.Contains("SN4711", index);
            Assert.Contains("href=\"/PDB_TagMap/\"", index);
            Assert.Contains("This is for mapping", index);

            string folder = await m_Client.GetStringAsync("/PDB_TagMap/");
            // The space in the file name is percent-encoded in the link.
            Assert.Contains("href=\"/PDB_TagMap/map%20one.csv\"", folder);
            Assert.Contains("multipart/form-data", folder);
            Assert.DoesNotContain("<form", await m_Client.GetStringAsync("/Logs/"));

            Assert.Equal("a,b", await m_Client.GetStringAsync("/PDB_TagMap/map%20one.csv"));
        }

        [Fact]
        public async Task TakesUploadsOnlyWithTheFolderExtensionsAndInsideTheFolder()
        {
            Assert.True((await Upload("PDB_TagMap", "new.PDBXML", "<x/>")).IsSuccessStatusCode);
            Assert.Equal("<x/>", File.ReadAllText(Path.Combine(m_Root, "PDB_TagMap", "new.PDBXML")));

            Assert.Equal(HttpStatusCode.Forbidden, (await Upload("PDB_TagMap", "tool.exe", "x")).StatusCode);
            Assert.False(File.Exists(Path.Combine(m_Root, "PDB_TagMap", "tool.exe")));

            Assert.Equal(HttpStatusCode.Forbidden, (await Upload("Logs", "spilog.txt", "x")).StatusCode);
            Assert.False(File.Exists(Path.Combine(m_Root, "Logs", "spilog.txt")));

            // A name with a path lands in the folder itself.
            Assert.True((await Upload("PDB_TagMap", "../up.csv", "c")).IsSuccessStatusCode);
            Assert.True(File.Exists(Path.Combine(m_Root, "PDB_TagMap", "up.csv")));
            Assert.False(File.Exists(Path.Combine(m_Root, "up.csv")));
            // An encoded ../ in a download path does not reach the file in the root.
            Assert.Equal(HttpStatusCode.NotFound, (await m_Client.GetAsync("/PDB_TagMap/..%2Fsecret.txt")).StatusCode);
        }
    }
}
