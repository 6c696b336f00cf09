using System;

/// <summary>
/// Keeps track of save points, so that a cloud save can tell whether there is anything new to upload.
/// Every writer of the saved state records a new save point before it writes.
/// </summary>
public class CloudSaveTracker
{
    private static CloudSaveTracker s_instance;

    public static CloudSaveTracker Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new CloudSaveTracker();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// How many save points have been recorded in this run
    /// </summary>
    public int SavePointCount { get; private set; }

    /// <summary>
    /// When the last save point was recorded (null if there has been none in this run)
    /// </summary>
    public DateTime? LastSavePointTime { get; private set; }

    public void RecordNewSavePoint()
    {
        SavePointCount++;
        LastSavePointTime = DateTime.Now;
    }
}
