using System;
using System.Collections;

namespace TimeSprite1
{
    /// <summary>
    /// Sorts word-list entries (DictionaryEntry holding a wordcount) by Count in descending order,
    /// as titlesorter does for titles.
    /// </summary>
    internal partial class wordlistsorter
    {
        public virtual int Compare(Object x, Object y)
        {
            int retval;
            int xval;
            int yval;

            xval = ((wordcount)((DictionaryEntry)x).Value).Count;
            yval = ((wordcount)((DictionaryEntry)y).Value).Count;

            if (xval == yval)
            {
                retval = 0;
            }
            else if (xval > yval)
            {
                retval = -1;
            }
            else
            {
                retval = 1;
            }

            return retval;
        }
    }
}
