/*
 * Tests of title classification: TitleGroup gathers titles with observation counts, Classify pulls
 * out groups of titles that share a start or end phrase, and title splits a window title at its
 * first and last " - ". The descending sorters and TimeFmt.TimeString are covered too.
 */
using System;
using System.Collections;
using TimeSprite1;
using Xunit;

public class ClassifyTests
{
    static title Title(string text, int obs)
    {
        title t = new title(text);
        t.Obs = obs;
        return t;
    }

    [Fact]
    public void ClassifiesTitlesByTheirSharedEndPhrase()
    {
        TitleGroup all = new TitleGroup();
        all.Add(Title("Inbox - Mail", 2));
        all.Add(new[] { Title("Sent - Mail", 1), Title("Report - Word", 2) });
        all.Add(new TitleGroup(new[] { Title("Budget - Word", 1), Title("Notes", 1) }));
        TestDb.Open().Dispose();
        all.Add(new ActivityRecord(DateTime.Now, "Inbox - Mail", 0, 0, "mail.exe", "", false));
        // Add takes a title, an array, another group or a sample, and totals their observations: 2
        // + 1 + 2 + 1 + 1 for the titles plus 1 for the sample gives 8.
        Assert.Equal(8, all.TotalTime);

        // Classify moves the grouped titles out of the group it runs on, so only Notes is left in
        // all.
        ArrayList groups = all.Classify(1);

        Assert.Equal(2, groups.Count);
        TitleGroup mail = (TitleGroup)groups[0], word = (TitleGroup)groups[1];
        Assert.Equal("Mail", mail.Common);
        // Four Mail observations show as 00:04:00, four minutes, and the members' short titles
        // lose the shared "Mail".
        Assert.Equal("00:04:00", mail.FormattedTime);
        Assert.Equal(new[] { "Inbox", "Sent" }, new[] { ((title)mail.Members[0]).ShortTitle, ((title)mail.Members[1]).ShortTitle });
        Assert.Equal("Word", word.Common);
        Assert.Equal(3, word.TotalTime);
        Assert.Equal("Notes", all.Common);
        Assert.Equal(1, all.MemberCount);
    }

    [Fact]
    public void ClassifyTwoSplitsEachGroupOnceMore()
    {
        TitleGroup all = new TitleGroup(new[] {
            Title("Project A - Doc1 - Word", 1), Title("Project A - Doc2 - Word", 1), Title("Project B - Doc3 - Word", 1),
            Title("Other - Mail", 1), Title("More - Mail", 1) });

        // A level of 2 splits each group once more: the three Word titles yield "Word - Project A"
        // with two members, and the one left keeps the plain "Word".
        ArrayList groups = all.Classify(2);

        Assert.Equal(new[] { "Word - Project A", "Word", "Mail" },
            new[] { ((TitleGroup)groups[0]).Common, ((TitleGroup)groups[1]).Common, ((TitleGroup)groups[2]).Common });
        Assert.Equal(new[] { 2, 1, 2 },
            new[] { ((TitleGroup)groups[0]).MemberCount, ((TitleGroup)groups[1]).MemberCount, ((TitleGroup)groups[2]).MemberCount });
        Assert.Equal("Project B - Doc3", ((title)((TitleGroup)groups[1]).Members[0]).ShortTitle);
    }

    [Fact]
    public void TopPhraseNeedsTwoTitlesAndBestTitleFallsBackToTheMostObserved()
    {
        TitleGroup start = new TitleGroup(new[] { Title("Shop - cart", 1), Title("Shop - checkout", 1), Title("News - today", 1) });
        TopPhrase p = start.FindTopPhrase();
        Assert.True(p.Start);
        Assert.Equal("Shop", p.Phrase);
        Assert.Equal(2, p.count);

        TitleGroup apart = new TitleGroup(new[] { Title("Alpha", 1), Title("Beta", 5), Title("Gamma", 5) });
        // No phrase is shared by two titles, so FindTopPhrase and Split give null, and
        // FindBestTitle takes the most observed title, Beta with 5, ahead of Gamma with the same
        // count.
        Assert.Null(apart.FindTopPhrase());
        Assert.Null(apart.Split());
        TopPhrase best = apart.FindBestTitle();
        Assert.Equal("Beta", best.Phrase);
        Assert.Equal(5, best.count);
        // With a shared phrase, the best title is that phrase rather than a whole title.
        Assert.Equal("Shop", start.FindBestTitle().Phrase);
    }

    [Fact]
    public void TitlesSplitAtTheirFirstAndLastDelimiter()
    {
        title t = new title("A - B - C");
        Assert.Equal(new[] { "A", "B - C", "C", "A - B" }, new[] { t.StartPhrase, t.StartRemainder, t.EndPhrase, t.EndRemainder });
        t.ShortTitle = "x-y";
        // "x-y" has no spaced delimiter, so both phrases are the whole text and both remainders
        // are empty; WindowTitle keeps the text given to the constructor.
        Assert.Equal(new[] { "x-y", "", "x-y", "" }, new[] { t.StartPhrase, t.StartRemainder, t.EndPhrase, t.EndRemainder });
        t.ShortTitle = "Plain";
        Assert.Equal(new[] { "Plain", "", "Plain", "" }, new[] { t.StartPhrase, t.StartRemainder, t.EndPhrase, t.EndRemainder });
        Assert.Equal("A - B - C", t.WindowTitle);
    }

    [Fact]
    public void SortersPutTheMostObservedFirst()
    {
        ArrayList titles = new ArrayList { Title("a", 2), Title("b", 5), Title("c", 3) };
        titles.Sort(new titlesorter());
        Assert.Equal("b", ((title)titles[0]).WindowTitle);
        Assert.Equal("a", ((title)titles[2]).WindowTitle);

        ArrayList words = new ArrayList { new DictionaryEntry("x", new wordcount(1)), new DictionaryEntry("y", new wordcount(4)), new DictionaryEntry("z", new wordcount(2)) };
        words.Sort(new wordlistsorter());
        Assert.Equal(new object[] { "y", "z", "x" }, new[] { ((DictionaryEntry)words[0]).Key, ((DictionaryEntry)words[1]).Key, ((DictionaryEntry)words[2]).Key });
    }

    [Fact]
    public void TimeStringFormatsSecondsWithHoursPast24()
    {
        Assert.Equal("01:02:05", TimeFmt.TimeString(3725));
        // 90059 s is 25 h and 59 s, shown as 25:00:59.
        Assert.Equal("25:00:59", TimeFmt.TimeString(90059));
        Assert.Equal("00:00:00", TimeFmt.TimeString(0));
    }
}
