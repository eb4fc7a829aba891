/*
 * Network tests for WebUti. The HTTP test runs a small HttpListener on a background thread: /page
 * returns fixed HTML, /file returns a 250000-byte pattern with support for a single Range header,
 * a POST echoes its body after "got ", /slow waits three seconds first, and any other GET or HEAD
 * gets 404. The FTP and SMTP tests need servers whose address, login, file root and mail log come
 * from TELTAZO_TEST_* environment variables. The last test checks the ping target, local address
 * detection and the IPv4-to-integer conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TeltaZo.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; the listener is stopped at once so the HTTP
        /// server can take that port.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string Env(string name) { return Environment.GetEnvironmentVariable(name); }

        [Fact]
        public void HttpReadWriteAndDownload()
        {
            // Bytes repeat every 251, so a range at a given offset has known content: offset 10
            // starts 10, 11, 12.
            var file = new byte[250000];
            for (int i = 0; i < file.Length; i++) file[i] = (byte)(i % 251);
            string url = "http://127.0.0.1:" + FreePort() + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var server = new Thread(() =>
                {
                    try
                    {
                        // Serves requests until listener.Stop makes GetContext throw; the empty
                        // catch then ends the thread.
                        while (true)
                        {
                            var ctx = listener.GetContext();
                            byte[] body;
                            var req = ctx.Request;
                            if (req.Url.AbsolutePath == "/slow")
                                Thread.Sleep(3000);
                            if (req.HttpMethod == "POST")
                                body = Encoding.UTF8.GetBytes("got " + new StreamReader(req.InputStream).ReadToEnd());
                            else if (req.Url.AbsolutePath == "/page")
                                body = Encoding.UTF8.GetBytes("<html><body>Ciao</body></html>");
                            else if (req.Url.AbsolutePath == "/file")
                                body = file;
                            else { ctx.Response.StatusCode = 404; ctx.Response.Close(); continue; }
                            var range = req.Headers["Range"];
                            if (range != null)
                            {
                                // "bytes=10-12" loses its six-character prefix, leaving 10 and 12;
                                // the inclusive range gives three bytes and status 206.
                                var r = range.Substring(6).Split('-');
                                int from = int.Parse(r[0]), to = int.Parse(r[1]);
                                var part = new byte[to - from + 1];
                                Array.Copy(body, from, part, 0, part.Length);
                                body = part;
                                ctx.Response.StatusCode = 206;
                            }
                            ctx.Response.ContentLength64 = body.Length;
                            // A HEAD request gets the length header but no body.
                            if (req.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(body, 0, body.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                // A background thread does not keep the test process alive if the loop is still
                // waiting.
                server.IsBackground = true;
                server.Start();

                Assert.Equal("<html><body>Ciao</body></html>", WebUti.ReadHtmlAsString(url + "page", Encoding.UTF8));
                // The server answers 404 here, and the test expects null rather than an exception.
                Assert.Null(WebUti.ReadHtmlAsString(url + "missing"));
                Assert.Equal(new byte[] { 10, 11, 12 }, WebUti.ReadHtml(url + "file", offset: 10, size: 3));
                Assert.Equal(file, WebUti.ReadHtml(url + "file"));
                // The echo shows è passing through UTF-8 both ways.
                Assert.Equal("got a=1&b=è", WebUti.WriteData(url + "post", "a=1&b=è", Encoding.UTF8));
                Assert.Equal("got xyz", WebUti.WriteData(url + "post", Encoding.UTF8.GetBytes("xyz"), Encoding.UTF8));

                Assert.Equal(file.Length, WebUti.FileLength(url + "file"));
                Assert.True(WebUti.FileExists(url + "file"));
                Assert.False(WebUti.FileExists(url + "missing"));

                string target = Path.GetTempFileName();
                try
                {
                    var progress = new List<double>();
                    WebUti.DownloadFile(url + "file", target, (done, total, ratio) => progress.Add(ratio));
                    Assert.Equal(file, File.ReadAllBytes(target));
                    // The progress callback must end at a ratio of exactly 1.0.
                    Assert.Equal(1.0, progress[progress.Count - 1]);
                }
                finally { File.Delete(target); }
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.Null(WebUti.WriteData(url + "slow", "x", timeoutMillis: 1000));
                // The server waits three seconds, so finishing within 2.5 s shows the one-second
                // timeout ended the call, which then returns null.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 2500);
                listener.Stop();
            }
        }

        [Fact]
        public void FtpUploadQueryDownloadDelete()
        {
            var uri = new Uri(Env("TELTAZO_TEST_FTP"));
            string user = Env("TELTAZO_TEST_FTP_USER"), pass = Env("TELTAZO_TEST_FTP_PASSWORD");
            string root = Env("TELTAZO_TEST_FTP_ROOT");
            // The FTP address is host:port/path with no scheme, the form these WebUti calls take.
            string host = uri.Host, path = "net/a.txt", url = uri.Host + ":" + uri.Port + "/" + path;
            var data = Encoding.UTF8.GetBytes("ftp content");

            Assert.False(WebUti.FtpFileExists(url, user, pass));
            WebUti.FtpUpload(new MemoryStream(data), url, user, pass, null, true);
            // The upload is checked on disk under the server's root folder, which must be
            // reachable from the test machine.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(root, "net", "a.txt")));
            Assert.True(WebUti.FtpFileExists(host, uri.Port, user, pass, path));
            Assert.Equal(data.Length, WebUti.FtpFileSize(host, uri.Port, user, pass, path));
            // The server's file date may differ slightly from the local write time, so two minutes
            // of tolerance are allowed.
            Assert.True(Math.Abs((WebUti.FtpFileDate(url, user, pass) - File.GetLastWriteTime(Path.Combine(root, "net", "a.txt"))).TotalMinutes) < 2);

            string target = Path.GetTempFileName();
            try
            {
                WebUti.FtpDownload(host, uri.Port, user, pass, path, target);
                Assert.Equal(data, File.ReadAllBytes(target));
            }
            finally { File.Delete(target); }

            WebUti.FtpDelete(url, user, pass);
            Assert.False(WebUti.FtpFileExists(url, user, pass));
            // After deletion the size query returns a null value.
            Assert.True(WebUti.FtpFileSize(host, uri.Port, user, pass, path).IsNull());
        }

        [Fact]
        public void SendMailDeliversHtmlWithPlainText()
        {
            string log = Env("TELTAZO_TEST_SMTP_LOG");
            var msg = new MailMessage(new MailAddress("other@example.com", "Other"), new MailAddress("to@example.com"));
            msg.Subject = "Test " + Guid.NewGuid();
            msg.Body = "<p>Hello<br />l'ordine è partito</p>";
            msg.IsBodyHtml = true;
            // Sent with the sender's login: the test expects that address as From, and the
            // message's own From moved to Reply-To.
            WebUti.SendMail("127.0.0.1:" + Env("TELTAZO_TEST_SMTP_PORT"), "sender@example.com", "pw", msg);

            string text = "";
            // Polls the server's log for up to five seconds (50 × 100 ms), keeping only the text
            // from the last MESSAGE FOLLOWS before this subject.
            for (int i = 0; i < 50 && !text.Contains("END MESSAGE"); i++)
            {
                Thread.Sleep(100);
                text = File.ReadAllText(log).Replace("\r", "");
                int at = text.IndexOf("Subject: " + msg.Subject);
                text = at < 0 ? "" : text.Substring(text.LastIndexOf("MESSAGE FOLLOWS", at));
            }
            Assert.Contains("From: \"Other\" <sender@example.com>", text);
            Assert.Contains("Reply-To: \"Other\" <other@example.com>", text);
            // The plain-text part is expected from the HTML: the br becomes a line break, the tags
            // go, and è is sent quoted-printable as =C3=A8, its UTF-8 bytes.
            Assert.Matches("text/plain[^\n]*\n[^\n]*\n\nHello\nl'ordine =C3=A8 partito\n", text);
            Assert.Matches("text/html[^\n]*\n[^\n]*\n\n<p>Hello<br />l'ordine =C3=A8 partito</p>", text);
        }

        [Fact]
        public void PingAndIpAddresses()
        {
            // Pinging the loopback address makes the availability check independent of outside
            // networks.
            Defs.pingForInternetConnectionAvailabilityDefault = "127.0.0.1";
            Assert.True(WebUti.isInternetConnectionAvailable);
            var own = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).First(u => u.Address.AddressFamily == AddressFamily.InterNetwork);
            Assert.True(own.Address.IsLocalIPAddress());
            Assert.False(IPAddress.Parse("198.51.100.7").IsLocalIPAddress());
            Assert.Equal(16909060L, WebUti.FromIPToInteger("1.2.3.4"));
            Assert.Equal(3232235777L, WebUti.FromIPToInteger("192.168.1.1"));
            Assert.Equal(0L, WebUti.FromIPToInteger("not an ip"));
        }
    }
}
