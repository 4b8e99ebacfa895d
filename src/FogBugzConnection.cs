/*
 * Holds the per-process FogBugz session state in static fields, filled lazily on first use. Token
 * is read once from the database. FullName and ixPerson are both filled by one GetPersonDetails
 * call.
 */
using System.Collections.Specialized;
using System.Xml;

public partial class FogBugzConnection
{
    public FogBugzConnection()
    {
    }

    public static XmlDocument SendRequest(NameValueCollection Request)
    {
        XmlDocument retval;
        // Forwards the request to the two-argument overload with false as the second argument.
        retval = SendRequest(Request, false);
        return retval;
    }

    private static string Token
    {
        get
        {
            database d = null;

            // A null token from the database is not kept, so the database is read again on the
            // next access.
            if (_token == null)
            {
                d = new database();
                _token = d.FogBugzToken;
                d.Dispose();
            }


            return _token;
        }
    }

    private static string FullName
    {
        get
        {
            if (_fullName == null)
            {
                GetPersonDetails();
            }

            return _fullName;
        }
    }

    private static int ixPerson
    {
        get
        {
            // The check is on _fullName, not _ixPerson, because one GetPersonDetails call fills
            // both fields.
            if (_fullName == null)
            {
                GetPersonDetails();
            }

            return _ixPerson;
        }
    }

    const int APIVersion = 3;
    private static string apiurl;
    private static string _token;
    private static string _fullName;
    private static int _ixPerson;
}
