using System;

namespace TorviVia
{
    /// <summary>
    /// A platform's game service (sign-in and achievements) as GameServicesManager uses it.
    /// </summary>
    public interface IGameService
    {
        void Authenticate(Action<bool> completeCallback);
        bool IsAuthenticated();
        void UnlockAchievement(string achievementId);
    }
}
