// A stand-in for the FogBugz server, which can't be had here: it serves the part of the FogBugz XML
// API that the library sends (api.xml, cmd=logon, cmd=viewPerson) over HTTP on 127.0.0.1, for the
// accounts given on its command line. It is not the real server.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

public class FogBugzStandIn
{
    class Account
    {
        public int ixPerson;
        public string Email, Password, FullName;
    }

    const int Version = 3;
    const int MinVersion = 1;

    readonly HttpListener listener = new HttpListener();
    readonly List<Account> accounts = new List<Account>();
    readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();

    /// <summary>
    /// Accounts come as email, password, full name, ...; each gets the next ixPerson from 1.
    /// </summary>
    public FogBugzStandIn(int Port, string[] Accounts)
    {
        for (int i = 0; i + 2 < Accounts.Length; i += 3)
            accounts.Add(new Account { ixPerson = accounts.Count + 1, Email = Accounts[i], Password = Accounts[i + 1], FullName = Accounts[i + 2] });
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
    }

    public static void Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: FogBugzStandIn.exe PORT EMAIL PASSWORD \"FULL NAME\" [EMAIL PASSWORD \"FULL NAME\" ...]");
            Environment.Exit(2);
        }
        string[] accountArgs = new string[args.Length - 1];
        Array.Copy(args, 1, accountArgs, 0, accountArgs.Length);
        new FogBugzStandIn(Int32.Parse(args[0]), accountArgs).Start();
        Console.WriteLine("FogBugz stand-in on http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(Answer(context.Request).ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    XDocument Answer(HttpListenerRequest Request)
    {
        string path = Request.Url.AbsolutePath;
        string cmd = Request.QueryString["cmd"];

        if (path == "/api.xml")
            return Response(new XElement("version", Version), new XElement("minversion", MinVersion), new XElement("url", "api.asp?"));
        if (path != "/api.asp")
            return Error(0, "No such page: " + path);
        if (cmd == "logon")
            return Logon(Request.QueryString["email"], Request.QueryString["password"]);
        if (cmd == "viewPerson")
            return ViewPerson(Request.QueryString["token"]);
        // Commands other than logon and viewPerson get error code 0 here, whereas the real FogBugz
        // API serves many more commands.
        return Error(0, "Command '" + cmd + "' is not served by this stand-in");
    }

    XDocument Logon(string Email, string Password)
    {
        foreach (Account a in accounts)
        {
            if (a.Email == Email && a.Password == Password)
            {
                string token = Guid.NewGuid().ToString("N");
                lock (tokens)
                    tokens[token] = a;
                return Response(new XElement("token", new XCData(token)));
            }
        }
        return Error(1, "Incorrect password or username");
    }

    /// <summary>
    /// Ignores any ixPerson or sEmail argument and always describes the account behind the token,
    /// while the real viewPerson can look up another person by those arguments.
    /// </summary>
    XDocument ViewPerson(string Token)
    {
        Account a = null;

        lock (tokens)
            if (Token != null)
                tokens.TryGetValue(Token, out a);
        if (a == null)
            return Error(3, "Not logged on");
        return Response(new XElement("person",
            new XElement("ixPerson", a.ixPerson),
            new XElement("sFullName", new XCData(a.FullName)),
            new XElement("sEmail", new XCData(a.Email))));
    }

    static XDocument Response(params object[] Content)
    {
        return new XDocument(new XElement("response", Content));
    }

    static XDocument Error(int Code, string Text)
    {
        return Response(new XElement("error", new XAttribute("code", Code), new XCData(Text)));
    }
}
