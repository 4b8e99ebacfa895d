/*
 * Tests that settings round-trip through the database and that the stored FogBugz token is dropped
 * when the server or user it belongs to changes. A second test ages samples and checks that
 * PurgeRecords removes them, together with any window and process that only they used.
 */
using System;
using TimeSprite1;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void StoresSettingsAndDropsTheTokenWhenServerOrUserChange()
    {
        using (database d = TestDb.Open())
        {
            d.Idle = 7;
            d.GroupLevel = 3;
            d.TimeFormat = 2;
            d.PausedNotify = 45;
            d.PausedNotifyInterval = 20;
            // Five integer settings are written and then read back together in one comparison.
            Assert.Equal(new[] { 7, 3, 2, 45, 20 }, new[] { d.Idle, d.GroupLevel, d.TimeFormat, d.PausedNotify, d.PausedNotifyInterval });
            d.PauseUserActivities = (int)TSButtonStates.Checked;
            Assert.Equal((int)TSButtonStates.Checked, d.PauseUserActivities);
            d.PauseUserActivities = (int)TSButtonStates.Unchecked;
            Assert.Equal((int)TSButtonStates.Unchecked, d.PauseUserActivities);
            DateTime updated = new DateTime(2010, 5, 6, 7, 8, 9);
            d.GroupsUpdated = updated;
            Assert.Equal(updated, d.GroupsUpdated);
            d.FogBugzActive = true;
            Assert.True(d.FogBugzActive);
            d.FogBugzActive = false;
            Assert.False(d.FogBugzActive);

            // The password reads back unchanged, but the text stored under fogbugzPassword differs
            // from it, so the property stores an altered form.
            d.FogBugzPassword = "pässword";
            Assert.Equal("pässword", d.FogBugzPassword);
            SqliteQuery q = d.Prepare("SELECT value FROM settings WHERE setting = 'fogbugzPassword';");
            q.Step();
            Assert.NotEqual("pässword", q.ColumnText(0));
            q.Dispose();

            d.FogBugzToken = "t1";
            Assert.Equal("t1", d.FogBugzToken);
            d.FogBugzURL = "http://127.0.0.1:1/";
            Assert.Equal("http://127.0.0.1:1/", d.FogBugzURL);
            Assert.Null(d.FogBugzToken);
            d.FogBugzToken = "t2";
            d.FogBugzUser = "someone@example.com";
            Assert.Equal("someone@example.com", d.FogBugzUser);
            Assert.Null(d.FogBugzToken);
            d.FogBugzToken = "t3";
            d.DeleteFogBugzToken();
            Assert.Null(d.FogBugzToken);
        }
    }

    [Fact]
    public void PurgeDeletesOldSamplesThenUnusedWindowsAndProcesses()
    {
        DateTime old = DateTime.Today.AddDays(-10000);
        DateTime kept = new DateTime(2004, 1, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            d.AddObs("Purge only window", "purgeonly.exe", old);
            d.AddObs("Purge kept window", "purgekept.exe", old.AddMinutes(1));
            d.AddObs("Purge kept window", "purgekept.exe", kept);
            long window = d.GetWindowID("Purge only window");
            long process = d.GetProcessID("purgeonly.exe");
            long keptWindow = d.GetWindowID("Purge kept window");

            // Two is the count of old samples deleted, one per window.
            Assert.Equal(2, d.PurgeRecords());

            Assert.Empty(d.GetRecords(old, old.AddMinutes(2)));
            Assert.Single(d.GetRecords(kept, kept.AddMinutes(1)));
            // The kept window is still in use, so it keeps its id.
            Assert.Equal(keptWindow, d.GetWindowID("Purge kept window"));
            // The window and process that only purged samples used are removed, so looking them up
            // again gives a different id.
            Assert.NotEqual(window, d.GetWindowID("Purge only window"));
            Assert.NotEqual(process, d.GetProcessID("purgeonly.exe"));
        }
    }
}
