namespace TimeSprite1
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using Microsoft.Win32;
	using System.Text.RegularExpressions;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A title group is a set of similar window titles that can be broken down further or classified into categories
	/// </summary>
	public class TitleGroup
	{
		/// <summary>
		/// firstwords and lastwords map each phrase to its wordcount. FindTopPhrase builds them on
		/// first use, and Split then keeps them in step as titles are shortened, so they are never
		/// rebuilt from the shortened titles.
		/// </summary>
		ArrayList members;
		HybridDictionary firstwords;
		HybridDictionary lastwords;
		string common;
		Icon rowIcon;
		float percent;

		/// <summary>
		/// Title group constructor
		/// </summary>
		/// <param name="Members">Titles in this group</param>
		/// <param name="Common">String that is common to all titles in this group</param>
		public TitleGroup(ICollection Members, string Common)
		{
			members = new ArrayList(Members);
			common = Common;
		}
		/// <summary>
		/// Title group constructor 
		/// </summary>
		public TitleGroup()
		{
			members = new ArrayList();
			common = String.Empty;
		}
		/// <summary>
		/// Title group constructor 
		/// </summary>
		/// <param name="Members">Titles in this group</param>
		public TitleGroup(ICollection Members)
		{
			members = new ArrayList(Members);
			common = String.Empty;
		}
		/// <summary>
		/// Read-only total time spent on this group
		/// </summary>
		public int TotalTime
		{
			get
			{
				IEnumerator e;
				title t;
				int obs;

				e = members.GetEnumerator();
				obs = 0;
				while (e.MoveNext())
				{
					t = (title)e.Current;
					obs += t.Obs;
				}
				return obs;
			}
		}
		/// <summary>
		/// Percentage of total time for the parent node that this group composes
		/// </summary>
		public float Percent
		{
			get
			{
				return percent;
			}
			set
			{
				percent = value;
			}
		}
		/// <summary>
		/// Time formatted as hh:mm:ss
		/// </summary>
		public string FormattedTime
		{
			get
			{
				return TimeFmt.TimeString(TotalTime * 60);
			}
		}
		/// <summary>
		/// Returns the common phrase for this group
		/// </summary>
		public string Common
		{
			get
			{
				// This is a reference comparison: only the String.Empty instance set by the
				// constructors falls back to the first member's title. That fallback throws if the
				// group has no members.
				if (Object.ReferenceEquals(common, String.Empty))
				{
					return ((title)members[0]).WindowTitle;
				}
				else
					return common;
			}
			set
			{
				common = value;
			}
		}
		/// <summary>
		/// Titles in this group
		/// </summary>
		public ArrayList Members
		{
			get
			{
				// Returns a copy of the list, so callers cannot change membership, but the title
				// objects themselves are shared.
				return new ArrayList(members);
			}
		}
		/// <summary>
		/// Number of titles in this group
		/// </summary>
		public int MemberCount
		{
			get
			{
				return members.Count;
			}
		}
		/// <summary>
		/// Splits this group up into named groups based on the common words at the start or end of titles
		/// </summary>
		/// <returns></returns>
		public TitleGroup Split()
		{
			title t;
			TopPhrase p = null;
			ArrayList newmembers = null;
			TitleGroup g;
			string delimited;
			string remainder;
			IEnumerator e;
			ArrayList keep = null;

			e = null;
			t = null;
			delimited = null;
			remainder = null;
			p = FindTopPhrase();
			newmembers = new ArrayList();
			keep = new ArrayList();
			if (p == null)
				return null;
			e = members.GetEnumerator();
			while (e.MoveNext())
			{
				t = (title)e.Current;
				// A title that consists only of the phrase moves with an empty short title. Its
				// counts in both dictionaries are decremented so that it cannot drive later
				// splits.
				if (t.ShortTitle.Equals(p.Phrase))
				{
					newmembers.Add(t);
					if (t.EndPhrase != null && !t.EndPhrase.Equals(String.Empty))
						((wordcount)(lastwords[t.EndPhrase])).Count--;
					if (t.StartPhrase != null && !t.StartPhrase.Equals(String.Empty))
						((wordcount)(firstwords[t.StartPhrase])).Count--;
					t.ShortTitle = String.Empty;
				}
				else
				{
					if (p.Start)
					{
						delimited = t.StartPhrase;
						remainder = t.StartRemainder;
					}
					else
					{
						delimited = t.EndPhrase;
						remainder = t.EndRemainder;
					}
					if (delimited.Equals(p.Phrase))
					{
						newmembers.Add(t);
						// Only the opposite dictionary is decremented here, because the phrase's
						// own entry is removed whole after the loop.
						if (p.Start)
						{
							if (t.EndPhrase != null && !t.EndPhrase.Equals(String.Empty))
								((wordcount)(lastwords[t.EndPhrase])).Count--;
						}
						else
							if (t.StartPhrase != null && !t.StartPhrase.Equals(String.Empty))
							((wordcount)(firstwords[t.StartPhrase])).Count--;
						// Setting ShortTitle clears the cached splits, so a later split of the new
						// group works on the remainder.
						t.ShortTitle = remainder;
					}
					else
					{
						keep.Add(t);
					}
				}
			}
			if (p.Start)
				firstwords.Remove(p.Phrase);
			else
				lastwords.Remove(p.Phrase);
			members = keep;
			if (common.Equals(String.Empty))
				g = new TitleGroup(newmembers, p.Phrase);
			else
				g = new TitleGroup(newmembers, common + " - " + p.Phrase);
			return g;
		}
		/// <summary>
		/// Updates the observational count for the matching title -- if no matching title is found
		/// then a new one is added
		/// </summary>
		/// <param name="Record">ActivityRecord corresponding to the title in this group that you would like to update</param>
		public void Add(ActivityRecord Record)
		{
			title t;
			IEnumerator e;

			t = null;
			e = members.GetEnumerator();
			while (e.MoveNext())
			{
				t = (title)e.Current;
				// Matching uses the full WindowTitle, not ShortTitle. An unmatched record adds a
				// new title starting at Obs 1.
				if (t.WindowTitle.Equals(Record.Activity))
				{
					t.Obs++;
					return;
				}
			}
			members.Add(new title(Record.Activity));
		}
		/// <summary>
		/// Adds a title to this group
		/// </summary>
		/// <param name="Title">Title to add</param>
		public void Add(title Title)
		{
			members.Add(Title);
		}
		/// <summary>
		/// Adds a title group to this group (essentially just adds the titles)
		/// </summary>
		/// <param name="Group">TitleGroup to add</param>
		public void Add(TitleGroup Group)
		{
			// The titles are shared with the other group, not copied.
			members.AddRange(Group.members);
		}
		/// <summary>
		/// Adds a list of titles to this group
		/// </summary>
		/// <param name="Members">List of titles to add</param>
		public void Add(ICollection Members)
		{
			members.AddRange(Members);
		}
		/// <summary>
		/// Classifies titles in this group down by the specified levels
		/// </summary>
		/// <param name="level">Number of title level to break down (1 simply creates a tree of children)</param>
		/// <returns></returns>
		public ArrayList Classify(int level)
		{
			TitleGroup r;
			ArrayList newmembers;
			TitleGroup rr, nn;
			ArrayList g = null;

			newmembers = null;
			nn = null;
			IEnumerator e = null;
			r = null;
			rr = null;
			g = new ArrayList();
			newmembers = new ArrayList();
			nn = Split();
			while (nn != null)
			{
				g.Add(nn);
				nn = Split();
			}
			// Level 2 splits each first-level group once more and keeps its leftovers only when
			// some remain. Any other level returns just the first-level groups.
			if (level == 2)
			{
				e = g.GetEnumerator();
				while (e.MoveNext())
				{
					r = (TitleGroup)e.Current;
					rr = r.Split();
					while (rr != null)
					{
						newmembers.Add(rr);
						rr = r.Split();
					}
					if (r.MemberCount > 0)
						newmembers.Add(r);
				}
			}
			else
				newmembers = g;
			return newmembers;
		}
		/// <summary>
		/// Finds the phrase that occurs most often at either the start or end of a window title
		/// </summary>
		/// <returns></returns>
		public TopPhrase FindTopPhrase()
		{
			TopPhrase result;
			int firstcount, lastcount;
			IDictionaryEnumerator lastenum, firstenum;
			IEnumerator e = null;

			lastenum = null;
			firstenum = null;
			result = null;
			if (firstwords == null)
			{
				firstwords = new HybridDictionary();
				lastwords = new HybridDictionary();
				e = members.GetEnumerator();
				while (e.MoveNext())
				{
					AddPhrase(((title)e.Current).StartPhrase, firstwords);
					AddPhrase(((title)e.Current).EndPhrase, lastwords);
				}
			}
			firstcount = 0;
			DictionaryEntry firstentry = new DictionaryEntry();
			firstenum = firstwords.GetEnumerator();
			while (firstenum.MoveNext())
			{
				int c = ((wordcount)firstenum.Value).Count;
				if ( c > firstcount)
				{
					firstcount = c;
					firstentry = firstenum.Entry;
				}
			}
			lastcount = 0;
			DictionaryEntry lastentry = new DictionaryEntry();
			lastenum = lastwords.GetEnumerator();
			while (lastenum.MoveNext())
			{
				int c = ((wordcount)lastenum.Value).Count;
				if (c > lastcount)
				{
					lastcount = c;
					lastentry = lastenum.Entry;
				}
			}
			// A phrase must appear at least twice to count. Ties between the two sides go to the
			// start phrase, and within a side the first entry enumerated with the highest count
			// wins.
			if (firstcount < 2 && lastcount < 2)
				return null;
			result = new TopPhrase();
			if (firstcount >= lastcount)
			{
				result.Start = true;
				result.Phrase = (string)firstentry.Key;
				result.count = firstcount;
			}
			else
			{
				result.Start = false;
				result.Phrase = (string)lastentry.Key;
				result.count = lastcount;
			}
			return result;
		}
		/// <summary>
		/// Works like FindTopPhrase but never returns null. When no phrase is shared, it picks the
		/// title with the most Obs, taking the first on ties, and it throws on an empty group.
		/// </summary>
		public TopPhrase FindBestTitle()
		{
			TopPhrase result;
			int firstcount, lastcount;
			IDictionaryEnumerator lastenum, firstenum;
			IEnumerator e = null;

			lastenum = null;
			firstenum = null;
			result = null;
			if (firstwords == null)
			{
				firstwords = new HybridDictionary();
				lastwords = new HybridDictionary();
				e = members.GetEnumerator();
				while (e.MoveNext())
				{
					AddPhrase(((title)e.Current).StartPhrase, firstwords);
					AddPhrase(((title)e.Current).EndPhrase, lastwords);
				}
			}
			firstcount = 0;
			DictionaryEntry firstentry = new DictionaryEntry();
			firstenum = firstwords.GetEnumerator();
			while (firstenum.MoveNext())
			{
				int c = ((wordcount)firstenum.Value).Count;
				if ( c > firstcount)
				{
					firstcount = c;
					firstentry = firstenum.Entry;
				}
			}
			lastcount = 0;
			DictionaryEntry lastentry = new DictionaryEntry();
			lastenum = lastwords.GetEnumerator();
			while (lastenum.MoveNext())
			{
				int c = ((wordcount)lastenum.Value).Count;
				if (c > lastcount)
				{
					lastcount = c;
					lastentry = lastenum.Entry;
				}
			}
			result = new TopPhrase();
			if (firstcount < 2 && lastcount < 2)
			{
				result.Start = true;
				result.Phrase = ((title)members[0]).WindowTitle;
				result.count = ((title)members[0]).Obs;
				for (int i = 1; i < members.Count; i++)
					if (((title)members[i]).Obs > result.count)
					{
						result.Phrase = ((title)members[i]).WindowTitle;
						result.count = ((title)members[i]).Obs;
					}
			}
			else if (firstcount >= lastcount)
			{
				result.Start = true;
				result.Phrase = (string)firstentry.Key;
				result.count = firstcount;
			}
			else
			{
				result.Start = false;
				result.Phrase = (string)lastentry.Key;
				result.count = lastcount;
			}
			return result;
		}
		/// <summary>
		/// Returns an icon corresponding to this group, used only by the WinTab window
		/// </summary>
		public Icon RowIcon
		{
			get
			{
				return rowIcon;
			}
			set
			{
				rowIcon = value;
			}
		}
		void AddPhrase(string Phrase, HybridDictionary Phraselist)
		{
			if (Phraselist.Contains(Phrase))
				((wordcount)Phraselist[Phrase]).Count++;
			else
				Phraselist.Add(Phrase, new wordcount(1));
		}
	}
}
