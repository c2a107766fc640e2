/*
 * Tests check text lookup in the string table and redirect resolution in the model. Both use a
 * model built from a null config. The redirect test runs a local HttpListener that answers a
 * single request with a 302, and expects the model to return the target address without requesting
 * it.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using moviecreatormodel;
using Xunit;

public class StringTableTests
{
    private static int FreePort()
    {
        // Port 0 lets the system pick a free port. Stopping the listener frees the port for
        // HttpListener to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void StringsComeFromTheTable()
    {
        var model = new CQuaroNex(null);
        Assert.Equal("Movie Editor", model.GetString("IDS_APPLICATION_NAME"));
        Assert.Equal("The file \"a.jpg\" was not found.", string.Format(model.GetString("IDS_ERROR_MESSAGE_MISSING_FILE"), "a.jpg"));
        // An unknown key comes back unchanged as its own text.
        Assert.Equal("IDS_NO_SUCH_TEXT", model.GetString("IDS_NO_SUCH_TEXT"));
    }

    [Fact]
    public async Task RedirectAddressIsAskedWithoutFollowingIt()
    {
        int port = FreePort();
        string prefix = "http://127.0.0.1:" + port + "/";
        using (var server = new HttpListener())
        {
            server.Prefixes.Add(prefix);
            server.Start();
            Task serve = Task.Run(() =>
            {
                // The server handles exactly one request, so following the redirect would go
                // unanswered.
                HttpListenerContext context = server.GetContext();
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = "/download/codec?lang=en";
                context.Response.Close();
            });
            // The relative Location header is resolved against the request address into a full
            // URL.
            Assert.Equal(prefix + "download/codec?lang=en", new CQuaroNex(null).GetRedirectURL(prefix + "redirect?code=en01"));
            // The server task must have finished within 5 s.
            Assert.Same(serve, await Task.WhenAny(serve, Task.Delay(5000)));
        }
        // A port with no listener and a null address both give an empty string.
        Assert.Equal("", new CQuaroNex(null).GetRedirectURL("http://127.0.0.1:" + FreePort() + "/redirect"));
        Assert.Equal("", new CQuaroNex(null).GetRedirectURL(null));
    }
}
