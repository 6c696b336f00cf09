/*
 * Supplies a PlayState for test play whose settings come from defaults, and whose
 * WriteToPlayerPrefs writes nothing back.
 */
using System.Collections.Generic;

public class TestState : PlayState
{
    public override string PrefsKeyPrefix { get { return "userprofile.test"; } }

    public TestState()
    {
    }
	
	protected override void Start()
	{
		base.Start();
	}

    bool Load()
    {
        // Loading reads no stored values; it rebuilds from defaults and reports success every
        // time.
        InitialiseFromDefaults();
        return true;
    }

    public override void InitialiseFromDefaults()
    {
        base.InitialiseFromDefaults();
    }

    protected override void WriteToPlayerPrefs(IPersistentKeyStore keyStore)
    {
    }

    public override IList<int> DriversToExclude
    {
        get
        {
            // Uses whatever exclusion list CareerState.excludedDrivers provides, so changes there
            // affect this state too.
            return CareerState.excludedDrivers;
        }
    }

    public override int CurrentDriverNumber
    {
        get
        {
            return 0;
        }
    }

    protected override bool RivalriesStartImmediately
    {
        get
        {
            return false;
        }
    }

    protected override void CheckForCreditsAchievement()
    {
    }

    public override string ScreenToFollowRaceSummary
    {
        get
        {
            // After a race summary, play moves to the screen named race.results.
            return "race.results";
        }
    }
}
