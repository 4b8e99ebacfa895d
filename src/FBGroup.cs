/*
 * GroupMember and dbGroupInfo wrap rows of the defined_groups and group_map tables. dbGroupInfo
 * holds only a group id and caches nothing: each property getter or setter opens a new database,
 * prepares one query bound to that id, steps it, then disposes the query and the database. So
 * every read shows the current stored value and every write takes effect at once. The string
 * properties map a stored 0 to empty text and back. GroupMembers reads the member titles into
 * GroupMember objects whose parent is the dbGroupInfo that built them.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using SqliteResult = SqliteErrorCode;

public class GroupMember
{
    public GroupMember(string Title, Object Parent)
    {
        title = Title;
        parent = Parent;
    }

    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            //Modify the proper objects titles
            database d = new database();
            
            // The old title is passed while the field still holds it, so the database call gets
            // both the old and new names before the field is overwritten.
            d.ModifyGroupTitle(title, value);

            title = value;

            d.Dispose();
        }
    }

    public Object Parent
    {
        get
        {
            return parent;
        }
    }

    private string title;
    /// <summary>
    /// Typed as Object; GroupMembers sets it to the owning dbGroupInfo.
    /// </summary>
    private Object parent;
}

public partial class dbGroupInfo : IComparable
{
    public dbGroupInfo(Int64 GroupID)
    {
        groupid = GroupID;
    }

    public string GroupName
    {
        get
        {
            SqliteQuery q = null;
            database d = null;
            Int32 hr;

            string retval = null;

            d = new database();
            // Steps once and reads the first column only; if no row has this id, the getter
            // returns null.
            q = d.Prepare(@"SELECT name FROM defined_groups 
			WHERE groupid = $groupid;");

            q.Bind("$groupid", groupid);

            hr = q.Step();

            if (hr == (int)SqliteResult.Row)
            {
                retval = q.ColumnText(0);
            }

            // The query is disposed before the database it was prepared on.
            q.Dispose();
            d.Dispose();

            return retval;
        }
    }

    public int TimeLimit
    {
        get
        {
            database d = null;
            SqliteQuery q = null;
            Int32 hr;
            int retval = 0;

            d = new database();

            q = d.Prepare(@"SELECT timelimit FROM defined_groups 
			WHERE groupid = $groupid;");

            q.Bind("$groupid", groupid);

            hr = q.Step();

            // A missing row gives 0, which reads the same as a stored limit of 0.
            if (hr == (int)SqliteResult.Row)
            {
                retval = q.ColumnInt(0);
            }

            q.Dispose();
            d.Dispose();

            return retval;
        }
        set
        {
            database d = null;
            SqliteQuery q = null;
            Int32 hr;

            d = new database();

            q = d.Prepare(@"UPDATE defined_groups 
			SET timelimit = $timelimit 
			WHERE groupid = $groupid;");

            q.Bind("$groupid", groupid);
            q.Bind("$timelimit", value);

            // An UPDATE that matches no row changes nothing and raises no error, so an unknown id
            // is written to silently.
            hr = q.Step();

            q.Dispose();
            d.Dispose();
        }
    }

    public string STimeLimit
    {
        get
        {
            int Limit;
            string retval;

            Limit = TimeLimit;
            // A limit of 0 shows as empty text; for example, 30 becomes "30" and 0 becomes "".
            if (Limit == 0)
                retval = string.Empty;
            else
                retval = Limit.ToString();

            return retval;
        }

        set
        {
            // Blank or whitespace-only text stores 0. Otherwise Int32.Parse accepts surrounding
            // spaces (" 15 " stores 15), throws FormatException on non-numeric text and
            // OverflowException past Int32 range.
            if (value.Trim().Equals(string.Empty))
            {
                TimeLimit = 0;
            }
            else
            {
                TimeLimit = Int32.Parse(value);
            }
        }
    }

    public int ReminderInterval
    {
        get
        {
            database d = null;
            SqliteQuery q = null;
            Int32 hr;
            int retval = 0;

            d = new database();

            q = d.Prepare(@"SELECT interval FROM defined_groups 
			WHERE groupid = $groupid;");

            q.Bind("$groupid", groupid);

            hr = q.Step();

            if (hr == (int)SqliteResult.Row)
            {
                retval = q.ColumnInt(0);
            }

            q.Dispose();
            d.Dispose();

            return retval;
        }
        set
        {
            database d = null;
            SqliteQuery q = null;
            Int32 hr;

            d = new database();

            q = d.Prepare(@"UPDATE defined_groups 
			SET interval = $interval 
			WHERE groupid = $groupid;");

            q.Bind("$groupid", groupid);
            q.Bind("$interval", value);

            hr = q.Step();

            q.Dispose();
            d.Dispose();
        }
    }

    public string SReminderInterval
    {
        get
        {
            int Limit;
            string retval;

            // Uses the same 0-to-empty mapping as STimeLimit.
            Limit = ReminderInterval;
            if (Limit == 0)
                retval = string.Empty;
            else
                retval = Limit.ToString();

            return retval;
        }

        set
        {
            // The parsing rules are the same as in the STimeLimit setter.
            if (value.Trim().Equals(string.Empty))
            {
                ReminderInterval = 0;
            }
            else
            {
                ReminderInterval = Int32.Parse(value);
            }
        }
    }

    public bool Timesheet
    {
        get
        {
            database d = null;
            SqliteQuery q = null;
            Int32 hr;
            Int32 Result = 0;

            d = new database();

            q = d.Prepare(@"SELECT timesheet FROM defined_groups 
			WHERE groupid = $groupid;");

            q.Bind("$groupid", groupid);

            hr = q.Step();

            if (hr == (int)SqliteResult.Row)
            {
                Result = q.ColumnInt(0);
            }

            q.Dispose();
            d.Dispose();

            bool retval;

            // Any nonzero stored value reads as true; a missing row or 0 reads as false.
            if (Result == 0)
                retval = false;
            else
                retval = true;

            return retval;
        }
        set
        {
            database d = null;
            SqliteQuery q = null;
            Int32 hr;

            d = new database();

            q = d.Prepare(@"UPDATE defined_groups 
			SET timesheet = $interval 
			WHERE groupid = $groupid;");

            q.Bind("$groupid", groupid);


            // The flag is stored as the integer 1 or 0.
            if (value)
                q.Bind("$interval", 1);
            else
                q.Bind("$interval", 0);

            hr = q.Step();

            q.Dispose();
            d.Dispose();
        }
    }

    public ArrayList GroupMembers
    {
        get
        {
            SqliteQuery q = null;
            ArrayList a = null;
            database d = null;

            d = new database();

            q = d.Prepare(@"SELECT title FROM group_map 
			WHERE ixDefinedGroups = $groupid 
			ORDER BY title;");

            q.Bind("$groupid", groupid);

            a = new ArrayList();

            // Reads rows until Step returns anything but Row. A group with no members gives an
            // empty list, not null.
            while (q.Step() == (int)SqliteResult.Row)
            {
                GroupMember g = new GroupMember(q.ColumnText(0), this);
                a.Add(g);
            }

            q.Dispose();
            d.Dispose();

            return a;
        }
    }


    private Int64 groupid;
}
