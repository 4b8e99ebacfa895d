/// <summary>
/// Formats times for display.
/// </summary>
public class TimeFmt
{
    /// <summary>
    /// A count of seconds as hh:mm:ss; hours go past 24, e.g. 3725 gives "01:02:05".
    /// </summary>
    public static string TimeString(int Seconds)
    {
        return string.Format("{0:00}:{1:00}:{2:00}", Seconds / 3600, Seconds / 60 % 60, Seconds % 60);
    }
}
