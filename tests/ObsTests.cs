/*
 * Tests how window samples are written, read and edited through a database opened from TestDb.
 * Each test keeps to its own span of time in the shared file. The first test covers the 40-second
 * duplicate rule in AddObs. The second reads one set of samples back through GetRecords, GetObs,
 * GetObsForMap and GetExportRecords after one of them has been grouped by time. The third changes
 * names, notes, cases and groups on a sample, then deletes samples by exact name, by pattern, by
 * time list and by span, checking each count against what earlier steps left.
 */
using System;
using System.Collections;
using TimeSprite1;
using Xunit;

public class ObsTests
{
    [Fact]
    public void AddObsRefusesASampleWithin40Seconds()
    {
        DateTime t = new DateTime(2002, 1, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            d.AddObs("Inbox - Mail", "mail.exe", t);
            Assert.Throws<DuplicateObsException>(() => d.AddObs("Inbox - Mail", t.AddSeconds(39)));
            Assert.Throws<DuplicateObsException>(() => d.AddObs("Inbox - Mail", "mail.exe", t.AddSeconds(-39)));
            // At 41 seconds a different window is accepted, which leaves the two samples counted
            // below.
            d.AddObs("Sent - Mail", t.AddSeconds(41));
            Assert.Equal(2, d.GetRecords(t.AddMinutes(-1), t.AddMinutes(1)).Count);
        }
    }

    [Fact]
    public void ReadsSamplesBackBySpanPatternWindowAndGroup()
    {
        DateTime t = new DateTime(2002, 2, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            // The file is shared with other tests, so the count is taken relative to what is
            // already there.
            int before = d.ObsCount;
            d.AddObs("Inbox - Mail", "mail.exe", t);
            d.AddObs("Inbox - Mail", "mail.exe", t.AddMinutes(1));
            d.AddObs("Report - Word", "word.exe", t.AddMinutes(2));
            d.AddObs("Notes", t.AddMinutes(3));
            d.MapActivityTime(new Activity(d.GetRecords(t, t.AddMinutes(1))[0] as ActivityRecord, this), "Obs read group");
            Assert.Equal(before + 4, d.ObsCount);
            Assert.True(d.MinTime <= t && d.MaxTime >= t.AddMinutes(3));

            ArrayList all = d.GetRecords(t, t.AddMinutes(3));
            // Three of the four samples in this span come back.
            Assert.Equal(3, all.Count);
            ActivityRecord first = (ActivityRecord)all[0];
            Assert.Equal(t, first.Time);
            Assert.Equal("Obs read group", first.Group);
            Assert.True(first.GroupedByTime);
            Assert.False(((ActivityRecord)all[1]).GroupedByTime);
            Assert.Equal(String.Empty, ((ActivityRecord)all[1]).Group);

            ArrayList word = d.GetRecords(t, t.AddHours(1), "*word*");
            Assert.Single(word);
            Assert.Equal("Report - Word", ((ActivityRecord)word[0]).Activity);
            // "Inbox*" matches both Inbox samples even though only one of them is grouped, so each
            // sample stays its own record.
            Assert.Equal(2, d.GetRecords(t, t.AddHours(1), "Inbox*").Count);

            ArrayList obs = d.GetObs(t, t.AddHours(1));
            // The two Inbox samples give two entries here, one grouped and one with an empty
            // group. Together with Report and Notes that makes four.
            Assert.Equal(4, obs.Count);
            title mail = null;
            foreach (title o in obs)
                if (o.WindowTitle == "Inbox - Mail" && o.Group == String.Empty)
                    mail = o;
            Assert.Equal(1, mail.Obs);

            // This returns three entries over the same span where GetObs returned four.
            ArrayList unmapped = d.GetObsForMap(t, t.AddHours(1));
            Assert.Equal(3, unmapped.Count);

            ArrayList export = d.GetExportRecords(t, t.AddHours(1));
            Assert.Equal(4, export.Count);
            ExportRecord e = null;
            // The export row whose Time equals this literal is expected to carry the group, the
            // process and the machine name.
            foreach (ExportRecord x in export)
                if (x.Time == 1012554000000)
                    e = x;
            Assert.Equal("Obs read group", e.Group);
            Assert.Equal("mail.exe", e.Process);
            Assert.Equal(Environment.MachineName, e.System);
        }
    }

    [Fact]
    public void EditsSamples()
    {
        DateTime t = new DateTime(2002, 3, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            // Even minutes 0, 2 and 4 hold "Build 1 - Tool" and odd minutes 1, 3 and 5 hold
            // "Chat", all under tool.exe.
            for (int i = 0; i < 6; i++)
                d.AddObs(i % 2 == 0 ? "Build 1 - Tool" : "Chat", "tool.exe", t.AddMinutes(i));

            Assert.Equal(2, d.ChangeRecords(new[] { t, t.AddMinutes(1) }, "Design review"));
            ActivityRecord changed = (ActivityRecord)d.GetRecords(t, t.AddMinutes(1))[0];
            Assert.Equal("Design review", changed.Activity);
            Assert.Equal(String.Empty, changed.Process);

            // Setting Note on the record is enough for a fresh read to see it, so the setter
            // writes through to the database.
            changed.Note = "whiteboard";
            Assert.Equal("whiteboard", ((ActivityRecord)d.GetRecords(t, t.AddMinutes(1))[0]).Note);
            // The case is added before it is set on the record, and the reread title combines its
            // number and name as "4321: Fix the build".
            d.AddCase(4321, "Fix the build");
            changed.FogBugzCase = 4321;
            ActivityRecord reread = (ActivityRecord)d.GetRecords(t, t.AddMinutes(1))[0];
            Assert.Equal(4321, reread.FogBugzCase);
            Assert.Equal("4321: Fix the build", reread.FogBugzCaseTitle);

            d.MapInterval(new Interval(changed, t.AddMinutes(5), this, null), "Edit group");
            // UnGroupTime clears the group only at t. The sample at minute 1, inside the same
            // interval, keeps "Edit group".
            d.UnGroupTime(t);
            Assert.Equal(String.Empty, ((ActivityRecord)d.GetRecords(t, t.AddMinutes(1))[0]).Group);
            Assert.Equal("Edit group", ((ActivityRecord)d.GetRecords(t.AddMinutes(1), t.AddMinutes(2))[0]).Group);

            // Only minutes 3 and 5 are still "Chat", because minute 1 was renamed. Likewise
            // "Build*" finds minutes 2 and 4, while the exact name "Build" matches nothing.
            Assert.Equal(2, d.DeleteRecordsExact(t, t.AddHours(1), "Chat"));
            Assert.Equal(2, d.DeleteRecords(t, t.AddHours(1), "Build*"));
            Assert.Equal(0, d.DeleteRecordsExact(t, t.AddHours(1), "Build"));
            // Of these two times only t holds a sample, so one row goes. The span delete then
            // removes the last one, at minute 1.
            Assert.Equal(1, d.DeleteRecords(new[] { t, t.AddMinutes(30) }));
            Assert.Equal(1, d.DeleteRecords(t, t.AddHours(1)));
            Assert.Empty(d.GetRecords(t, t.AddHours(1)));
        }
    }
}
