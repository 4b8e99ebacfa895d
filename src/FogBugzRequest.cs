using System;
using System.Collections.Specialized;
using System.Text;
using System.Xml;

/// <summary>
/// Requests to the FogBugz XML API at the FogBugzURL setting.
/// </summary>
public partial class FogBugzConnection
{
    /// <summary>
    /// Finds the API on first use. Unless NoToken is set, the stored token is added to the request,
    /// logging on first with the stored user and password when there is none. Returns the reply.
    /// </summary>
    public static XmlDocument SendRequest(NameValueCollection Request, bool NoToken)
    {
        XmlDocument retval = null;
        StringBuilder url = null;
        int i;

        if (apiurl == null)
            FindApi();

        url = new StringBuilder(apiurl);
        for (i = 0; i < Request.Count; i++)
        {
            if (i > 0)
                url.Append('&');
            url.Append(Request.GetKey(i) + "=" + Uri.EscapeDataString(Request[i]));
        }
        if (!NoToken)
        {
            if (Token == null)
                Logon();
            url.Append("&token=" + Uri.EscapeDataString(_token));
        }

        retval = new XmlDocument();
        retval.Load(url.ToString());
        return retval;
    }

    /// <summary>
    /// Reads api.xml at the server's root and keeps the address of the API.
    /// </summary>
    static void FindApi()
    {
        database d = null;
        XmlDocument api = null;
        string root;

        d = new database();
        root = d.FogBugzURL;
        d.Dispose();

        api = new XmlDocument();
        api.Load(root + "api.xml");
        if (Int32.Parse(api.SelectSingleNode("/response/minversion").InnerText) > APIVersion)
            throw new ApplicationException("The FogBugz server needs a newer version of its API");
        apiurl = root + api.SelectSingleNode("/response/url").InnerText;
    }

    /// <summary>
    /// Logs on with the stored user and password and stores the token that comes back.
    /// </summary>
    static void Logon()
    {
        database d = null;
        NameValueCollection request = null;
        XmlDocument reply = null;
        XmlNode error = null;

        d = new database();
        request = new NameValueCollection();
        request.Add("cmd", "logon");
        request.Add("email", d.FogBugzUser);
        request.Add("password", d.FogBugzPassword);

        reply = SendRequest(request, true);
        error = reply.SelectSingleNode("/response/error");
        if (error != null)
        {
            d.Dispose();
            throw new ApplicationException(error.InnerText);
        }

        _token = reply.SelectSingleNode("/response/token").InnerText;
        d.FogBugzToken = _token;
        d.Dispose();
    }

    private static void GetPersonDetails()
    {
        NameValueCollection request = null;
        XmlDocument reply = null;

        request = new NameValueCollection();
        request.Add("cmd", "viewPerson");

        reply = SendRequest(request);
        _fullName = reply.SelectSingleNode("//sFullName").InnerText;
        _ixPerson = Int32.Parse(reply.SelectSingleNode("//ixPerson").InnerText);
    }
}
