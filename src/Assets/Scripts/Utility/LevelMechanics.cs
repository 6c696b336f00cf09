/*
 * Converts experience into a player level plus progress within that level, using a per-level cost
 * table. Adding experience rolls any surplus into higher levels, while subtracting borrows from
 * lower levels down to level zero. Progress at a given level is measured against
 * ProgressForNextLevel, which is the cost of the following level.
 */
using UnityEngine;

public static class LevelMechanics
{
	public static void LogLevelStats(string prefix, UserProfile userProfile)
	{
		int finalLevel, remainingLevelProgress;
		// Adding zero normalises the stored pair, so the log shows whether the saved progress
		// overflows the saved level.
		AddExperience(userProfile.playerLevel, userProfile.levelProgress, 0, out finalLevel, out remainingLevelProgress);
		DebugOut.Log($"{prefix} => {userProfile.playerLevel} / {userProfile.levelProgress} becomes {finalLevel} / {remainingLevelProgress}");
	}
	
    public static int IncrementalExperienceForLevel( int level )
    {
        switch ( level ) {
        case 0:
            return 0;
        case 1:
            return 110;
        case 2:
            return 500;
        case 3:
            return 750;
        case 4:
            return 1000;
        case 5:
            return 1150;
        case 6:
            return 1500;
        case 7:
            return 2000;
        case 8: 
            return 2500;
        case 9:
            return 3000;
        case 10:
            return 5000;
        }

        // Past level 10 the cost grows by 5000 per level, so level 12 costs 5000 + 2 * 5000 =
        // 15000.
        return IncrementalExperienceForLevel( 10 ) + ( level - 10 ) * 5000;
    }

    public static int ProgressForNextLevel( int currentLevel )
    {
        return IncrementalExperienceForLevel( currentLevel + 1 );
    }

    public static float ProportionOfNextLevel( int startLevel, int levelProgress )
    {
        return Mathf.InverseLerp(0f, (float)ProgressForNextLevel(startLevel), (float)levelProgress);
    }

    public static void AddExperience( int startLevel, int partialLevelProgress, int additionalExperience, out int finalLevel, out int remainingLevelProgress )
    {
        finalLevel = startLevel;
        remainingLevelProgress = partialLevelProgress + additionalExperience;
        // The strict comparison keeps progress equal to the cost at the current level: level 0
        // with 110 stays 0 / 110, while 111 becomes 1 / 1.
        while ( remainingLevelProgress > ProgressForNextLevel( finalLevel ) ) {

            remainingLevelProgress = remainingLevelProgress - ProgressForNextLevel( finalLevel );
            finalLevel = finalLevel + 1;
        }
    }

    public static void SubtractExperience( int startLevel, int partialLevelProgress, int additionalExperience, out int finalLevel, out int remainingLevelProgress )
    {
        finalLevel = startLevel;
        remainingLevelProgress = 	partialLevelProgress - additionalExperience;
        while ( remainingLevelProgress < 0 && finalLevel > 0 ) {
            // Dropping from level n restores the cost of level n, the same amount AddExperience
            // removed when reaching it.
            remainingLevelProgress = remainingLevelProgress + ProgressForNextLevel( finalLevel - 1);
            finalLevel = finalLevel - 1;
        }
        // At level zero any remaining deficit is clamped to zero progress.
        remainingLevelProgress = Mathf.Max( remainingLevelProgress, 0 );
    }
}
