using System;
using System.Collections;
using System.Runtime.InteropServices;

public partial class SqliteDb : IDisposable {
    IntPtr db;
    Boolean disposed;
    Boolean disposeInProgress;
    ArrayList activeQueries;
    SqliteQuery lastQuery;

    /// <summary>
    /// Static, so one database file name is shared by every SqliteDb instance in the process.
    /// </summary>
    static string dbFileName;
    int transactionCount;

    /// <summary>
    /// May be called only once per process; a second call throws even when it passes the same name.
    /// </summary>
    public static void Init(string DatabaseFileName)
    {
        if (dbFileName != null)
            throw new ApplicationException("Filename already set");
        dbFileName = DatabaseFileName;
    }
    public void Exec(string Statement)
    {
        SqliteQuery q;

        // Cleared first so that, once this statement runs, LastInsertRowID and Changes on earlier
        // queries throw.
        lastQuery = null;
        q = Prepare(Statement);
        q.Step();
        q.Dispose();
    }
    /// <summary>
    /// activeQueries holds weak references, so tracking a query does not keep it alive. Entries
    /// whose query has been collected are skipped here and left in the list.
    /// </summary>
    public void DisposingQuery(SqliteQuery Query)
    {
        IEnumerator e;
        object o;
        SqliteQuery q;

        e = activeQueries.GetEnumerator();
        while (e.MoveNext())
        {
            o = ((WeakReference)e.Current).Target;
            if (o != null)
            {
                q = (SqliteQuery)o;
                if (q == Query)
                {
                    // Removing an item invalidates the enumerator, so the loop must stop right
                    // after the removal.
                    activeQueries.Remove(e.Current);
                    break;
                }
            }
        }
    }
    unsafe private void Dispose(bool disposing)
    {
        object o;
        IEnumerator e;
        SqliteQuery q;

        o = null;
        q = null;

        // Set before the queries are disposed, so that their Dispose skips DisposingQuery.
        // Otherwise activeQueries would be modified during the enumeration below.
        disposeInProgress = true;
        if(!this.disposed)
        {
            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            if(disposing)
            {
                // Dispose managed resources.
                e = activeQueries.GetEnumerator();
                while (e.MoveNext())
                {
                    o = ((WeakReference)e.Current).Target;
                    if (o != null)
                    {
                        q = (SqliteQuery)o;
                        q.Dispose();
                    }
                }
            }

            // Call the appropriate methods to clean up 
            // unmanaged resources here.
            // If disposing is false, 
            // only the following code is executed.
            if (db != IntPtr.Zero)
            {
                sqlite3_close(db);
                db = IntPtr.Zero;
            }
        }         
        // Note disposing has been done.
        disposed = true;
    }

    // This SqliteDb will be cleaned up properly by the garbage collector.
    public virtual void Dispose()
    {
        Dispose(true);
        // This object will be cleaned up by the Dispose method.
        // Therefore, you should call GC.SupressFinalize to
        // take this object off the finalization queue 
        // and prevent finalization code from executing a second time.
        GC.SuppressFinalize(this);
    }
    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling=true)]
    unsafe static extern int sqlite3_close(IntPtr conn);

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_busy_timeout(IntPtr conn, int ms);

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_errcode(IntPtr conn);

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling=true)]
    static unsafe extern sbyte * sqlite3_errmsg(IntPtr conn);

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling=true)]
    static extern Int64 sqlite3_last_insert_rowid(IntPtr conn);

    [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_changes(IntPtr conn);

    public bool DisposeInProgress {
        get {
            return disposeInProgress;
        }
    }
    /// <summary>
    /// Write-only; sets how many milliseconds SQLite keeps retrying a locked database before it
    /// returns busy.
    /// </summary>
    public int Timeout {
        set {
            sqlite3_busy_timeout(db, value);
        }
    }
    public SqliteQuery LastQuery {
        get {
            return lastQuery;
        }
        set {
            lastQuery = value;
        }
    }
    public int ErrCode {
        get {
            return sqlite3_errcode(db);
        }
    }
    public unsafe string ErrMsg {
        get {
            string s = null;

            s = new String(sqlite3_errmsg(db));
            return s;
        }
    }
    public Int64 LastInsertRowID {
        get {
            return sqlite3_last_insert_rowid(db);
        }
    }
    public int Changes {
        get {
            return sqlite3_changes(db);
        }
    }

    public static string Filename {
        get {
            return dbFileName;
        }
    }
    // Use C# destructor syntax for finalization code.
    // This destructor will run only if the Dispose method 
    // does not get called.
    // It gives your base class the opportunity to finalize.
    // Do not provide destructors in types derived from this class.
    ~SqliteDb()      
    {
        Dispose(false);
    }
}
