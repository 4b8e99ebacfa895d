/*
 * Shared enums and a callback type taking message text and an error flag.
 */
using System.Windows.Forms;

public enum TimeSheetStatus
{
    Included = 0,
    Excluded,
    Unclassified
}

public delegate void MessageDelegate(string Message, bool Error);

public enum TSButtonStates
{
    Unchecked = 0,
    Checked = 1
}
