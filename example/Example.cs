// The main path a caller takes: open a time database, record samples, map a title to a group, then
// read the samples back and classify their titles.
using System;
using TimeSprite1;

public class Example
{
    public static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example.exe DATABASE-FILE");
            Environment.Exit(2);
        }

        // The file name is set on the class, not the instance, and before the first database is
        // built, since the constructor here takes no file name.
        database.Filename = args[0];
        using (database d = new database())
        {
            d.Init();

            DateTime start = DateTime.Today.AddHours(9);
            string[,] samples = {
                { "Inbox - Mail", "mail.exe" },
                { "Sent - Mail", "mail.exe" },
                { "Inbox - Mail", "mail.exe" },
                { "Report.doc - Word", "word.exe" },
                { "Budget.doc - Word", "word.exe" },
            };
            // Samples fall one minute apart from 9:00, so the five rows span 9:00 to 9:04.
            for (int i = 0; i < samples.GetLength(0); i++)
                Add(d, samples[i, 0], samples[i, 1], start.AddMinutes(i));
            // a repeated time, 20 s after the last sample
            Add(d, "Budget.doc - Word", "word.exe", start.AddMinutes(4).AddSeconds(20));

            d.MapGroup("Inbox - Mail", "Email");

            DateTime end = start.AddMinutes(samples.GetLength(0));
            Console.WriteLine("Samples from {0:t} to {1:t}:", start, end);
            // The window ends at 9:05, one minute past the last sample; a sample with no stored
            // group shows its mapped group, or a blank when GetMappedGroup finds none and gives
            // null.
            foreach (ActivityRecord r in d.GetRecords(start, end))
                Console.WriteLine("  {0:T}  {1,-20} {2,-10} {3}", r.Time, r.Activity, r.Process,
                    r.Group != String.Empty ? r.Group : d.GetMappedGroup(r.Activity));

            Console.WriteLine("Titles classified by shared phrase:");
            foreach (TitleGroup g in new TitleGroup(d.GetObs(start, end)).Classify(1))
                Console.WriteLine("  {0,-10} {1}  ({2} titles)", g.Common, g.FormattedTime, g.MemberCount);
        }
    }

    /// <summary>
    /// Records one sample; a DuplicateObsException is printed and swallowed, so the run goes on
    /// with the next sample.
    /// </summary>
    static void Add(database d, string title, string process, DateTime time)
    {
        try
        {
            d.AddObs(title, process, time);
            Console.WriteLine("Recorded {0:T} {1}", time, title);
        }
        catch (DuplicateObsException e)
        {
            Console.WriteLine("Refused: {0}", e.Message);
        }
    }
}
