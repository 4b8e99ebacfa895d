/*
 * Tests the SQLite wrapper. It covers preparing, binding, stepping, reading columns, the codes and
 * messages in SqliteError, nesting of EnterTransaction and ExitTransaction, and what Dispose does
 * with statements still open. Each test creates a temp table or uses its own span of time in the
 * shared file. A second connection to the same file is used where the test has to see what another
 * connection observes.
 */
using System;
using Xunit;

public class SqliteTests
{
    [Fact]
    public void PreparesBindsStepsAndReadsColumns()
    {
        using (database d = TestDb.Open())
        {
            Assert.Equal(5, d.UserVersion);
            // A TEMP table exists only on this connection, so it leaves nothing in the shared
            // file.
            d.Exec("CREATE TEMP TABLE sq (id INTEGER PRIMARY KEY, n INTEGER, s TEXT);");
            SqliteQuery insert = d.Prepare("INSERT INTO sq (n, s) VALUES ($n, $s);");
            // Five billion is beyond the range of an int, so this binds and later reads a 64-bit
            // value. The text carries non-ASCII letters to test the round trip.
            insert.Bind("$n", 5000000000L);
            insert.Bind("$s", "größe");
            Assert.Equal((int)SqliteErrorCode.Done, insert.Step());
            Assert.Equal(1, insert.LastInsertRowID);
            Assert.Equal(1, insert.Changes);
            insert.Reset();
            insert.Bind("$n", 7);
            insert.Bind("$s", (string)null);
            insert.Step();
            Assert.Equal(2, insert.LastInsertRowID);

            SqliteQuery select = d.Prepare("SELECT n, s, n / 4.0 FROM sq ORDER BY id;");
            Assert.Equal(Sqlite.ROW, select.Step());
            Assert.Throws<ApplicationException>(() => insert.LastInsertRowID);
            Assert.Throws<ApplicationException>(() => insert.Changes);
            Assert.Equal(5000000000L, select.ColumnInt64(0));
            Assert.Equal("größe", select.ColumnText(1));
            // SQLite divides by 4.0 as a real, so 5000000000 / 4.0 gives 1250000000.0.
            Assert.Equal(1250000000.0, select.ColumnDouble(2));
            select.Step();
            Assert.Equal(7, select.ColumnInt(0));
            Assert.Equal(String.Empty, select.ColumnText(1));
            // After the two rows, the third Step returns Done. Reset then starts the result over
            // from the first row.
            Assert.Equal((int)SqliteErrorCode.Done, select.Step());
            select.Reset();
            Assert.Equal(Sqlite.ROW, select.Step());
            select.Dispose();

            d.Exec("DELETE FROM sq WHERE id = 2;");
            Assert.Throws<ApplicationException>(() => insert.LastInsertRowID);
            insert.Dispose();
        }
    }

    [Fact]
    public void ErrorsCarrySqlitesMessageAndCode()
    {
        using (database d = TestDb.Open())
        {
            SqliteError bad = Assert.Throws<SqliteError>(() => d.Prepare("SELECT * FROM nosuchtable;"));
            Assert.Equal(1, bad.RC);
            // The message joins SQLite's own text and the error's description with " : ".
            Assert.Equal("no such table: nosuchtable : SQL logic error", bad.Message);

            SqliteQuery q = d.Prepare("SELECT $a;");
            // Binding a name the statement lacks fails with RC 25 and ErrorCode "column index out
            // of range".
            SqliteError unknown = Assert.Throws<SqliteError>(() => q.Bind("$b", 1));
            Assert.Equal(25, unknown.RC);
            Assert.Equal("column index out of range", unknown.ErrorCode);
            q.Dispose();

            d.Exec("CREATE TEMP TABLE sqe (id INTEGER PRIMARY KEY);");
            q = d.Prepare("INSERT INTO sqe (id) VALUES ($id);");
            q.Bind("$id", 1);
            q.Step();
            q.Reset();
            // Reset does not clear the binding of 1, so the second Step repeats the key and fails
            // with RC 19.
            SqliteError twice = Assert.Throws<SqliteError>(() => q.Step());
            Assert.Equal(19, twice.RC);
            Assert.StartsWith("UNIQUE constraint failed: sqe.id", twice.Message);
            q.Dispose();
        }
    }

    [Fact]
    public void NestedTransactionsCommitOnceAtTheOutermostExit()
    {
        using (database d = TestDb.Open())
        using (database other = TestDb.Open())
        {
            d.Idle = 5;
            d.EnterTransaction();
            d.EnterTransaction();
            // Inside two nested transactions the write stays invisible to the other connection
            // after the inner Exit. It becomes visible only after the outer Exit.
            d.Idle = 9;
            d.ExitTransaction();
            Assert.Equal(5, other.Idle);
            d.ExitTransaction();
            Assert.Equal(9, other.Idle);
        }
    }

    [Fact]
    public void DisposeFinalizesQueriesStillOpen()
    {
        DateTime t = new DateTime(2008, 1, 1, 9, 0, 0);
        database d = TestDb.Open();
        d.AddObs("Dispose a", t);
        d.AddObs("Dispose b", t.AddMinutes(1));
        // This statement is left mid-result, holding a read, when the database is disposed.
        SqliteQuery reading = d.Prepare("SELECT time FROM obs;");
        Assert.Equal(Sqlite.ROW, reading.Step());
        d.Dispose();

        // an exclusive lock is refused while any statement still reads
        try
        {
            using (database other = TestDb.Open())
            {
                other.Timeout = 1000;
                // An exclusive transaction from a fresh connection can start only if Dispose
                // finalized the open read. Timeout bounds how long the attempt waits.
                other.Exec("BEGIN EXCLUSIVE TRANSACTION");
                other.Exec("END TRANSACTION");
            }
        }
        finally
        {
            reading.Dispose();
        }
    }
}
