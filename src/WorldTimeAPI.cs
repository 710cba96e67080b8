using System;

/// <summary>
/// Source of the date and time that the dailies go by: the machine's clock, in local time.
/// </summary>
public class WorldTimeAPI
{
    private static WorldTimeAPI instance;

    public static WorldTimeAPI Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new WorldTimeAPI();
            }
            return instance;
        }
    }

    public DateTime GetCurrentDateTime()
    {
        return DateTime.Now;
    }
}
