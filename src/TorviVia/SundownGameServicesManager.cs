/*
 * Adds town hall achievements on top of GameServicesManager: each level from 2 to 10 maps to its
 * own achievement id, and unlocking up to a level also unlocks every lower level.
 */
namespace TorviVia
{
    public class SundownGameServicesManager : GameServicesManager<SundownGameServicesManager>
    {
        public SundownGameServicesManager()
        {
        }

        public void UnlockTownHallAchievementsUpTo(int townHallLevel)
        {
            // Starts at 2 because level 1 has no achievement; e.g. level 4 unlocks 2, 3 and 4, and
            // level 12 reaches 11 and 12, which the range check below ignores.
            for (int i = 2; i <= townHallLevel; ++i)
            {
                UnlockTownHallAchievement(i);
            }
        }

        public void UnlockTownHallAchievement(int townHallLevel)
        {
            // Levels outside 2 through 10 do nothing; the base UnlockAchievement also does nothing
            // before Initialize.
            if (townHallLevel > 1 && townHallLevel <= 10)
            {
                string achievementId = string.Empty;

                switch (townHallLevel)
                {
                    case 2:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_2";
                        break;
                    case 3:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_3";
                        break;
                    case 4:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_4";
                        break;
                    case 5:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_5";
                        break;
                    case 6:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_6";
                        break;
                    case 7:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_7";
                        break;
                    case 8:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_8";
                        break;
                    case 9:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_9";
                        break;
                    case 10:
                        achievementId = "ACHIEVEMENT_ID_TOWNHALL_LEVEL_10";
                        break;
                    default:
                        break;
                }

                // Repeated calls for the same level are passed on each time; this class keeps no
                // record of what was unlocked.
                UnlockAchievement(achievementId);
            }
        }
    }
}
