using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

/// <summary>
/// This class represents a window title -- it's usually used only in classification trees
/// </summary>
public class title
{
	/// <summary>
	/// obs counts observations, each about a minute apart, so FormattedTime shows obs * 60 seconds.
	/// </summary>
	int obs;
	float percent;
	string windowTitle, group;
	int process;
	string shortTitle;
	string startPhrase, startRemainder;
	string endPhrase, endRemainder;
	static Regex start_phrase;
	static Regex end_phrase;

	/// <summary>
	/// Window title constructor
	/// </summary>
	/// <param name="WindowTitle">Window title for this title</param>
	/// <param name="Process">Process associated with this title (usually not used)</param>
	public title(string WindowTitle, int Process)
	{
		obs = 1;
		windowTitle = WindowTitle;
		process = Process;
		shortTitle = WindowTitle;
	}
	/// <summary>
	/// Window title constructor
	/// </summary>
	/// <param name="WindowTitle">Window title for this title</param>
	public title(string WindowTitle)
	{
		obs = 1;
		windowTitle = WindowTitle;
		process = 0;
		shortTitle = WindowTitle;
	}
	/// <summary>
	/// Read-only window title
	/// </summary>
	public string WindowTitle
	{
		get
		{
			return windowTitle;
		}
	}
	/// <summary>
	/// Read-only process
	/// </summary>
	public int Process
	{
		get
		{	
			return process;
		}
	}
	/// <summary>
	/// Short title -- portion of the window title that doesn't have duplicate words from parent nodes
	/// </summary>
	public string ShortTitle
	{
		get
		{
			return shortTitle;
		}
		// Clears the cached splits so the phrase properties are recomputed from the new short
		// title the next time they are read.
		set
		{
			shortTitle = value;
			startPhrase = null;
			startRemainder = null;
			endPhrase = null;
			endRemainder = null;
		}
	}
	/// <summary>
	/// Object grouping that this title belongs to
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
	/// Observations for this window title
	/// </summary>
	public int Obs
	{
		get
		{
			return obs;
		}
		set
		{
			obs = value;
		}
	}
	/// <summary>
	/// Returns the start phrase for this title
	/// </summary>
	public string StartPhrase
	{
		get
		{
			if (startPhrase == null)
				SplitStart();
			return startPhrase;
		}
	}
	/// <summary>
	/// Returns the end phrase for this title
	/// </summary>
	public string EndPhrase
	{
		get
		{
			if (endPhrase == null)
				SplitEnd();
			return endPhrase;
		}
	}
	/// <summary>
	/// Returns the start remainder for this title -- the portion after the start phrase
	/// </summary>
	public string StartRemainder
	{
		get
		{	
			if (startRemainder == null)
				SplitStart();
			return startRemainder;
		}
	}
	/// <summary>
	/// Returns the end remainder for this title -- the portion before the end phrase
	/// </summary>
	public string EndRemainder
	{
		get
		{
			if (endRemainder == null)
				SplitEnd();
			return endRemainder;
		}
	}
	/// <summary>
	/// Returns observations formatted as hh:mm:ss
	/// </summary>
	public string FormattedTime
	{
		get
		{
			return TimeFmt.TimeString(obs * 60);
		}
	}
	/// <summary>
	/// Percentage of total time for the parent node that this title composes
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
	/// The regex is built once and shared by all titles. The phrase is the leading text up to the
	/// first delimiter run, which must be followed by whitespace. For example, "Inbox - Mail" gives
	/// phrase "Inbox" and remainder "Mail".
	/// </summary>
	void SplitStart()
	{
		Match m;

		m = null;
		if (start_phrase == null)
			start_phrase = new Regex("^[-:\\|>@«»–—‹›\\s]*(?<phrase>(\\S{3,}?|\\S).*?)\\s*[-:\\|>@«»–—‹›][-:\\|>@«»–—‹›\\s]*\\s+(?<remainder>.+)$", RegexOptions.Compiled);
		if (!SplitNoDelim())
		{
			m = start_phrase.Match(shortTitle);
			if (m.Success)
			{
				startPhrase = m.Groups["phrase"].ToString();
				startRemainder = m.Groups["remainder"].ToString();
			}
			else
			{
				// A delimiter without the whitespace the regex needs, as in "a-b", makes the whole
				// short title the phrase.
				startPhrase = shortTitle;
				startRemainder = String.Empty;
			}
		}
	}
	/// <summary>
	/// The greedy remainder makes this split at the last delimiter, which needs whitespace on both
	/// sides. For example, "A - B - C" gives remainder "A - B" and phrase "C".
	/// </summary>
	void SplitEnd()
	{
		Match m;
		m = null;
		if (end_phrase == null)
			end_phrase = new Regex("^(?<remainder>.*\\S)\\s+[-:\\|>@«»–—‹›][-:\\|>@«»–—‹›\\s]*\\s+(?<phrase>.+)$", RegexOptions.Compiled);
		if (!SplitNoDelim())
		{
			m = end_phrase.Match(shortTitle);
			if (m.Success)
			{
				endPhrase = m.Groups["phrase"].ToString();
				endRemainder = m.Groups["remainder"].ToString();
			}
			else
			{
				endPhrase = shortTitle;
				endRemainder = String.Empty;
			}
		}
	}
	/// <summary>
	/// A title with no delimiter character gets both splits at once: the whole short title as the
	/// phrase and an empty remainder. Neither regex is run.
	/// </summary>
	bool SplitNoDelim()
	{
		string s;
		char[] delimiters;

		s = null;
		delimiters = null;
		s = ":-|>@«»–—‹›";
		delimiters = s.ToCharArray();
		if (shortTitle.IndexOfAny(delimiters) == -1)
		{
			startPhrase = shortTitle;
			startRemainder = String.Empty;
			endPhrase = shortTitle;
			endRemainder = String.Empty;
			return true;
		}
		else
			return false;
	}
}
