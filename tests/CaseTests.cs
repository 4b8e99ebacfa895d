/*
 * Tests of the case store on a test database: adding, renaming, closing and merging FogBugz cases,
 * tagging samples with a case and counting them, turning tagged samples into intervals to upload,
 * filling an interval with samples, and splitting and sorting intervals. Each test opens its own
 * connection through TestDb.Open and works on case numbers and dates of its own.
 */
using System;
using System.Collections;
using TimeSprite1;
using Xunit;

public class CaseTests
{
    static FBCase Case(long number, string title, bool open)
    {
        FBCase c = new FBCase(number, title);
        c.Open = open;
        return c;
    }

    [Fact]
    public void KeepsCasesAndMergesTheServersList()
    {
        DateTime t = new DateTime(2006, 1, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            d.AddCase(Case(9001, "Old case", true));
            d.AddCase(Case(9002, "Kept case", true));
            // Adding a number that exists replaces its title, and a case added by number and title
            // comes back open.
            d.AddCase(9003, "Closing case");
            d.AddCase(9003, "Closing case, renamed");
            FBCase read = d.GetCase(9003);
            Assert.Equal("Closing case, renamed", read.Title);
            Assert.True(read.Open);
            Assert.Null(d.GetCase(9999));

            read.Priority = 2;
            d.UpdateCase(read);
            Assert.Equal(2, d.GetCase(9003).Priority);
            // UpdateCaseLastPicked moves 9002 to the front of GetAllCases.
            d.UpdateCaseLastPicked(9002);
            Assert.Equal(9002, ((FBCase)d.GetAllCases()[0]).CaseNo);

            // 9003 comes back closed, with nothing else changed
            FBCase closing = Case(9003, "Closing case, renamed", false);
            closing.Priority = 2;
            // UpdateCases returns only the cases the database did not have (9004), closes any
            // known case missing from the list (9001) and takes the closed state given for 9003.
            ArrayList fresh = d.UpdateCases(new ArrayList { Case(9004, "New case", true), closing, Case(9002, "Kept case", true) });
            Assert.Single(fresh);
            Assert.Equal(9004, ((FBCase)fresh[0]).CaseNo);
            Assert.False(d.GetCase(9001).Open);
            Assert.False(d.GetCase(9003).Open);
            ArrayList active = d.GetActiveCases();
            Assert.Equal(new long[] { 9002, 9004 }, new[] { ((FBCase)active[0]).CaseNo, ((FBCase)active[1]).CaseNo });

            // Four samples at 9:00 to 9:03 are tagged through each SetCase overload: by ticks, by
            // Activity, by Activity with false, and by Interval.
            for (int i = 0; i < 4; i++)
                d.AddObs("Case work", t.AddMinutes(i));
            ArrayList r = d.GetRecords(t, t.AddMinutes(4));
            d.SetCase(t.Ticks, 9002);
            d.SetCase(new Activity((ActivityRecord)r[1], this), 9002);
            d.SetCase(new Activity((ActivityRecord)r[2], this), 9004, false);
            d.SetCase(new Interval((ActivityRecord)r[3], t.AddMinutes(3), this, null), 9004);
            // Each case holds two of the four samples; with the window ending at 9:03, the 9004
            // sample at 9:03 drops out and leaves 1, so the end bound is excluded.
            Assert.Equal(2, d.GetCaseTime(9002, t, t.AddMinutes(4)));
            Assert.Equal(2, d.GetCaseTime(9004, t, t.AddMinutes(4)));
            Assert.Equal(1, d.GetCaseTime(9004, t, t.AddMinutes(3)));
            d.SetUploaded(t, t.AddMinutes(4));
        }
    }

    [Fact]
    public void GroupsSamplesToUploadIntoIntervalsPerCase()
    {
        DateTime t = new DateTime(2006, 2, 1, 11, 0, 0);
        using (database d = TestDb.Open())
        {
            // Samples at 0, 60, 160 and 220 s, the last one tagged with another case.
            DateTime[] times = { t, t.AddMinutes(1), t.AddSeconds(160), t.AddSeconds(220) };
            long[] cases = { 9101, 9101, 9101, 9102 };
            for (int i = 0; i < times.Length; i++)
            {
                d.AddObs("Upload work", times[i]);
                d.SetCase(times[i].Ticks, cases[i]);
            }
            d.AddObs("Submitted work", t.AddMinutes(10));
            // The sample tagged with false is expected in none of the intervals below.
            d.SetCase(t.AddMinutes(10).Ticks, 9101, false);

            ArrayList mine = new ArrayList();
            foreach (FBInterval i in d.GetRecordsToUpload())
                if (i.CaseNo == 9101 || i.CaseNo == 9102)
                    mine.Add(i);
            Assert.Equal(3, mine.Count);
            FBInterval first = (FBInterval)mine[0], second = (FBInterval)mine[1], third = (FBInterval)mine[2];
            // Each sample covers 30 s either side, so the samples at 0 and 60 s join into one
            // interval from -30 to 90 s, while the one at 160 s, 100 s later, starts its own from
            // 130 to 190 s.
            Assert.Equal(new[] { t.AddSeconds(-30), t.AddSeconds(90) }, new[] { first.Start, first.End });
            Assert.Equal(new[] { t.AddSeconds(130), t.AddSeconds(190) }, new[] { second.Start, second.End });
            Assert.Equal(9102, third.CaseNo);
            Assert.Equal(new[] { t.AddSeconds(190), t.AddSeconds(250) }, new[] { third.Start, third.End });

            // SetUploaded returns the count of samples it marked, four here, and marked samples
            // leave the upload list.
            Assert.Equal(4, d.SetUploaded(first.Start, third.End));
            foreach (FBInterval i in d.GetRecordsToUpload())
                Assert.NotEqual(9101, i.CaseNo);
        }
    }

    [Fact]
    public void SetFogbugzIntervalTagsSamplesAndFillsEmptyMinutes()
    {
        DateTime t = new DateTime(2006, 3, 1, 10, 0, 0);
        using (database d = TestDb.Open())
        {
            d.AddObs("Interval work", t.AddSeconds(30));
            d.AddObs("Interval work", t.AddSeconds(160));
            ArrayList messages = new ArrayList();

            // The interval spans 10:00 to 10:05 and already holds samples at 30 s and 160 s.
            d.SetFogbugzInterval(new FBInterval(9201, "Interval case", t, t.AddMinutes(5)), (m, e) => messages.Add(m));

            ArrayList r = d.GetRecords(t, t.AddMinutes(6));
            Assert.Equal(5, r.Count);
            // Existing samples stay, and each of the three empty minutes gets one at its 30 s mark
            // (the minute from 60 to 120 s gets 90 s); all five carry the case, and the new ones
            // take the case title as activity.
            int[] seconds = { 30, 90, 160, 220, 280 };
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(t.AddSeconds(seconds[i]), ((ActivityRecord)r[i]).Time);
                Assert.Equal(9201, ((ActivityRecord)r[i]).FogBugzCase);
            }
            Assert.Equal("Interval case", ((ActivityRecord)r[1]).Activity);
            Assert.Equal("Interval case", d.GetCase(9201).Title);
            Assert.Empty(messages);
            // Samples set from an interval are expected in no upload interval.
            foreach (FBInterval i in d.GetRecordsToUpload())
                Assert.NotEqual(9201, i.CaseNo);

            // a sample that GetRecords can't see (its window is gone) still blocks its minute
            DateTime hidden = t.AddMinutes(30);
            // A row written straight into obs, bypassing AddObs.
            SqliteQuery q = d.Prepare("INSERT INTO obs (time, ixWindow) VALUES ($time, $window);");
            q.Bind("$time", hidden.Ticks);
            q.Bind("$window", -1);
            q.Step();
            q.Dispose();
            FBInterval blocked = new FBInterval(9201, "Interval case", hidden.AddSeconds(-30), hidden.AddSeconds(30));
            // With a callback the blocked minute is reported to it once; without one, the same
            // conflict throws DuplicateObsException.
            d.SetFogbugzInterval(blocked, (m, e) => messages.Add(m));
            Assert.Single(messages);
            Assert.Throws<DuplicateObsException>(() => d.SetFogbugzInterval(blocked, null));
        }
    }

    [Fact]
    public void IntervalsSplitAndSortByCaseOrTime()
    {
        DateTime t = new DateTime(2006, 4, 1, 9, 0, 0);
        FBInterval whole = new FBInterval(2, "c", t, t.AddHours(1));
        // Splitting at either end gives null; splitting at 9:30 ends the original there and
        // returns the 9:30 to 10:00 tail.
        Assert.Null(whole.Split(t));
        Assert.Null(whole.Split(t.AddHours(1)));
        FBInterval tail = whole.Split(t.AddMinutes(30));
        Assert.Equal(t.AddMinutes(30), whole.End);
        Assert.Equal(new[] { t.AddMinutes(30), t.AddHours(1) }, new[] { tail.Start, tail.End });

        FBInterval other = new FBInterval(1, "c", t.AddMinutes(45), t.AddMinutes(50));
        ArrayList list = new ArrayList { tail, other, whole };
        // By case, case 1 comes first, then the two case 2 intervals in time order; by time, the
        // order follows the starts at 9:00, 9:30 and 9:45.
        list.Sort(new IntervalSorterCase());
        Assert.Equal(new[] { other, whole, tail }, list.ToArray());
        list.Sort(new IntervalSorterTime());
        Assert.Equal(new[] { whole, tail, other }, list.ToArray());
    }
}
