using System;
using System.Collections;
using System.Runtime.InteropServices;

/// <summary>
/// Opening the file, preparing statements, nested transactions and the schema version.
/// </summary>
public partial class SqliteDb {

    /// <summary>
    /// Opens the file named by Init; a failed open throws SqliteError.
    /// </summary>
    public SqliteDb()
    {
        int rc;

        activeQueries = new ArrayList();
        rc = sqlite3_open16(dbFileName, out db);
        if (rc != 0)
            throw new SqliteError(rc, ErrMsg);
    }
    /// <summary>
    /// Compiles one statement; the query is tracked weakly so Dispose can finalize it.
    /// </summary>
    public SqliteQuery Prepare(string Statement)
    {
        int rc;
        IntPtr stmt, tail;
        SqliteQuery q = null;

        rc = sqlite3_prepare16_v2(db, Statement, Statement.Length * 2, out stmt, out tail);
        if (rc != 0)
            throw new SqliteError(rc, ErrMsg);
        q = new SqliteQuery(this, stmt);
        activeQueries.Add(new WeakReference(q));
        return q;
    }
    /// <summary>
    /// Transactions nest: only the outermost Enter begins one and only the matching Exit commits.
    /// </summary>
    public void EnterTransaction()
    {
        if (transactionCount == 0)
            Exec("BEGIN TRANSACTION");
        transactionCount++;
    }
    public void ExitTransaction()
    {
        transactionCount--;
        if (transactionCount == 0)
            Exec("COMMIT TRANSACTION");
    }
    /// <summary>
    /// Leaves one level like ExitTransaction, but the outermost level undoes the transaction.
    /// </summary>
    public void RollbackTransaction()
    {
        transactionCount--;
        if (transactionCount == 0)
            Exec("ROLLBACK TRANSACTION");
    }
    /// <summary>
    /// PRAGMA user_version; a pragma takes no bound parameter, so the value is written into it.
    /// </summary>
    public int UserVersion {
        get {
            SqliteQuery Q=null;
            int retval = 0;

            Q = Prepare("PRAGMA user_version;");
            if (Q.Step() == Sqlite.ROW)
                retval = Q.ColumnInt(0);
            Q.Dispose();
            return retval;
        }
        set {
            Exec("PRAGMA user_version = " + value.ToString() + ";");
        }
    }
    public static unsafe string sqlite3ErrStr(int rc)
    {
        return new String(sqlite3_errstr(rc));
    }

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling=true)]
    static extern int sqlite3_open16(string filename, out IntPtr conn);

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling=true)]
    static extern int sqlite3_prepare16_v2(IntPtr conn, string sql, int nBytes, out IntPtr stmt, out IntPtr tail);

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling=true)]
    static unsafe extern sbyte * sqlite3_errstr(int rc);
}
