/*
 * Two exception types keep the text passed at construction and return it through an overridden
 * Message.
 */
using System;

public class DatabaseError : System.Exception
{

    public DatabaseError(string Errmsg)
    {
        message = Errmsg;
    }

    public override string Message
    {
        get { return message; }
    }

    private string message;

}

public class DuplicateObsException : System.Exception
{
    public DuplicateObsException(string Errmsg)
    {
        message = Errmsg;
    }

    public override string Message
    {
        get { return message; }
    }

    private string message;
}
