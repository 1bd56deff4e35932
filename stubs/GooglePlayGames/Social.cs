// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms.ISocialPlatform: calls go to the active
// platform (set by PlayGamesPlatform.Activate); with none active, a report fails.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (Active != null) Active.ReportProgress(achievementID, progress, callback);
            else callback?.Invoke(false);
        }

        public static void ShowAchievementsUI() => Active?.ShowAchievementsUI();
    }
}
