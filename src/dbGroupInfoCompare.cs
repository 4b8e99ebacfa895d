using System;

public partial class dbGroupInfo
{
    /// <summary>
    /// Orders groups by GroupName.
    /// </summary>
    public int CompareTo(Object obj)
    {
        dbGroupInfo other = null;

        other = (dbGroupInfo)obj;

        return String.Compare(GroupName, other.GroupName);
    }
}
