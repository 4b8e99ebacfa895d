using System;
using System.Collections;
using System.Diagnostics;

namespace TimeSprite1
{
	/// <summary>
	/// Represents a hierarchical activity record from the database
	/// </summary>
	public class JournalRecord : ActivityRecord
	{
		/// <summary>
		/// The parent is either another JournalRecord or some other object at the root; TreeID
		/// chains only through JournalRecord parents.
		/// </summary>
		protected object parent;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Record">Activity record to initialize the object with</param>
		/// <param name="Parent">Parent of this record -- child nodes call this constructor with an instace of TimeInterval</param>
		public JournalRecord(ActivityRecord Record, object Parent) : base(Record)
		{
			parent = Parent;
			// The field is assigned before this check, but a null parent still makes the
			// constructor throw.
			if (Parent == null)
				throw new ArgumentException("Creating a journal record with no parent");
		}
		/// <summary>
		/// Copy a journal record into this one
		/// </summary>
		/// <param name="rhs"></param>
		/// <returns></returns>
		public virtual JournalRecord Copy(JournalRecord rhs)
		{
			parent = rhs.parent;
			base.Copy(rhs);
			return this;
		}
		/// <summary>
		/// Read-only parent object for this row
		/// </summary>
		public object Parent
		{
			get
			{
				return parent;
			}
		}
		/// <summary>
		/// Returns the tree id for this row, which is used to identify it in a VT_TreeAdvanced control
		/// </summary>
		public string TreeID
		{
			get
			{
				JournalRecord p = null;

				p = parent as JournalRecord;
				if (p != null)
					return p.TreeID + '.' + time.Ticks.ToString();
				else
					return time.Ticks.ToString();
			}
		}
	}
	/// <summary>
	/// A node in the activity tree that holds child intervals or activity records
	/// </summary>
	public class TimeInterval : JournalRecord
	{	
		/// <summary>
		/// Children are assumed to be either all TimeInterval or all ActivityRecord; the properties
		/// below inspect only Children[0] to decide which.
		/// </summary>
		protected ArrayList children;

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="Record">ActiveRecord to initialize this object with</param>
		/// <param name="Parent">Parent, used for building a tree control</param>
		public TimeInterval(ActivityRecord Record, object Parent) : base(Record, Parent)
		{
			children = new ArrayList();
		}
		/// <summary>
		/// Copies a TimeInterval into this one
		/// </summary>
		/// <param name="rhs"></param>
		/// <returns></returns>
		public virtual TimeInterval Copy(TimeInterval rhs)
		{
			// Shares the same list reference, so changes made through either object are seen by
			// both.
			children = rhs.children;
			base.Copy(rhs);
			return this;
		}
		/// <summary>
		/// Read-only access to the children of this TimeInterval
		/// </summary>
		public ArrayList Children
		{
			get
			{
				return children;
			}
		}
		/// <summary>
		/// Recursively returns all grandchildren of this node that have no children
		/// </summary>
		public virtual ArrayList Intervals
		{
			// A node with no children, or whose children are activity records, is itself one of
			// the deepest intervals.
			get
			{
				IEnumerator e;
				ArrayList result = null;

				e = null;
				TimeInterval child = null;
				result = new ArrayList();
				if (children.Count == 0 || !(children[0] is TimeInterval))
				{
					result.Add(this);
					return result;
				}
				e = children.GetEnumerator();
				while (e.MoveNext())
				{
					child = (TimeInterval)e.Current;
					result.AddRange(child.Intervals);
				}
				return result;
			}
		}
		/// <summary>
		/// Returns the total duration of the activity stored at this node formatted as hh:mm:ss
		/// </summary>
		public string Duration
		{
			get
			{
				return TimeFmt.TimeString(IntervalTime);
			}
		}
		/// <summary>
		/// Returns the total time spent at this node in seconds
		/// </summary>
		public int IntervalTime
		{
			get
			{
				int elapsed;
				int i;
				
				elapsed = 0;
				if (Children != null && Children.Count > 0)
				{	
					if (Children[0] is TimeInterval)
					{
						for (i = 0; i < Children.Count; i++)
							elapsed += ((TimeInterval)Children[i]).IntervalTime;
					}
					else
					{
						elapsed = Children.Count * 60;
					}
				}
				return elapsed;
			}
		}
		/// <summary>
		/// Returns all children that have no children themselves
		/// </summary>
		public ArrayList AllChildActivities
		{
			get
			{
				ArrayList t;
				int i;

				t = new ArrayList();
				if (Children != null && Children.Count > 0)
				{	
					if (Children[0] is TimeInterval)
					{
						for (i = 0; i < Children.Count; i++)
							t.AddRange(((TimeInterval)Children[i]).AllChildActivities);
					}
					else
					{
						t.AddRange(Children);
					}
				}
				return t;
			}
		}
		/// <summary>
		/// Returns all descendants and children
		/// </summary>
		public ArrayList AllDescendants
		{
			get
			{
				IEnumerator e;
				ArrayList t;
				TimeInterval child;

				child = null;
				e = null;
				t = new ArrayList();
				if (Children != null)
				{
					e = Children.GetEnumerator();
					while (e.MoveNext())
					{
						t.Add(e.Current);
						// The as-cast lets activity records be added without recursing into them.
						child = e.Current as TimeInterval;
						if (child != null)
							t.AddRange(child.AllDescendants);
					}
				}
				return t;
			}
		}
		/// <summary>
		/// Gets all children nodes that have notes and are not displayed
		/// </summary>
		public ArrayList HiddenChildrenWithNotes
		{
			get
			{
				ArrayList t;
				int i;
				TimeInterval ti;
				ActivityRecord a;

				t = new ArrayList();
				ti = null;
				a = null;
				if (Children != null && Children.Count > 0)
				{
					if (Children[0] is TimeInterval)
					{
						for (i = 0; i < Children.Count; i++)
						{
							ti = (TimeInterval)Children[i];
							t.AddRange(ti.HiddenChildrenWithNotes);
							// The first child is skipped as the displayed one. Intervals check i >
							// 0, while the record loop starts at 1.
							if (i > 0 && ti.Note != null && !ti.Note.Equals(String.Empty))
								t.Add(ti);
						}
					}
					else
					{
						for (i = 1; i < Children.Count; i++)
						{
							a = (ActivityRecord)Children[i];
							if (a.Note != null && !a.Note.Equals(String.Empty))
								t.Add(a);
						}
					}
				}
				return t;
			}
		}
	}
}
