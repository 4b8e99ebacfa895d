namespace TimeSprite1
{
	using System;

	/// <summary>
	/// This class represents an activity record from the database
	/// </summary>
	public class ActivityRecord
	{
		protected DateTime time;
		protected string activity;
		protected string process;
		protected int processid;
		protected string group;
		protected bool groupedbytime;
		protected long fogbugzcase;
		static private database db;

		/// <summary>
		/// Copy constructor -- create a new ActivityRecord object from an existing one
		/// </summary>
		/// <param name="rhs">ActivityRecord to copy</param>
		public ActivityRecord(ActivityRecord rhs)
		{
			time = rhs.time;
			activity = rhs.activity;
			process = rhs.process;
			processid = rhs.processid;
			fogbugzcase = rhs.fogbugzcase;
			group = rhs.group;
			groupedbytime = rhs.groupedbytime;
		}

		/// <summary>
		/// ActivityRecord constructor 
		/// </summary>
		/// <param name="Time">Time associated with this row</param>
		/// <param name="Activity">Activity (window title)</param>
		/// <param name="ProcessID">Process ID of the process with that window title</param>
		/// <param name="FogBugzCase">Fogbugz case for that activity, -1 if not specified</param>
		/// <param name="Process">Process name (exe name or .htm)</param>
		/// <param name="Group">Group name the activity belongs to</param>
		/// <param name="GroupedByTime">Indicates whether this is the primary row for a group interval</param>
		public ActivityRecord(DateTime Time, string Activity, int ProcessID, long FogBugzCase, string Process, string Group, bool GroupedByTime)
		{
			time = Time;
			activity = Activity;
			process = Process;
			processid = ProcessID;
			group = Group;		
			groupedbytime = GroupedByTime;
			fogbugzcase = FogBugzCase;
			if (db == null)
				db = new database();
		}

		/// <summary>
		/// Copy operator -- copy an existing ActivityRecord into this object
		/// </summary>
		/// <param name="rhs">ActivityRecord to copy</param>
		/// <returns>This object</returns>
		public ActivityRecord Copy(ActivityRecord rhs)
		{
			time = rhs.time;
			activity = rhs.activity;
			process = rhs.process;
			processid = rhs.processid;
			fogbugzcase = rhs.fogbugzcase;
			group = rhs.group;		
			groupedbytime = rhs.groupedbytime;
			return this;
		}

		/// <summary>
		/// Read-only time associated with this row
		/// </summary>
		public DateTime Time
		{
			get
			{
				return time;
			}
		}

		/// <summary>
		/// Activity for this row (window title)
		/// </summary>
		public string Activity
		{
			get
			{
				return activity;
			}
			set
			{
				activity = value;
			}
		}

		/// <summary>
		/// Process name for this row (exe name, or .htm)
		/// </summary>
		public string Process
		{
			get
			{
				return process;
			}
			set
			{
				process = value;
			}
		}

		/// <summary>
		/// Read-only ProcessID for the process that owns the window displayed during this activity
		/// </summary>
		public int ProcessID
		{
			get
			{
				return processid;
			}
		}

		/// <summary>
		/// FogBugzCase associated with this activity, -1 if none associated
		/// </summary>
		public long FogBugzCase
		{
			get
			{
				return fogbugzcase;
			}
			set
			{
				SqliteQuery q = null;

				fogbugzcase = value;
				q = db.Prepare("UPDATE OBS SET fogbugzbugid = $new \t\t WHERE time = $time;");
				q.Bind("$time", time.Ticks);
				q.Bind("$new", value);
				q.Step();
				q.Dispose();
			}
		}

		/// <summary>
		/// FogBugz case title for the case for this activity
		/// </summary>
		public string FogBugzCaseTitle
		{
			get
			{
			
				FBCase c = null;

				if (fogbugzcase > 0)
					c = db.GetCase(fogbugzcase);
				if (c != null)
					return c.ToString();
				else
					return String.Empty;
			}
		}

		/// <summary>
		/// Group name this activity belongs to
		/// </summary>
		public string Group
		{
			get
			{
				return group;
			}
			set
			{
				group = value;
			}
		}

		/// <summary>
		/// Indicates if this Activity is the primary activity for a group interval
		/// </summary>
		public bool GroupedByTime
		{
			get
			{
				return groupedbytime;
			}
		}

		/// <summary>
		/// Gets/sets the general-purpose note associated with this activity
		/// </summary>
		public string Note
		{
			get
			{
				SqliteQuery q = null;
				string s = null;

				q = db.Prepare(	"SELECT note FROM obs " +
								"\t\tWHERE time = $time;");
				q.Bind("$time", time.Ticks);
				if (q.Step() == (int)SqliteErrorCode.Row)
					s = q.ColumnText(0);
				q.Dispose();
				return s;
			}
			set 
			{
				SqliteQuery q = null;

				q = db.Prepare("UPDATE OBS SET note = $new \t\t WHERE time = $time;");
				q.Bind("$time", time.Ticks);
				q.Bind("$new", value);
				q.Step();
				q.Dispose();
			}
		}
	}
}
