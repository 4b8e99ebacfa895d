/*
 * Exception for a failed SQLite call that holds the native return code and the connection's
 * message; Message appends the text SqliteDb.sqlite3ErrStr gives for that code.
 */
using System;

public class SqliteError : Exception {
    int rc;
    string message;

    public SqliteError(int ReturnCode, string Errmsg)
    {
        rc = ReturnCode;
        message = Errmsg;
    }
    public int RC {
        get {
            return rc;
        }
    }
    public string ErrorCode {
        get {
            return SqliteDb.sqlite3ErrStr(rc);
        }
    }
    public override string Message {
        get {
            return message + " : " + ErrorCode;
        }
    }
}
