/*
 * Holds a mutable counter type and a comparer over title objects. Because wordcount is a class,
 * its Count can be changed in place wherever it is stored.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace TimeSprite1
{
    public class wordcount
    {
        public int Count;


        public wordcount(int Initial)
        {
            Count = Initial;
        }

        public wordcount()
        {
            Count = 0;
        }
    }

    internal partial class wordlistsorter : IComparer
    {
    }

    internal class titlesorter : IComparer
    {
        public virtual int Compare(Object x, Object y)
        {
            int retval;
            int xval;
            int yval;

            title xtitle = null;
            title ytitle = null;

            xtitle = (title)x;
            ytitle = (title)y;

            xval = xtitle.Obs;
            yval = ytitle.Obs;

            // The sort is descending by Obs: an Obs of 5 against 3 returns -1, so 5 sorts first;
            // equal values return 0.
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
