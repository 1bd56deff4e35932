using System;
using System.Collections.Generic;

namespace TorviVia
{
    /// <summary>
    /// One sim text line from the definitions: its string id and the conditions under which it may
    /// show. Every key is optional; values are the names the Utils parsers in SimTextDriver read.
    /// </summary>
    public class SimTextMessageTemplate
    {
        public SimTextMessageTemplate(Dictionary<string, object> definition)
        {
            StringId = string.Empty;
            RepeatFlags = SimTextRepeatFlags.Id;

            object value = null;
            if (definition.TryGetValue("StringId", out value))
            {
                StringId = Convert.ToString(value);
            }
            if (definition.TryGetValue("Type", out value))
            {
                Type = SimTextTypeUtils.Parse(Convert.ToString(value));
            }
            if (definition.TryGetValue("TimeOfDay", out value))
            {
                TimeOfDay = SimTextTimeOfDayUtils.Parse(Convert.ToString(value));
            }
            if (definition.TryGetValue("SurvivorOfInterest", out value))
            {
                SurvivorOfInterest = SimTextCriteriaRequiredUtils.Parse(Convert.ToString(value));
            }
            if (definition.TryGetValue("ZombieOfInterest", out value))
            {
                ZombieOfInterest = SimTextCriteriaRequiredUtils.Parse(Convert.ToString(value));
            }
            if (definition.TryGetValue("Jackpot", out value))
            {
                Jackpot = SimTextJackpotUtils.Parse(Convert.ToString(value));
            }
            if (definition.TryGetValue("RepeatFlags", out value))
            {
                RepeatFlags = SimTextRepeatFlagsUtils.Parse(Convert.ToString(value));
            }
        }

        /// <summary>
        /// Type must be the one asked for; time of day and jackpot match or are NotApplicable; a
        /// line that names a survivor or zombie of interest needs one to have been picked.
        /// </summary>
        public bool MatchesParameters(SimTextParameters parameters)
        {
            return SimTextTypeUtils.CompareToCriteria(parameters.Type, Type)
                && SimTextTimeOfDayUtils.CompareToCriteria(parameters.TimeOfDay, TimeOfDay)
                && SimTextJackpotUtils.CompareToCriteria(parameters.Jackpot, Jackpot)
                && (SurvivorOfInterest != SimTextCriteriaRequired.Yes || !string.IsNullOrEmpty(parameters.SoiName))
                && (ZombieOfInterest != SimTextCriteriaRequired.Yes || !string.IsNullOrEmpty(parameters.ZoiName));
        }

        public string StringId { get; private set; }
        public SimTextType Type { get; private set; }
        public SimTextTimeOfDay TimeOfDay { get; private set; }
        public SimTextCriteriaRequired SurvivorOfInterest { get; private set; }
        public SimTextCriteriaRequired ZombieOfInterest { get; private set; }
        public SimTextJackpot Jackpot { get; private set; }
        public SimTextRepeatFlags RepeatFlags { get; private set; }
    }
}
