using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// SqliteDb takes one file per process, so every test shares this one; each test keeps to its own
/// span of time.
/// </summary>
static class TestDb
{
    static TestDb()
    {
        string dir = Path.Combine(Path.GetTempPath(), "timetracker-tests-" + Guid.NewGuid().ToString("N"));
        database.Filename = Path.Combine(dir, "time.db");
        using (database d = new database())
            d.Init();
    }

    public static database Open()
    {
        return new database();
    }
}
