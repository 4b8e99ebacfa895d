/*
 * Runs SendRequest against a FogBugzStandIn on a free loopback port, with the server address and
 * credentials stored through a test database that FogBugzConnection also reads.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;

public class FogBugzTests
{
    [Fact]
    public void SendRequestLogsOnKeepsTheTokenAndReturnsTheReply()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        FogBugzStandIn server = new FogBugzStandIn(port, new[] { "me@example.com", "secret", "Jo Smith" });
        server.Start();
        try
        {
            NameValueCollection request = new NameValueCollection();
            request.Add("cmd", "viewPerson");
            using (database d = TestDb.Open())
            {
                d.FogBugzURL = "http://127.0.0.1:" + port + "/";
                d.FogBugzUser = "me@example.com";
                d.FogBugzPassword = "wrong";
                // A wrong password makes Logon throw with the server's error text and store no
                // token.
                ApplicationException refused = Assert.Throws<ApplicationException>(() => FogBugzConnection.SendRequest(request));
                Assert.Equal("Incorrect password or username", refused.Message);
                Assert.Null(d.FogBugzToken);

                d.FogBugzPassword = "secret";
                XmlDocument reply = FogBugzConnection.SendRequest(request);
                Assert.Equal("Jo Smith", reply.SelectSingleNode("//sFullName").InnerText);
                Assert.NotNull(d.FogBugzToken);
            }
        }
        finally
        {
            server.Stop();
        }
    }
}
