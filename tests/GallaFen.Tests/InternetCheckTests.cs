/*
 * Checks Utility.GetWebPageTitle against a local HTTP server. One test serves a single page and
 * expects its title back, and the other sends the request to a port with no listener and expects
 * an empty string. FreeAddress supplies the address for both tests.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace GallaFen
{
    public class InternetCheckTests
    {
        private static string FreeAddress()
        {
            // Port 0 lets the system pick an unused port. The listener is stopped at once, so the
            // port is released again rather than held.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public async Task GetWebPageTitleReadsTheServedTitle()
        {
            string url = FreeAddress();
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // The server answers exactly one request on a worker thread, and awaiting it after
                // the assertion surfaces any exception thrown while serving.
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext context = server.GetContext();
                    byte[] page = Encoding.UTF8.GetBytes("<html>\n<head>\n<title>TEST INFO</title>\n</head>\n</html>\n");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                });

                Assert.Equal("TEST INFO", Utility.GetWebPageTitle(url + "test.html", 5000));
                await serve;
            }
        }

        [Fact]
        public void GetWebPageTitleIsEmptyWhenNothingListens()
        {
            // Nothing listens on the released port, so the request cannot succeed, and the test
            // expects "" rather than an exception.
            Assert.Equal("", Utility.GetWebPageTitle(FreeAddress() + "test.html", 2000));
        }
    }
}
