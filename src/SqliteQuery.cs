using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Wraps one prepared statement handle; the owning SqliteDb tracks its active queries so they can
/// be finalized when the database is disposed.
/// </summary>
public class SqliteQuery : IDisposable {
    IntPtr stmt;
    SqliteDb db;
    Boolean disposed;

    public SqliteQuery(SqliteDb DB, IntPtr stmt)
    {
        this.stmt = stmt;
        db = DB;
        disposed = false;
    }
    public void Reset()
    {
        sqlite3_reset(stmt);
    }
    /// <summary>
    /// Only Row and Done count as success; any other code throws. Only a successful step marks this
    /// query as the database's last query.
    /// </summary>
    public int Step()
    {   
        int rc;

        rc = sqlite3_step(stmt);
        if (rc == (int)SqliteErrorCode.Row ||
            rc == (int)SqliteErrorCode.Done)
        {
            db.LastQuery = this;
            return rc;
        }
        else
            throw new SqliteError(rc, db.ErrMsg);
    }
    /// <summary>
    /// Guarded by LastQuery because the rowid belongs to the whole connection. If another statement
    /// has stepped since this one, the value would be that statement's, so the getter throws
    /// instead.
    /// </summary>
    public Int64 LastInsertRowID {
        get {
            if (db.LastQuery == this)
                return db.LastInsertRowID;
            else
                throw new ApplicationException(
                    "get_LastInsertRowID called out of order");
        }
    }
    public int Changes {
        get {
            if (db.LastQuery == this)
                return db.Changes;
            else
                throw new ApplicationException(
                    "get_Changes called out of order");
        }
    }
    /// <summary>
    /// When called from the finalizer, managed objects may already have been collected, so the
    /// database's query list is touched only when disposing is true.
    /// </summary>
    unsafe private void Dispose(bool disposing)
    {
        if(!this.disposed)
        {
            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            if(disposing)
            {
                // Dispose managed resources.
                if (!db.DisposeInProgress)
                    db.DisposingQuery(this);
            }

            // this can throw an exception so no matter what we call 
            // our cleanup happens first.
            sqlite3_finalize(stmt);
        }
        disposed = true;         
    }
    // This SqliteQuery will be cleaned up properly by the garbage collector.
    public virtual void Dispose()
    {
        Dispose(true);
        // This object will be cleaned up by the Dispose method.
        // Therefore, you should call GC.SupressFinalize to
        // take this object off the finalization queue 
        // and prevent finalization code for this object
        // from executing a second time.
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Cdecl must match how sqlite3.dll exports these functions; a mismatched calling convention
    /// corrupts the stack on return.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("sqlite3.dll", CallingConvention = 
System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling=true)]
    static extern void sqlite3_reset(IntPtr sqlite3_stmt);

    [System.Runtime.InteropServices.DllImport("sqlite3.dll", CallingConvention = 
System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_step(IntPtr sqlite3_stmt);

    [System.Runtime.InteropServices.DllImport("sqlite3.dll", CallingConvention = 
System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_finalize(IntPtr sqlite3_stmt);

    [System.Runtime.InteropServices.DllImport("sqlite3.dll", CallingConvention = 
System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_column_int(IntPtr sqlite3_stmt, int column);

    [System.Runtime.InteropServices.DllImport("sqlite3.dll", CallingConvention = 
System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling=true)]
    static extern Int64 sqlite3_column_int64(IntPtr sqlite3_stmt, int column);

    [System.Runtime.InteropServices.DllImport("sqlite3.dll", CallingConvention = 
System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling=true)]
    static extern double sqlite3_column_double(IntPtr sqlite3_stmt, int column);

    [System.Runtime.InteropServices.DllImport("sqlite3.dll", CallingConvention = 
System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling=true)]
    static extern unsafe char * sqlite3_column_text16 (IntPtr sqlite3_stmt, int column);

    [System.Runtime.InteropServices.DllImportAttribute("msvcrt.dll", CallingConvention = 
        System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint="memcpy", 
        CharSet=System.Runtime.InteropServices.CharSet.Ansi, SetLastError=true, 
        ExactSpelling=true)]
    unsafe static extern void* memcpy(void* dest, void* src, uint count);

    [DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="malloc", 
        CharSet=CharSet.Ansi, SetLastError=true, ExactSpelling=true)]
    private static extern unsafe void* malloc(uint size);

    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, ExactSpelling=true)]
    private static extern unsafe void* sqlite3_column_blob(IntPtr sqlite3_stmt, int column);

    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, ExactSpelling=true)]
    static extern unsafe int sqlite3_column_bytes (IntPtr sqlite3_stmt, int column);

    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, ExactSpelling=true)]
    static extern int sqlite3_bind_parameter_index(IntPtr sqlite3_stmt, string name);

    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_bind_int64(IntPtr sqlite3_stmt, int index, Int64 value);

    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_bind_int(IntPtr sqlite3_stmt, int index, int value);

    // The destructor argument -1 is SQLITE_TRANSIENT: SQLite takes its own copy of the value.
    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode, ExactSpelling=true)]
    static extern int sqlite3_bind_text16(IntPtr sqlite3_stmt, int index, string value, int nBytes, IntPtr destructor);

    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_bind_blob(IntPtr sqlite3_stmt, int index, byte[] value, int nBytes, IntPtr destructor);

    [DllImport("sqlite3.dll", CallingConvention=CallingConvention.Cdecl, ExactSpelling=true)]
    static extern int sqlite3_bind_null(IntPtr sqlite3_stmt, int index);

    [DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="free", 
        ExactSpelling=true)]
    private static extern unsafe void free(void* block);

    // Use C# destructor syntax for finalization code.
    // This destructor will run only if the Dispose method 
    // does not get called.
    // It gives your base class the opportunity to finalize.
    // Do not provide destructors in types derived from this class.
    ~SqliteQuery()      
    {
        Dispose(false);
    }

    public int ColumnInt(int column)
    {
        return sqlite3_column_int(stmt, column);
    }
    public Int64 ColumnInt64(int column)
    {
        return sqlite3_column_int64(stmt, column);
    }
    public double ColumnDouble(int column)
    {
        return sqlite3_column_double(stmt, column);
    }
    public unsafe string ColumnText(int column)
    {
        // The native pointer is copied into a managed string at once, because SQLite may free or
        // reuse that buffer on the next step, reset or finalize.
        return new String(sqlite3_column_text16(stmt, column));
    }
    /// <summary>
    /// The returned buffer comes from msvcrt malloc and belongs to the caller, who must release it
    /// with the matching C runtime free; length receives the byte count.
    /// </summary>
    public unsafe void *ColumnBlob(int column, int *length)
    {
        int rc;
        void *blob;
        sbyte *copy;

        blob = sqlite3_column_blob(stmt, column);
        rc = sqlite3_column_bytes(stmt, column);
        // A NULL or empty column gives rc 0, so malloc is asked for zero bytes and nothing is
        // copied.
        copy = (sbyte*)malloc((uint)rc);
        memcpy(copy, blob, (uint)rc);
        *length = rc;
        return copy;
    }
    /// <summary>
    /// Binds a named parameter; a bind that SQLite refuses, such as an unknown name, throws.
    /// </summary>
    public void Bind(string name, Int64 value)
    {
        Check(sqlite3_bind_int64(stmt, sqlite3_bind_parameter_index(stmt, name), value));
    }
    public void Bind(string name, int value)
    {
        Check(sqlite3_bind_int(stmt, sqlite3_bind_parameter_index(stmt, name), value));
    }
    /// <summary>
    /// A null string binds NULL.
    /// </summary>
    public void Bind(string name, string value)
    {
        int index;

        index = sqlite3_bind_parameter_index(stmt, name);
        if (value == null)
            Check(sqlite3_bind_null(stmt, index));
        else
            Check(sqlite3_bind_text16(stmt, index, value, value.Length * 2, new IntPtr(-1)));
    }
    /// <summary>
    /// Stores the text protected for the current user, as a blob that only ColumnPasswd reads back.
    /// </summary>
    public void BindPasswd(string name, string value)
    {
        byte[] blob;

        blob = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
        Check(sqlite3_bind_blob(stmt, sqlite3_bind_parameter_index(stmt, name), blob, blob.Length, new IntPtr(-1)));
    }
    public unsafe string ColumnPasswd(int column)
    {
        int length;
        void *copy;
        byte[] blob;

        copy = ColumnBlob(column, &length);
        blob = new byte[length];
        Marshal.Copy((IntPtr)copy, blob, 0, length);
        free(copy);
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(blob, null, DataProtectionScope.CurrentUser));
    }
    void Check(int rc)
    {
        if (rc != 0)
            throw new SqliteError(rc, db.ErrMsg);
    }
}
