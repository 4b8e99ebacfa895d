/*
 * Tests the display tree of Year, Month, Day, Hour, Interval and Activity nodes, built by hand
 * from records read out of the database. The first test checks totals computed over the tree:
 * interval time, the duration text, the lists of intervals, activities, descendants and noted
 * children, node text, the dotted TreeID, and the refusal of a null parent. The second checks what
 * Copy takes from its source for each node type.
 */
using System;
using System.Collections;
using TimeSprite1;
using Xunit;

public class TreeTests
{
    [Fact]
    public void BuildsTheActivityTreeFromRecords()
    {
        DateTime t = new DateTime(2007, 1, 1, 9, 0, 0);
        ArrayList r;
        using (database d = TestDb.Open())
        {
            for (int i = 0; i < 3; i++)
                d.AddObs("Tree " + i, t.AddMinutes(i));
            r = d.GetRecords(t, t.AddMinutes(3));
        }
        ((ActivityRecord)r[2]).Note = "hidden note";
        ActivityRecord first = (ActivityRecord)r[0];

        Year y = new Year(first, new object());
        Month m = new Month(first, y);
        Day day = new Day(first, m);
        Hour h = new Hour(first, day);
        // The interval runs from t to t plus 3 minutes, which gives the 180 of IntervalTime and
        // the "00:03:00" of Duration.
        Interval iv = new Interval(first, t.AddMinutes(3), h, null);
        y.Children.Add(m);
        m.Children.Add(day);
        day.Children.Add(h);
        h.Children.Add(iv);
        foreach (ActivityRecord a in r)
            iv.Children.Add(new Activity(a, iv));

        Assert.Equal(180, y.IntervalTime);
        Assert.Equal("00:03:00", y.Duration);
        Assert.Equal(new object[] { iv }, y.Intervals.ToArray());
        // Asked on an interval itself, Intervals returns that interval.
        Assert.Equal(new object[] { iv }, iv.Intervals.ToArray());
        Hour empty = new Hour(first, day);
        Day flat = new Day(first, m);
        flat.Children.Add(new Activity(first, flat));
        // Where no Interval sits below, the empty Hour and the Day holding an Activity directly
        // are themselves listed as intervals.
        Assert.Equal(new object[] { empty, flat }, new Month(first, y) { Children = { empty, flat } }.Intervals.ToArray());
        Assert.Equal(3, y.AllChildActivities.Count);
        // The seven descendants are the month, day, hour, interval and three activities.
        Assert.Equal(7, y.AllDescendants.Count);
        Assert.Equal(new object[] { iv.Children[2] }, y.HiddenChildrenWithNotes.ToArray());
        Assert.Equal("Tree 0", iv.Text);
        string ticks = t.Ticks.ToString();
        // Each of the six levels from year to activity was built from the record at t, so TreeID
        // joins six copies of the same ticks with dots.
        Assert.Equal(String.Join(".", new[] { ticks, ticks, ticks, ticks, ticks, ticks }), ((Activity)iv.Children[0]).TreeID);
        Assert.Throws<ArgumentException>(() => new Activity(first, null));
    }

    [Fact]
    public void CopiesKeepFieldsAndShareChildren()
    {
        DateTime t = new DateTime(2007, 2, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            d.AddObs("Copy a", "copy.exe", t);
            d.AddObs("Copy b", t.AddMinutes(1));
            ArrayList r = d.GetRecords(t, t.AddMinutes(2));
            ActivityRecord a = (ActivityRecord)r[0], b = (ActivityRecord)r[1];

            Interval source = new Interval(a, t.AddMinutes(5), this, "shown");
            source.Children.Add(new Activity(a, source));
            // Copy takes the end, text, time, activity, parent and children from the source,
            // replacing what the receiver was built with.
            Interval copy = new Interval(b, t, "other parent", null).Copy(source);
            Assert.Equal(new object[] { source.End, source.Text, source.Time, source.Activity, source.Parent, source.Children },
                new object[] { copy.End, copy.Text, copy.Time, copy.Activity, copy.Parent, copy.Children });

            // Copying a Day takes the source's time, activity, process and parent, and the
            // remaining node types follow the same rule for Time.
            Day day = new Day(b, this).Copy(new Day(a, "day parent"));
            Assert.Equal(new object[] { t, "Copy a", "copy.exe", "day parent" }, new object[] { day.Time, day.Activity, day.Process, day.Parent });
            Activity act = new Activity(b, this).Copy(new Activity(a, "act parent"));
            Assert.Equal(new object[] { t, "act parent" }, new object[] { act.Time, act.Parent });
            Assert.Equal("Copy a", new ActivityRecord(b).Copy(a).Activity);
            Assert.Equal(t, new Year(b, this).Copy(new Year(a, this)).Time);
            Assert.Equal(t, new Month(b, this).Copy(new Month(a, this)).Time);
            Assert.Equal(t, new Hour(b, this).Copy(new Hour(a, this)).Time);
        }
    }
}
