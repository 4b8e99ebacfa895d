/*
 * Tests how Init lays out and upgrades the schema. Each case runs against a fresh file in a
 * separate AppDomain, because database.Filename is set once per process. OwnFile runs the body in
 * that domain and returns any exception as text, and InOwnFile asserts that the text is null, so a
 * failure inside the domain fails the test with its message. The cases cover a new file, a
 * hand-built version-1 file with samples, and a file marked with a version above 5.
 */
using System;
using System.Collections;
using System.IO;
using TimeSprite1;
using Xunit;

/// <summary>
/// SqliteDb takes one file per process, so a case that needs a file of its own runs in an
/// AppDomain of its own.
/// </summary>
public class SchemaTests
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets the instance stay in the new domain while the test
    /// calls it through a proxy.
    /// </summary>
    class OwnFile : MarshalByRefObject
    {
        public string Run(Action<database> body)
        {
            try
            {
                // The Guid gives each run its own directory, so no case finds a file left by
                // another.
                database.Filename = Path.Combine(Path.GetTempPath(), "timetracker-" + Guid.NewGuid().ToString("N"), "time.db");
                using (database d = new database())
                    body(d);
                return null;
            }
            catch (Exception e)
            {
                // The exception is returned as a string rather than thrown across the domain
                // boundary.
                return e.ToString();
            }
        }
    }

    static void InOwnFile(Action<database> body)
    {
        // The new domain reuses the current setup information so that it loads the same test
        // assemblies.
        AppDomain domain = AppDomain.CreateDomain("own file", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            OwnFile runner = (OwnFile)domain.CreateInstanceAndUnwrap(typeof(OwnFile).Assembly.FullName, typeof(OwnFile).FullName);
            Assert.Null(runner.Run(body));
        }
        finally
        {
            // The domain is unloaded in finally, so it is released even when the assertion fails.
            AppDomain.Unload(domain);
        }
    }

    [Fact]
    public void InitCreatesVersion5AndRaisesRetentionOnce()
    {
        InOwnFile(d =>
        {
            d.Init();
            Assert.Equal(5, d.UserVersion);
            Assert.True(database.Created);
            // Init raises a retention of 30 to 9999 and records RetainExtended as 1. The third
            // Init leaves 30 alone, so the raise happens only once.
            d.Retain = 30;
            d.Init();
            Assert.Equal(9999, d.Retain);
            Assert.Equal(1, d.RetainExtended);
            d.Retain = 30;
            d.Init();
            Assert.Equal(30, d.Retain);
        });
    }

    [Fact]
    public void InitUpgradesAVersion1FileWithItsSamples()
    {
        InOwnFile(d =>
        {
            DateTime t = new DateTime(2005, 3, 1, 10, 0, 0);
            // These statements build a version-1 layout by hand, with times stored as Ticks. Only
            // the middle sample, "Planning", gets obstype 1.
            d.Exec("CREATE TABLE obs (time INTEGER PRIMARY KEY, window TEXT, obstype INTEGER);");
            d.Exec("CREATE TABLE settings (setting TEXT PRIMARY KEY, value INTEGER);");
            d.Exec("CREATE TABLE defined_groups (groupid INTEGER PRIMARY KEY AUTOINCREMENT, lastpicked INTEGER, name TEXT UNIQUE);");
            d.Exec("CREATE TABLE group_map (title TEXT PRIMARY KEY, ixDefinedGroups INTEGER);");
            d.UserVersion = 1;
            SqliteQuery q = d.Prepare("INSERT INTO obs (time, window, obstype) VALUES ($time, $window, $type);");
            string[] windows = { "Inbox - Mail", "Planning", "Inbox - Mail" };
            for (int i = 0; i < 3; i++)
            {
                q.Bind("$time", t.AddMinutes(i).Ticks);
                q.Bind("$window", windows[i]);
                q.Bind("$type", i == 1 ? 1 : 0);
                q.Step();
                q.Reset();
            }
            q.Dispose();

            d.Init();

            Assert.Equal(5, d.UserVersion);
            // Created is false because this Init upgraded an existing file rather than making a
            // new one.
            Assert.False(database.Created);
            ArrayList r = d.GetRecords(t, t.AddHours(1));
            Assert.Equal(3, r.Count);
            Assert.Equal("Planning", ((ActivityRecord)r[1]).Activity);
            // After the upgrade a defined group named "Planning" exists and is included in the
            // timesheet.
            Assert.True(d.DefinedGroupExists("Planning"));
            Assert.Equal(TimeSheetStatus.Included, d.IncludeGroupInTimesheet("Planning"));
            d.SetCase(t.Ticks, 12);
            // One sample carries case 12 in this span, and GetCaseTime reports 1.
            Assert.Equal(1, d.GetCaseTime(12, t, t.AddHours(1)));
        });
    }

    [Fact]
    public void InitRefusesALaterVersion()
    {
        InOwnFile(d =>
        {
            d.UserVersion = 6;
            // A file marked 6, above the version Init creates, is refused with an
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => d.Init());
        });
    }
}
