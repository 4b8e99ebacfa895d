namespace TimeSprite1
{
	/// <summary>
	/// Time limit and reminder state for a group
	/// </summary>
	public class GroupLimitInfo
	{
		string groupName;
		int limit;
		int interval;
		int time;
		int lastreminder;

		/// <summary>
		/// GroupLimitInfo constructor
		/// </summary>
		/// <param name="GroupName">Name of the group to keep limits for</param>
		/// <param name="Limit">Time limit before which the first reminder is issued</param>
		/// <param name="Interval">Interval after the limit that reminders are issued</param>
		public GroupLimitInfo(string GroupName, int Limit, int Interval)
		{
			groupName = GroupName;
			limit = Limit;
			interval = Interval;
			time = 0;
			lastreminder = 0;
		}

		/// <summary>
		/// Name of the group
		/// </summary>
		public string GroupName
		{
			get
			{
				return groupName;
			}
		}

		/// <summary>
		/// Read-only time limit after which reminders are issued
		/// </summary>
		public int Limit
		{
			get
			{
				return limit;
			}
		}

		/// <summary>
		/// Read-only interval after which reminders are issued
		/// </summary>
		public int Interval
		{
			get
			{
				return interval;
			}
		}

		/// <summary>
		/// Time spent on this group
		/// </summary>
		public int Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}

		/// <summary>
		/// Time of last reminder (relative to time limit)
		/// </summary>
		public int LastReminder
		{
			get
			{
				return lastreminder;
			}
			set
			{
				lastreminder = value;
			}
		}

		/// <summary>
		/// Indicates whether a reminder is due
		/// </summary>
		public bool ReminderDue
		{
			get
			{
				// Without an interval, exactly one reminder falls due once time reaches the limit.
				// LastReminder 0 means none has been given yet, so the caller must set it to a
				// nonzero value to stop repeats.
				if (limit > 0 && time >= limit && lastreminder == 0 && interval == 0)
					return true;
				// With an interval, a reminder is due once time has reached the limit (if any) and
				// that much time has passed since LastReminder. For example, with limit 3600,
				// interval 600 and LastReminder 3600, the next is due at time 4200.
				if (interval > 0 && time >= limit && time - lastreminder >= interval)
					return true;
				return false;
			}
		}
	}
}
