namespace TorviVia
{
    /// <summary>
    /// What the driver asks for when it picks a line: the moment, time of day, jackpot, and the
    /// survivor and zombie of interest (empty name when none was picked).
    /// </summary>
    public class SimTextParameters
    {
        public SimTextParameters(SimTextTimeOfDay timeOfDay, SimTextJackpot jackpot, SimTextType type = SimTextType.Fluff)
        {
            TimeOfDay = timeOfDay;
            Jackpot = jackpot;
            Type = type;
            SoiName = string.Empty;
            ZoiName = string.Empty;
        }

        public SimTextTimeOfDay TimeOfDay { get; private set; }
        public SimTextJackpot Jackpot { get; private set; }
        public SimTextType Type { get; set; }
        public string SoiName { get; set; }
        public int SoiCount { get; set; }
        public string ZoiName { get; set; }
        public int ZoiCount { get; set; }
    }
}
