/// <summary>
/// SQLite's step result codes, defined once; SqliteResult (FBGroup.cs) and Sqlite.ROW name the same
/// values.
/// </summary>
public enum SqliteErrorCode {
    Row = 100,
    Done = 101
}

public static class Sqlite {
    public const int ROW = (int)SqliteErrorCode.Row;
}
