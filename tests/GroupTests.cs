/*
 * Tests of user-defined groups on a test database: defining and looking up groups, mapping window
 * titles to them exactly or by wildcard, renaming, merging and deleting them, per-group time
 * limits and timesheet flags, and when a time-limit reminder falls due.
 */
using System;
using System.Collections;
using TimeSprite1;
using Xunit;

public class GroupTests
{
    [Fact]
    public void DefinesMapsMergesRenamesAndDeletesGroups()
    {
        DateTime t = new DateTime(2003, 1, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            long id = d.GetDefinedGroupID("Writing");
            // A second lookup of the same name gives the same ID rather than a new group.
            Assert.Equal(id, d.GetDefinedGroupID("Writing"));
            Assert.True(d.DefinedGroupExists("Writing"));
            Assert.False(d.DefinedGroupExists("Nothing"));
            Assert.True(d.GroupsUpdated > DateTime.Now.AddMinutes(-1));

            d.MapGroup("Draft - Editor", "Writing");
            d.MapGroup("Notes - Editor", "Notes");
            Assert.True(d.GroupMemberExists("Notes - Editor"));
            // the title is itself a group: its titles move along with it
            d.MapGroup("Notes", "Writing");
            // The members are expected in name order.
            Assert.Equal(new[] { "Draft - Editor", "Notes", "Notes - Editor" }, d.GetGroupMembers("Writing").ToArray());
            Assert.Empty(d.GetGroupMembers("Notes"));

            d.ChangeGroup("Writing", "Authoring");
            Assert.Equal(3, d.GetGroupMembers("Authoring").Count);
            // A group that is not defined gives Unclassified; a defined one is Included until its
            // Timesheet flag is cleared.
            Assert.Equal(TimeSheetStatus.Included, d.IncludeGroupInTimesheet("Authoring"));
            Assert.Equal(TimeSheetStatus.Unclassified, d.IncludeGroupInTimesheet("Nothing"));
            Assert.Contains("Authoring", d.GetAllUserObs().ToArray());
            bool listed = false;
            foreach (dbGroupInfo g in d.GetDefinedGroups())
                listed |= g.GroupName == "Authoring";
            Assert.True(listed);

            // Picking by name or by ID moves that group to the front of GetUserObs.
            d.UpdateGroupLastPicked("Notes");
            Assert.Equal("Notes", d.GetUserObs()[0]);
            d.UpdateGroupLastPicked(id);
            Assert.Equal("Authoring", d.GetUserObs()[0]);

            d.AddObs("Draft - Editor", t);
            d.MapActivityTime(new Activity((ActivityRecord)d.GetRecords(t, t.AddMinutes(1))[0], this), "Authoring");
            // A group with time mapped to it can't be deleted: DeleteGroup throws DatabaseError
            // and all three members stay.
            Assert.Throws<DatabaseError>(() => d.DeleteGroup("Authoring"));
            Assert.Equal(3, d.GetGroupMembers("Authoring").Count);

            d.DeleteGroup("Notes");
            // A second connection confirms that the deletion reached the file.
            using (database other = TestDb.Open())
                Assert.False(other.DefinedGroupExists("Notes"));
        }
    }

    [Fact]
    public void MapsTitlesExactlyFirstThenByWildcard()
    {
        using (database d = TestDb.Open())
        {
            d.MapGroup("Build 1 - CI", "Exact");
            d.MapGroup("placeholder one", "Builds");
            d.MapGroup("placeholder two", "Any");
            GroupMember builds = (GroupMember)new dbGroupInfo(d.GetDefinedGroupID("Builds")).GroupMembers[0];
            GroupMember any = (GroupMember)new dbGroupInfo(d.GetDefinedGroupID("Any")).GroupMembers[0];
            // Member titles are trimmed when set, so the query below finds "Build #*"; a title of
            // only spaces throws ArgumentException.
            builds.Title = " Build #*";
            any.Title = "*- CI";
            Assert.Throws<ArgumentException>(() => any.Title = "  ");

            SqliteQuery q = d.Prepare("SELECT wildcard FROM group_map WHERE title = $title;");
            q.Bind("$title", "Build #*");
            Assert.Equal(SqliteErrorCode.Row, (SqliteErrorCode)q.Step());
            Assert.Equal(6, q.ColumnInt(0));
            q.Dispose();

            // An exact title wins over any wildcard; "Build x - CI" fails "#", which needs digits,
            // and falls through to "*- CI"; a title that matches nothing gives null.
            Assert.Equal("Exact", d.GetMappedGroup("Build 1 - CI"));
            Assert.Equal("Builds", d.GetMappedGroup("Build 22 - CI"));
            Assert.Equal("Any", d.GetMappedGroup("Build x - CI"));
            Assert.Null(d.GetMappedGroup("unmapped"));

            Assert.Equal("Exact", d.GetSpecificMap()["Build 1 - CI"]);
            // GetSpecificMap holds only exact titles; wildcard ones come from GetWildcardMap.
            Assert.False(d.GetSpecificMap().ContainsKey("Build #*"));
            bool listed = false;
            foreach (WildcardMap m in d.GetWildcardMap())
                listed |= m.Group == "Builds" && m.Match("Build 3 - anything");
            Assert.True(listed);
        }
    }

    [Fact]
    public void WildcardMapEscapesTextAndTakesDigitsForHash()
    {
        WildcardMap m = new WildcardMap("a.b (#) *", "g");
        // "." and the parentheses match only themselves, "#" matches one or more digits and "*"
        // matches any text; matching is case-sensitive.
        Assert.True(m.Match("a.b (12) end"));
        Assert.False(m.Match("aXb (12) end"));
        Assert.False(m.Match("a.b () end"));
        Assert.False(m.Match("a.b (x) end"));
        Assert.False(m.Match("A.b (1) end"));
    }

    [Fact]
    public void KeepsGroupSettingsAndLimits()
    {
        using (database d = TestDb.Open())
        {
            dbGroupInfo g = new dbGroupInfo(d.GetDefinedGroupID("Limits"));
            Assert.Equal("Limits", g.GroupName);
            g.STimeLimit = "90";
            g.SReminderInterval = "15";
            // The string settings parse to numbers that GetGroupLimits reads back; a group that is
            // not defined gives null.
            Assert.Equal(90, g.TimeLimit);
            Assert.Equal("15", g.SReminderInterval);
            GroupLimitInfo limits = d.GetGroupLimits("Limits");
            Assert.Equal(90, limits.Limit);
            Assert.Equal(15, limits.Interval);
            Assert.Null(d.GetGroupLimits("none"));

            // A blank limit becomes 0 and reads back empty; text that is not a number throws
            // FormatException.
            g.STimeLimit = "  ";
            Assert.Equal(0, g.TimeLimit);
            Assert.Equal(String.Empty, g.STimeLimit);
            Assert.Throws<FormatException>(() => g.SReminderInterval = "soon");

            g.Timesheet = false;
            Assert.False(g.Timesheet);
            Assert.Equal(TimeSheetStatus.Excluded, d.IncludeGroupInTimesheet("Limits"));

            d.MapGroup("title", "Limits");
            GroupMember member = (GroupMember)g.GroupMembers[0];
            Assert.Equal("title", member.Title);
            // Each member points back to the same dbGroupInfo it was read from.
            Assert.Same(g, member.Parent);

            ArrayList sorted = new ArrayList { new dbGroupInfo(d.GetDefinedGroupID("Beta")), g, new dbGroupInfo(d.GetDefinedGroupID("Alpha")) };
            // Sort uses CompareTo, which orders by GroupName.
            sorted.Sort();
            Assert.Equal("Alpha", ((dbGroupInfo)sorted[0]).GroupName);
            Assert.Equal("Limits", ((dbGroupInfo)sorted[2]).GroupName);
        }
    }

    [Fact]
    public void ReminderFallsDueOnceAtTheLimitOrEveryIntervalAfterIt()
    {
        // With no interval, the reminder falls due once, at the limit, and not again once
        // LastReminder is set.
        GroupLimitInfo once = new GroupLimitInfo("g", 60, 0);
        once.Time = 59;
        Assert.False(once.ReminderDue);
        once.Time = 60;
        Assert.True(once.ReminderDue);
        once.LastReminder = 60;
        Assert.False(once.ReminderDue);

        GroupLimitInfo repeating = new GroupLimitInfo("g", 60, 600);
        repeating.LastReminder = 1200;
        repeating.Time = 1799;
        Assert.False(repeating.ReminderDue);
        // With an interval of 600, the next reminder after 1200 falls due at 1800; at 600, before
        // a limit of 3600, none is due, and a limit of 0 never gives one.
        repeating.Time = 1800;
        Assert.True(repeating.ReminderDue);
        Assert.False(new GroupLimitInfo("g", 3600, 600) { Time = 600 }.ReminderDue);

        GroupLimitInfo none = new GroupLimitInfo("g", 0, 0);
        none.Time = 10000;
        Assert.False(none.ReminderDue);
    }
}
