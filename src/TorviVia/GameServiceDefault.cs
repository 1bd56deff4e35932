/*
 * IGameService that reports sign-in success immediately, always claims to be authenticated and
 * ignores achievement unlocks.
 */
using System;

namespace TorviVia
{
    public class GameServiceDefault : IGameService
    {
        public GameServiceDefault()
        {
        }

        public void Authenticate(Action<bool> completeCallback)
        {
            // A null callback is allowed and simply skipped.
            if (completeCallback != null)
            {
                completeCallback(true);
            }
        }

        public bool IsAuthenticated()
        {
            return true;
        }

        public void UnlockAchievement(string achievementId)
        {
        }
    }
}
