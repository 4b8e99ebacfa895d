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
            long id = d.GetDefinedGroupID("G5 Writing");
            Assert.Equal(id, d.GetDefinedGroupID("G5 Writing"));
            Assert.True(d.DefinedGroupExists("G5 Writing"));
            Assert.False(d.DefinedGroupExists("G5 Nothing"));
            Assert.True(d.GroupsUpdated > DateTime.Now.AddMinutes(-1));

            d.MapGroup("Draft - Editor", "G5 Writing");
            d.MapGroup("Notes - Editor", "G5 Notes");
            Assert.True(d.GroupMemberExists("Notes - Editor"));
            // the title is itself a group: its titles move along with it
            d.MapGroup("G5 Notes", "G5 Writing");
            Assert.Equal(new[] { "Draft - Editor", "G5 Notes", "Notes - Editor" }, d.GetGroupMembers("G5 Writing").ToArray());
            Assert.Empty(d.GetGroupMembers("G5 Notes"));

            d.ChangeGroup("G5 Writing", "G5 Authoring");
            Assert.Equal(3, d.GetGroupMembers("G5 Authoring").Count);
            Assert.Equal(TimeSheetStatus.Included, d.IncludeGroupInTimesheet("G5 Authoring"));
            Assert.Equal(TimeSheetStatus.Unclassified, d.IncludeGroupInTimesheet("G5 Nothing"));
            Assert.Contains("G5 Authoring", d.GetAllUserObs().ToArray());
            bool listed = false;
            foreach (dbGroupInfo g in d.GetDefinedGroups())
                listed |= g.GroupName == "G5 Authoring";
            Assert.True(listed);

            d.UpdateGroupLastPicked("G5 Notes");
            Assert.Equal("G5 Notes", d.GetUserObs()[0]);
            d.UpdateGroupLastPicked(id);
            Assert.Equal("G5 Authoring", d.GetUserObs()[0]);

            d.AddObs("Draft - Editor", t);
            d.MapActivityTime(new Activity((ActivityRecord)d.GetRecords(t, t.AddMinutes(1))[0], this), "G5 Authoring");
            Assert.Throws<DatabaseError>(() => d.DeleteGroup("G5 Authoring"));
            Assert.Equal(3, d.GetGroupMembers("G5 Authoring").Count);

            d.DeleteGroup("G5 Notes");
            using (database other = TestDb.Open())
                Assert.False(other.DefinedGroupExists("G5 Notes"));
        }
    }

    [Fact]
    public void MapsTitlesExactlyFirstThenByWildcard()
    {
        using (database d = TestDb.Open())
        {
            d.MapGroup("Build 1 - G6 CI", "G6 Exact");
            d.MapGroup("G6 placeholder one", "G6 Builds");
            d.MapGroup("G6 placeholder two", "G6 Any");
            GroupMember builds = (GroupMember)new dbGroupInfo(d.GetDefinedGroupID("G6 Builds")).GroupMembers[0];
            GroupMember any = (GroupMember)new dbGroupInfo(d.GetDefinedGroupID("G6 Any")).GroupMembers[0];
            builds.Title = " Build #*";
            any.Title = "*- G6 CI";
            Assert.Throws<ArgumentException>(() => any.Title = "  ");

            SqliteQuery q = d.Prepare("SELECT wildcard FROM group_map WHERE title = $title;");
            q.Bind("$title", "Build #*");
            Assert.Equal(SqliteErrorCode.Row, (SqliteErrorCode)q.Step());
            Assert.Equal(6, q.ColumnInt(0));
            q.Dispose();

            Assert.Equal("G6 Exact", d.GetMappedGroup("Build 1 - G6 CI"));
            Assert.Equal("G6 Builds", d.GetMappedGroup("Build 22 - G6 CI"));
            Assert.Equal("G6 Any", d.GetMappedGroup("Build x - G6 CI"));
            Assert.Null(d.GetMappedGroup("G6 unmapped"));

            Assert.Equal("G6 Exact", d.GetSpecificMap()["Build 1 - G6 CI"]);
            Assert.False(d.GetSpecificMap().ContainsKey("Build #*"));
            bool listed = false;
            foreach (WildcardMap m in d.GetWildcardMap())
                listed |= m.Group == "G6 Builds" && m.Match("Build 3 - anything");
            Assert.True(listed);
        }
    }

    [Fact]
    public void WildcardMapEscapesTextAndTakesDigitsForHash()
    {
        WildcardMap m = new WildcardMap("a.b (#) *", "g");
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
            dbGroupInfo g = new dbGroupInfo(d.GetDefinedGroupID("G7 Limits"));
            Assert.Equal("G7 Limits", g.GroupName);
            g.STimeLimit = "90";
            g.SReminderInterval = "15";
            Assert.Equal(90, g.TimeLimit);
            Assert.Equal("15", g.SReminderInterval);
            GroupLimitInfo limits = d.GetGroupLimits("G7 Limits");
            Assert.Equal(90, limits.Limit);
            Assert.Equal(15, limits.Interval);
            Assert.Null(d.GetGroupLimits("G7 none"));

            g.STimeLimit = "  ";
            Assert.Equal(0, g.TimeLimit);
            Assert.Equal(String.Empty, g.STimeLimit);
            Assert.Throws<FormatException>(() => g.SReminderInterval = "soon");

            g.Timesheet = false;
            Assert.False(g.Timesheet);
            Assert.Equal(TimeSheetStatus.Excluded, d.IncludeGroupInTimesheet("G7 Limits"));

            d.MapGroup("G7 title", "G7 Limits");
            GroupMember member = (GroupMember)g.GroupMembers[0];
            Assert.Equal("G7 title", member.Title);
            Assert.Same(g, member.Parent);

            ArrayList sorted = new ArrayList { new dbGroupInfo(d.GetDefinedGroupID("G7 Beta")), g, new dbGroupInfo(d.GetDefinedGroupID("G7 Alpha")) };
            sorted.Sort();
            Assert.Equal("G7 Alpha", ((dbGroupInfo)sorted[0]).GroupName);
            Assert.Equal("G7 Limits", ((dbGroupInfo)sorted[2]).GroupName);
        }
    }

    [Fact]
    public void ReminderFallsDueOnceAtTheLimitOrEveryIntervalAfterIt()
    {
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
        repeating.Time = 1800;
        Assert.True(repeating.ReminderDue);
        Assert.False(new GroupLimitInfo("g", 3600, 600) { Time = 600 }.ReminderDue);

        GroupLimitInfo none = new GroupLimitInfo("g", 0, 0);
        none.Time = 10000;
        Assert.False(none.ReminderDue);
    }
}
