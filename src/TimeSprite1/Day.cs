/*
 * Defines the time-tracking record types and their helpers. Year, Month, Day, Hour and Activity
 * add no state of their own, and each Copy hands the work to the base class. Interval adds an end
 * time and display text. ExportRecord and ImportStats hold import data and the counts of its
 * outcomes. WildcardMap turns a title pattern into an anchored regex that maps window titles to a
 * group. FBCase, FBInterval and casesorter model cases, their timed intervals and the order in
 * which cases are listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TimeSprite1
{
    public class Year : TimeInterval
    {
        public Year(ActivityRecord Record, Object Parent)
            : base(Record, Parent)
        {
        }

        /// <summary>
        /// Delegates all copying to TimeInterval.Copy because Year has no fields of its own, then
        /// returns this so the call can be chained or assigned; Month, Day, Hour and Activity
        /// follow the same pattern.
        /// </summary>
        public virtual Year Copy(Year rhs)
        {
            base.Copy(rhs);
            
            return this;
        }

        ~Year()
        {
        }
    }
    public class Month : TimeInterval
    {
        public Month(ActivityRecord Record, Object Parent)
            : base(Record, Parent)
        {
        }

        public virtual Month Copy(Month rhs)
        {
            base.Copy(rhs);
            
            return this;
        }

        ~Month()
        {
        }
    }
    public class Day : TimeInterval
    {
        public Day(ActivityRecord Record, Object Parent)
            :base(Record, Parent)
        {
        }

        public virtual Day Copy(Day rhs)
        {
            base.Copy(rhs);
            
            return this;
        }

        ~Day()
        {
        }
    }

    public class Hour : TimeInterval
    {
        public Hour(ActivityRecord Record, Object Parent)
            : base(Record, Parent)
        {
        }

        public virtual Hour Copy(Hour rhs)
        {
            base.Copy(rhs);

            return this;
        }

        ~Hour()
        {
        }
    }

    /// <summary>
    /// Represents an Activity that occurs between the EndTime and 
    /// this.End.
    /// </summary>
    public class Interval : TimeInterval
    {
        protected DateTime end;
        // The text displayed for this interval.
        protected string text;
        /// <summary>
        /// Nothing in this class exposes note, and the constructor leaves it null; within this
        /// class only Copy reads or writes it.
        /// </summary>
        protected string note;

        public Interval(ActivityRecord Record, DateTime End, Object Parent, string Text)
            : base(Record, Parent)
        {
            end = End;
            text = Text;
        }

        /// <summary>
        /// Copies the three Interval fields before the base state, so note is carried over even
        /// though no constructor sets it; returns this.
        /// </summary>
        public virtual Interval Copy(Interval rhs)
        {
            end = rhs.end;
            text = rhs.text;
            note = rhs.note;

            base.Copy(rhs);

            return this;
        }

        public DateTime End
        {
            get
            {
                return this.end;
            }
            set
            {
                this.end = value;
            }
        }

        /// <summary>
        /// When no text was supplied (null), the getter falls back to the Activity value, so
        /// setting Text to null restores that fallback rather than showing an empty label.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.text != null)
                {
                    return this.text;
                }
                return this.Activity;
            }
            set
            {
                this.text = value;
            }
        }

        /// <summary>
        /// Builds a new one-element list on each get, holding only this interval, so a caller that
        /// changes the returned list does not change the interval.
        /// </summary>
        public override System.Collections.ArrayList Intervals
        {
            get
            {
                System.Collections.ArrayList list = null;
                list = new System.Collections.ArrayList();
                list.Add(this);
                return list;
            }
        }
    }

    /// <summary>
    /// Represents a computer (mouse/keyboard/screensaver) activity event, used to create
    /// journal and summary pages in the page display
    /// </summary>
    public class Activity : JournalRecord
    {
        public Activity(ActivityRecord Record, Object Parent)
            : base(Record, Parent)
        {

        }

        public virtual Activity Copy(Activity rhs)
        {
            base.Copy(rhs);

            return this;
        }
    }

    // Used to temporily store a group of journal records
    // during import.
    public class ExportRecord
    {
        public Int64 Time;          // Milliseconds since 1/1/1970
        public string Process;      // Process name
        public string Window;       // Window caption
        public string Group;        // Project
        public string Note;         // Notes
        public string System;       // Computer name
        public Int64 FogBugzID;           // FogBugz ID
        public int FogBugzSubmitted;  // FogBugz status flag.  0=FB not enabled, 1=submitted, 2=Not submitted
        public string FogBugzTitle;       // Cached title from FogBugz
    }

    // Used to track records imported, and their success/failure
    public class ImportStats
    {
        public int Total;
        public int Successful;
        public int Duplicate;
        public int Skipped;

        public ImportStats()
        {
            // Counters start at zero; callers increment them as records are processed, and Total
            // is not derived from the other three.
            Total = Successful = Duplicate = Skipped = 0;
        }
    }

    // A wildcard mapping of window titles to groups
    public class WildcardMap
    {
        System.Text.RegularExpressions.Regex map;
        string group;

        /// <summary>
        /// Escaping runs first so that the ".*" and "\d+" added later are not escaped themselves.
        /// For example, "Build #*" becomes "Build \d+.*", which matches "Build 42 - log". The
        /// characters * and # are not in the escape set, so they survive to be replaced.
        /// </summary>
        public WildcardMap(string Title, string Group)
        {
            string ReplaceString, ReplaceWild, ReplaceDigit;

            ReplaceString = ReplaceWild = ReplaceDigit = null;

            group = Group;

            ReplaceString = System.Text.RegularExpressions.Regex.Replace(Title, @"(?<txt>[\.\$\^\{\[\(\|\)\+\?\\])", @"\${txt}");
            ReplaceWild = System.Text.RegularExpressions.Regex.Replace(ReplaceString, @"\*", @".*");
            ReplaceDigit = System.Text.RegularExpressions.Regex.Replace(ReplaceWild, @"#", @"\d+");

            // The ^ and $ anchors make the pattern match the whole title, not a substring. The
            // regex is built once here and reused by every Match call, and since no options are
            // passed, matching is case-sensitive.
            map = new System.Text.RegularExpressions.Regex("^" + ReplaceDigit + "$");
        }

        public string Group
        {
            get
            {
                return group;
            }
        }

        /// <summary>
        /// Regex.IsMatch throws ArgumentNullException if Title is null.
        /// </summary>
        public bool Match(string Title)
        {
            return map.IsMatch(Title);
        }
    }

    // Fogbugz case, used in the syncing form
    public class FBCase
    {
        private long caseno;
        private bool open;
        private int priority;
        private int status;
        private long last_ref;
        private string title;

        public FBCase(long CaseNo, string Title)
        {
            caseno = CaseNo;
            title = Title;
        }

        /// <summary>
        /// Leaves caseno at 0 and title null, so ToString on such an object yields "0: Unknown
        /// Case".
        /// </summary>
        public FBCase()
        {
        }

        /// <summary>
        /// A null title is replaced in the field itself, not just in the output, so after the first
        /// ToString call the Title getter returns "Unknown Case" too.
        /// </summary>
        public override string ToString()
        {
            if (title == null) title = "Unknown Case";
            return caseno.ToString() + ": " + title;
        }

        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        public long CaseNo
        {
            get
            {
                return caseno;
            }
        }

        public long LastRef
        {
            set
            {
                last_ref = value;
            }

            get
            {
                return last_ref;
            }
        }

        public string Title
        {
            set
            {
                title = value;
            }

            get
            {
                return title;
            }
        }

        public bool Open
        {
            set
            {
                open = value;
            }
            get
            {
                return open;
            }
        }
    }

    // Fogbugz interval, containing start and stop times for a case
    public class FBInterval
    {
        private int caseno;
        private int _ixPerson;
        private string title;
        private DateTime start;
        private DateTime end;

        public FBInterval(int CaseNo, string Title, DateTime Start, DateTime End)
        {
            caseno = CaseNo;
            title = Title;
            // Rebuilding from components drops milliseconds and sub-second ticks, and it gives a
            // DateTime with Kind Unspecified, whatever the Kind of the input.
            start = new DateTime(Start.Year, Start.Month, Start.Day, Start.Hour, Start.Minute, Start.Second);
            end = new DateTime(End.Year, End.Month, End.Day, End.Hour, End.Minute, End.Second);
        }

        public FBInterval()
        {
        }

        public int CaseNo
        {
            get
            {
                return caseno;
            }
        }

        public int ixPerson
        {
            get
            {
                return _ixPerson;
            }
            set
            {
                _ixPerson = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public DateTime Start
        {
            get
            {
                return start;
            }
            set
            {
                // Truncates to whole seconds in the same way as the constructor, so values
                // assigned later match the precision of those set at construction.
                start = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
            }
        }

        public DateTime End
        {
            get
            {
                return end;
            }
            set
            {
                end = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
            }
        }

        /// <summary>
        /// Splits in place. With start 9:00, end 11:00 and split 10:00, this interval becomes
        /// 9:00–10:00 and the returned one covers 10:00–11:00 with the same case number and title.
        /// The returned interval's ixPerson is left at 0. A split at or outside either bound
        /// returns null and leaves this interval unchanged.
        /// </summary>
        public FBInterval Split(DateTime split)
        {
            FBInterval ret = null;
            if (split <= start || split >= end)
                return null;

            ret = new FBInterval(caseno, title, split, end);
            end = split;
            return ret;
        }
    }

    // A class to help sort cases in the syncing window
    class casesorter : System.Collections.IComparer
    {
        public casesorter()
        {
        }

        /// <summary>
        /// Casts both arguments to FBCase, so any other type throws InvalidCastException, and a
        /// null argument throws NullReferenceException on CaseNo. Orders ascending by case number,
        /// and explicit comparison avoids the overflow that subtracting two longs could cause.
        /// </summary>
        public virtual int Compare(Object x, Object y)
        {
            int retval;

            FBCase a = null;
            FBCase b = null;

            a = (FBCase)x;
            b = (FBCase)y;

            long ax = a.CaseNo;
            long by = b.CaseNo;

            if (ax == by) retval = 0;
            else if (ax > by) retval = 1;
            else retval = -1;

            return retval;
        }
    }
}
