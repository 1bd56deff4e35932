namespace TorviVia
{
    /// <summary>
    /// Counters of one defence, kept by DefenseGameplayStatTracker.
    /// </summary>
    public class DefenseGameplayStats
    {
        /// <summary>
        /// Consecutive bunker gun hits; the tracker resets it on a miss or at the cap.
        /// </summary>
        public int CurrentHitStreak { get; set; }
    }
}
