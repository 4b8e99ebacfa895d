/*
 * Copies a flat native table of C strings into managed lists of column names and row values. Reads
 * then go through a forward cursor: NextRow hands out each row in turn and Reset rewinds it.
 */
using System.Runtime.InteropServices; //for DllImport
using System.Text; //for string encoding
using System.Windows.Forms;
using System.Collections;

unsafe class SqliteResults
{
    public unsafe SqliteResults(sbyte** tbResults, int rows, int columns)
    {
        int i, j;

        ArrayList item = null;

        this.columns = new ArrayList(columns);
        for (i = 0; i < columns; i++)
        {
            this.columns.Add(new string(tbResults[i]));
        }

        this.rows = new ArrayList(rows);

        for (j = 0; j < rows; j++)
        {
            item = new ArrayList(columns);
            for (i = 0; i < columns; i++)
            {
                // The first `columns` entries hold the column names, so row j starts at (j + 1) *
                // columns. With 2 columns, row 1 column 0 is at (1+1)*2+0 = 4.
                item.Add(new string(tbResults[(j + 1) * columns + i]));
            }
            this.rows.Add(item);
        }

        ixRow = 0;
    }

    public ArrayList Columns
    {
        get
        {
            return columns;
        }
    }

    public string[] NextRow
    {
        get
        {
            int i;
            ArrayList a;
            string[] retval = null;

            // Past the last row this returns null; each row comes back as a new string array.
            if (ixRow < RowCount)
            {
                a = (ArrayList)(rows[ixRow]);
                ixRow++;

                retval = new string[a.Count];

                for (i = 0; i < a.Count; i++)
                {
                    retval[i] = (string)(a[i]);
                }
            }
            else
            {
                retval = null;
            }

            return retval;
        }
    }

    public int RowCount
    {
        get
        {
            return rows.Count;
        }
    }

    public void Reset()
    {
        ixRow = 0;
    }

    private int ixRow;
    private ArrayList columns;
    private ArrayList rows;
}
