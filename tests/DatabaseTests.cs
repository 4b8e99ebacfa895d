using System;
using System.Collections;
using TimeSprite1;
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void RecordsAndReadsSamples()
    {
        DateTime t = new DateTime(2020, 1, 1, 9, 0, 0);
        using (database d = TestDb.Open())
        {
            d.AddObs("Inbox - Mail", "mail.exe", t);
            d.AddObs("Sent - Mail", t.AddMinutes(1));
            ArrayList r = d.GetRecords(t, t.AddHours(1));
            Assert.Equal(2, r.Count);
            Assert.Equal("Inbox - Mail", ((ActivityRecord)r[0]).Activity);
            Assert.Equal("mail.exe", ((ActivityRecord)r[0]).Process);
        }
    }
}
