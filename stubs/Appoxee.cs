// Stands in for the Appoxee push-notification and in-app inbox (CRM) SDK: the Appoxee class in the global namespace.
// Appoxee.instance is always there (MainMenuScreen.OnInboxButtonPress uses it without a check). No network: the
// device's tags and the bucks count are kept in memory (Tags, BucksCount, for tests); they and inbox openings are
// written as a line each to persistentDataPath/services.log.
using System.Collections.Generic;

public class Appoxee
{
    static Appoxee s_instance;

    readonly List<string> m_tags = new List<string>();
    int m_bucksCount;

    static Appoxee()
    {
        ServiceStandIns.RegisterReset(delegate { s_instance = null; });
    }

    public static Appoxee instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new Appoxee();
            }
            return s_instance;
        }
    }

    /// <summary>For tests: the tags the device carries now.</summary>
    public IList<string> Tags
    {
        get { return m_tags.AsReadOnly(); }
    }

    /// <summary>For tests: the bucks count last reported.</summary>
    public int BucksCount
    {
        get { return m_bucksCount; }
    }

    public void AddTag(string tag)
    {
        if (!m_tags.Contains(tag))
        {
            m_tags.Add(tag);
        }
        ServiceStandIns.ServiceLog("appoxee add tag: " + tag);
    }

    public void RemoveTags(List<string> tags)
    {
        foreach (string tag in tags)
        {
            m_tags.Remove(tag);
        }
        ServiceStandIns.ServiceLog("appoxee remove tags: " + string.Join(",", tags.ToArray()));
    }

    public void UpdateBucksCount(int bucks)
    {
        m_bucksCount = bucks;
        ServiceStandIns.ServiceLog("appoxee bucks count: " + bucks);
    }

    public void OpenInbox()
    {
        // there is no inbox to show here; the opening is logged
        ServiceStandIns.ServiceLog("appoxee open inbox");
    }
}
