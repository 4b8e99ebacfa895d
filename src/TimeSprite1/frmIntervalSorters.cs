/*
 * Provides two IComparer orderings for FBInterval objects, for use in ArrayList or Array sorting.
 * One orders by case number and then by start. The other orders by start alone. Both cast their
 * arguments, so any other type throws InvalidCastException.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace TimeSprite1
{
    public class IntervalSorterCase : IComparer
    {
        public virtual int Compare(Object x, Object y)
        {
            FBInterval xint;
            FBInterval yint;
            int retval;

            xint = (FBInterval)x;
            yint = (FBInterval)y;

            // For the same case number, intervals are ordered by start ascending; otherwise the
            // lower case number comes first.
            if (xint.CaseNo == yint.CaseNo)
            {
                if (xint.Start > yint.Start)
                    retval = 1;
                else if (xint.Start < yint.Start)
                    retval = -1;
                else
                    retval = 0;
            }
            else if (xint.CaseNo > yint.CaseNo)
                retval = 1;
            else
                retval = -1;

            return retval; 
        }
    }

    public class IntervalSorterTime : IComparer
    {
        public virtual int Compare(Object x, Object y)
        {
            FBInterval xint;
            FBInterval yint;
            int retval;

            xint = (FBInterval)x;
            yint = (FBInterval)y;

            // Case numbers are ignored here; equal starts compare as 0.
            if (xint.Start > yint.Start)
                retval = 1;
            else if (xint.Start < yint.Start)
                retval = -1;
            else
                retval = 0;

            return retval;
        }
    }
}
