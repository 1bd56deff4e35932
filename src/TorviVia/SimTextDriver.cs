/*
 * Chooses and shows mission status text lines. After BeginMission supplies the mission and its UI,
 * each Update picks a message category from the mission state: a dispatch line, Fluff or Crunch
 * lines at random intervals during the last 30 seconds before generation, a returning line and a
 * start line near zero, repeated abandon warnings while the gate waits, or one abandoned line. For
 * each category it builds SimTextParameters holding the time of day, jackpot, type, and
 * weighted-random survivor and zombie names. SelectMessage keeps the templates that match, drops
 * any that an earlier instance marks as a repeat, and picks one at random. The helper classes
 * parse template fields and compare criteria, and SimTextMessageInstance records a shown message
 * and builds its localized text.
 */
using System.Collections.Generic;
using UnityEngine;
using TorviVia;

namespace TorviVia {
public class SimTextDriver
{
    /// <summary>
    /// Tally for one unit name: Interest comes from the first definition seen with that name, and
    /// Count is how many units carry that name.
    /// </summary>
    private class UoiSelectionInfo
    {
        public UoiSelectionInfo(float interest)
        {
            Interest = interest;
            Count = 0;
        }

        public float Interest { get; set; }
        public int Count { get; set; }
    }

    private List<SimTextMessageTemplate> mMessageDatabase = new List<SimTextMessageTemplate>();
    private List<SimTextMessageInstance> mMessagesDisplayed = new List<SimTextMessageInstance>();
    private ActiveMission mMission;
    private UiMissionSimText mUiMissionSimText;
    private UiMissionCountdown mMissionCountdown;
    /// <summary>
    /// int.MaxValue means no dispatch line has been shown yet. Otherwise the field holds the frame
    /// counter at the last line: FramesToGeneration during the countdown, and
    /// MissionPhaseFrameDuration while waiting for the gate.
    /// </summary>
    private int mLastMessageFrame = int.MaxValue;
    /// <summary>
    /// Number of frames to wait after mLastMessageFrame before the next Fluff or Crunch line; 0
    /// makes the first such line fire at once.
    /// </summary>
    private int mNextMessageFrame;
    private bool mHasTriggeredCountdown;
    private bool mHasShownStartLine;


    public SimTextDriver()
    {
        // Templates are taken once, at construction, from the SimTextModel singleton.
        mMessageDatabase = SimTextModel.Instance().MessageDatabase;
    }

    public void BeginMission(ActiveMission mission, UiMissionSimText missionSimText, UiMissionCountdown missionCountdown)
    {
        // Resets all per-mission state, including the history used for repeat checks, so repeats
        // are only judged within one mission.
        mMessagesDisplayed.Clear();

        mMission = mission;
        mUiMissionSimText = missionSimText;
        mMissionCountdown = missionCountdown;
        mLastMessageFrame = int.MaxValue;
        mNextMessageFrame = 0;
        mHasTriggeredCountdown = false;
        mHasShownStartLine = false;
    }

    public void Update()
    {
        // To start, compute the repeat flag parameters
        SimTextTimeOfDay timeOfDay = CurrentGameMode.Instance.GameMode.IsNightNow() ? SimTextTimeOfDay.Night : SimTextTimeOfDay.Day;
        SimTextJackpot jackpot = mMission.Jackpot ? SimTextJackpot.True : SimTextJackpot.False;

        // Only go through the message list if waiting for the hero to leave
        if (mMission.WaitingForHeroToLeaveTown && mLastMessageFrame == int.MaxValue)
        {
            // Lowering the sentinel by one stops this branch from firing again while the value
            // stays below int.MaxValue.
            mLastMessageFrame--;

            SimTextParameters parametersDispatch = new SimTextParameters(timeOfDay, jackpot, SimTextType.Dispatch);
            SimTextMessageInstance newMessageDispatch = SelectMessage(parametersDispatch);
            if (newMessageDispatch != null)
            {
                mUiMissionSimText.ShowLine(newMessageDispatch.Text);
            }
        }
        else if ((mMission.TimeToGeneration > 0 && mMission.TimeToGeneration <= 30.0) || (mMission.TimeToGeneration == 0 && mHasTriggeredCountdown && !mHasShownStartLine))
        {
            // This branch is entered for 0 < time <= 30, and once more at exactly 0 if the
            // countdown has started but the start line is still pending.
            float timeToGen = mMission.TimeToGeneration;
            int frameToGen = mMission.FramesToGeneration;

            if (timeToGen <= 4)
            {
                // Work here is done once per new frame value, and each pass stores frameToGen.
                if (frameToGen != mLastMessageFrame)
                {
                    // The Returning line fires only on the exact frame four seconds out; at 30
                    // frames per second that is frame 120.
                    if (frameToGen == 4 * World.GameFramesPerSecond)
                    {
                        SimTextParameters incomingParameters = new SimTextParameters(timeOfDay, jackpot, SimTextType.Returning);
                        SimTextMessageInstance newMessageIncoming = SelectMessage(incomingParameters);
                        if (newMessageIncoming != null)
                        {
                            mUiMissionSimText.ShowLine(newMessageIncoming.Text);
                        }
                    }
                    else if (timeToGen == 0)
                    {
                        // The flag is set before selecting, so the outer condition fails on later
                        // calls at zero even when no template matched.
                        mHasShownStartLine = true;
                        SimTextParameters startParameters = new SimTextParameters(timeOfDay, jackpot, SimTextType.Start);
                        SimTextMessageInstance newMessageStart = SelectMessage(startParameters);
                        if (newMessageStart != null)
                        {
                            mUiMissionSimText.ShowLine(newMessageStart.Text);
                        }
                    }

                    mLastMessageFrame = frameToGen;
                }

                if (!mHasTriggeredCountdown)
                {
                    // The countdown is started once, the first time the remaining time is 4
                    // seconds or less; 4.0 shows 3, and 3.2 also shows 3.
                    mMissionCountdown.Show(Mathf.CeilToInt(timeToGen) - 1);
                    mHasTriggeredCountdown = true;
                }
            }
            else
            {
                // FramesToGeneration counts down, so last minus current is the number of frames
                // since the previous line. After the dispatch line mLastMessageFrame is
                // int.MaxValue - 1, so this first check passes at once.
                if (mLastMessageFrame - frameToGen >= mNextMessageFrame)
                {
                    // Pick the next frame in which we will show a message
                    int minFrames = (int)(TuningVariables.Instance().GetVariableAsFloat("Min Time Between Message", 0) * World.GameFramesPerSecond);
                    int maxFrames = (int)(TuningVariables.Instance().GetVariableAsFloat("Max Time Between Message", 0) * World.GameFramesPerSecond);

                    // With tuning values of 2 and 5 seconds at 30 frames per second, the wait is
                    // drawn between 60 and 150 frames.
                    mNextMessageFrame = World.Instance.AIEngine.RandomRange(minFrames, maxFrames);
                    mLastMessageFrame = frameToGen;

                    // Construct the parameters for this message - specify either Fluff or Crunch here…
                    SimTextParameters parameters = new SimTextParameters(timeOfDay, jackpot);

                    float p = World.Instance.AIEngine.RandomRange(0.0f, 1.0f);
                    // A draw at or below the tuning ratio gives Crunch, otherwise Fluff; with a
                    // ratio of 0.25, p = 0.1 gives Crunch and p = 0.6 gives Fluff.
                    parameters.Type = (p <= TuningVariables.Instance().GetVariableAsFloat("Fluff Crunch Ratio", 0)) ? SimTextType.Crunch : SimTextType.Fluff;

                    // Determine whether we will have one or more URIs
                    FindSurvivorOfInterest(parameters);
                    FindZombieOfInterest(parameters);

                    SimTextMessageInstance newMessage = SelectMessage(parameters);

                    if (newMessage != null)
                    {
                        mUiMissionSimText.ShowLine(newMessage.Text);
                    }
                }
            }
        }
        else if (mMission.WaitingForGateToOpen)
        {
            float timeSinceMissionLaunched = mMission.MissionPhaseDuration;
            int framesSinceMissionLaunched = mMission.MissionPhaseFrameDuration;

            // Warnings repeat every Abandon Warning Interval seconds of mission phase time, with 5
            // passed as the fallback argument, measured from the frame stored in
            // mLastMessageFrame.
            if ((framesSinceMissionLaunched - mLastMessageFrame) >= (TuningVariables.Instance().GetVariableAsFloat("Abandon Warning Interval", 5) * World.GameFramesPerSecond))
            {
                mLastMessageFrame = framesSinceMissionLaunched;

                SimTextParameters parameters = new SimTextParameters(timeOfDay, jackpot);
                parameters.Type = SimTextType.AbandonWarning;

                // Determine whether we will have one or more URIs
                FindSurvivorOfInterest(parameters);
                FindZombieOfInterest(parameters);

                SimTextMessageInstance newMessage = SelectMessage(parameters);

                if (newMessage != null)
                {
                    mUiMissionSimText.ShowLine(newMessage.Text);
                }
            }
        }
        else if (mMission.WasMissionAbandoned && mLastMessageFrame < int.MaxValue)
        {
            // Resetting to int.MaxValue makes this line show once; the branch needs
            // mLastMessageFrame below that value, as the earlier branches leave it.
            mLastMessageFrame = int.MaxValue;

            SimTextParameters parameters = new SimTextParameters(timeOfDay, jackpot);
            parameters.Type = SimTextType.SurvivorsAbandoned;

            // Determine whether we will have one or more URIs
            FindSurvivorOfInterest(parameters);
            FindZombieOfInterest(parameters);

            SimTextMessageInstance newMessage = SelectMessage(parameters);

            if (newMessage != null)
            {
                mUiMissionSimText.ShowLine(newMessage.Text);
            }
        }
        else if(mMission.CurrentPhase == MissionState.Phase.GatesOpened)
        {
            // Once the gates are open, the text UI is hidden if its speech bubble or its icons are
            // in any state other than HIDDEN.
            if((mUiMissionSimText.SpeechBubbleAnimationState != UiAnimationStateBasic.HIDDEN) || (mUiMissionSimText.IconsAnimationState != UiAnimationStateBasic.HIDDEN))
            {
                mUiMissionSimText.Hide();
            }
        }
    }

    /// <summary>
    /// Picks one survivor unit name with probability proportional to count times interest over all
    /// Survivor wave events, and writes its name and count into SoiName and SoiCount. Example: name
    /// A with 2 units of interest 1.5 and name B with 1 unit of interest 1 give a total of 4. If A
    /// is enumerated first, a draw below 3 picks A and a draw from 3 up to 4 picks B. With no
    /// survivors, a zero total, or a draw that reaches no running total, the name is empty and the
    /// count is 0.
    /// </summary>
    private void FindSurvivorOfInterest(SimTextParameters parameters)

    {
        // First, obtain the total "interest" rating
        Dictionary<string, UoiSelectionInfo> selectionDictionary = new Dictionary<string, UoiSelectionInfo>();

        foreach (MissionWaveEvent ev in mMission.WaveEvents)
        {
            if (ev.Type == MissionWaveEvent.WaveType.Survivor)
            {
                foreach (UnitDefinition def in ev.Units)
                {
                    if (!selectionDictionary.ContainsKey(def.LocName))
                    {
                        selectionDictionary.Add(def.LocName, new UoiSelectionInfo(def.Interest));
                    }

                    // Every unit is counted, so repeated definitions within one wave or across
                    // waves raise that name's weight.
                    selectionDictionary[def.LocName].Count++;
                }
            }
        }

        float accumulatedInterest = 0;
        foreach (KeyValuePair<string, UoiSelectionInfo> kvPair in selectionDictionary)
        {
            accumulatedInterest += kvPair.Value.Count * kvPair.Value.Interest;
        }

        if (accumulatedInterest > 0)
        {
            // Next, pick a random value in the range 0 <= x <= totalInterest
            float s = World.Instance.AIEngine.RandomRange(0.0f, accumulatedInterest);
            float runningTotal = 0;

            // Last, iterate through the selection list to find the final selection
            foreach (KeyValuePair<string, UoiSelectionInfo> kvPair in selectionDictionary)
            {
                runningTotal += kvPair.Value.Count * kvPair.Value.Interest;

                if (s < runningTotal)
                {
                    parameters.SoiName = kvPair.Key;
                    parameters.SoiCount = kvPair.Value.Count;
                    return;
                }
            }
        }

        parameters.SoiName = string.Empty;
        parameters.SoiCount = 0;
    }

    /// <summary>
    /// Same weighted pick as FindSurvivorOfInterest, but over Zombie wave events, writing ZoiName
    /// and ZoiCount.
    /// </summary>
    private void FindZombieOfInterest(SimTextParameters parameters)
    {
        // First, obtain the total "interest" rating
        Dictionary<string, UoiSelectionInfo> selectionDictionary = new Dictionary<string, UoiSelectionInfo>();

        foreach (MissionWaveEvent ev in mMission.WaveEvents)
        {
            if (ev.Type == MissionWaveEvent.WaveType.Zombie)
            {
                foreach (UnitDefinition def in ev.Units)
                {
                    if (!selectionDictionary.ContainsKey(def.LocName))
                    {
                        selectionDictionary.Add(def.LocName, new UoiSelectionInfo(def.Interest));
                    }

                    selectionDictionary[def.LocName].Count++;
                }
            }
        }

        float accumulatedInterest = 0;
        foreach (KeyValuePair<string, UoiSelectionInfo> kvPair in selectionDictionary)
        {
            accumulatedInterest += kvPair.Value.Count * kvPair.Value.Interest;
        }

        if (accumulatedInterest > 0)
        {
            // Next, pick a random value in the range 0 <= x <= totalInterest
            float s = World.Instance.AIEngine.RandomRange(0.0f, accumulatedInterest);
            float runningTotal = 0;

            // Last, iterate through the selection list to find the final selection
            foreach (KeyValuePair<string, UoiSelectionInfo> kvPair in selectionDictionary)
            {
                runningTotal += kvPair.Value.Count * kvPair.Value.Interest;

                if (s < runningTotal)
                {
                    parameters.ZoiName = kvPair.Key;
                    parameters.ZoiCount = kvPair.Value.Count;
                    return;
                }
            }
        }

        parameters.ZoiName = string.Empty;
        parameters.ZoiCount = 0;
    }

    /// <summary>
    /// Returns null when no template both matches the parameters and passes the repeat check.
    /// Otherwise the new instance is appended to the mission history and affects every later pick
    /// until BeginMission clears it.
    /// </summary>
    private SimTextMessageInstance SelectMessage(SimTextParameters parameters)
    {
        // Clean up matching set to exclude repeats
        List<SimTextMessageTemplate> templatesAvailable = new List<SimTextMessageTemplate>();

        // Narrow the templates down to only those that match the parameters
        foreach (SimTextMessageTemplate template in mMessageDatabase)
        {
            if (template.MatchesParameters(parameters))
            {
                templatesAvailable.Add(template);
            }
        }

        // Next, remove any "repeats"
        foreach (SimTextMessageInstance instance in mMessagesDisplayed)
        {
            // Removals are collected first because templatesAvailable cannot be changed while it
            // is being enumerated.
            List<SimTextMessageTemplate> templatesToRemove = new List<SimTextMessageTemplate>();

            foreach (SimTextMessageTemplate template in templatesAvailable)
            {
                if (instance.IsRepeat(template, parameters))
                {
                    templatesToRemove.Add(template);
                }
            }

            foreach (SimTextMessageTemplate template in templatesToRemove)
            {
                templatesAvailable.Remove(template);
            }
        }

        // By this point, any messages that repeated should be out of the set
        if (templatesAvailable.Count > 0)
        {
            // The result is used directly as an index, so it must fall between 0 and Count - 1.
            int randomNumber = World.Instance.AIEngine.RandomRange(0, templatesAvailable.Count);

            SimTextMessageInstance instance = new SimTextMessageInstance(templatesAvailable[randomNumber], parameters);

            // Add our selection to the list of message instances we've seen
            mMessagesDisplayed.Add(instance);

            return instance;
        }

        return null;
    }
}
}

namespace TorviVia {
public class SimTextTypeUtils
{
    public static SimTextType Parse(string value)
    {
        // Enum.Parse is case-sensitive here and throws on a name that is not in the enum.
        return (SimTextType)System.Enum.Parse(typeof(SimTextType), value);
    }

    public static bool CompareToCriteria(SimTextType criteria, SimTextType value)
    {
        return (criteria == value);
    }
}
}

namespace TorviVia {
public class SimTextTimeOfDayUtils
{
    public static SimTextTimeOfDay Parse(string value)
    {
        return (SimTextTimeOfDay)System.Enum.Parse(typeof(SimTextTimeOfDay), value);
    }

    public static bool CompareToCriteria(SimTextTimeOfDay criteria, SimTextTimeOfDay value)
    {
        // A value of NotApplicable matches any criteria; otherwise the two values must be equal.
        return (value == SimTextTimeOfDay.NotApplicable || (criteria == value));
    }

    public static bool CompareToRepeatFlag(SimTextTimeOfDay repeat, SimTextTimeOfDay value)
    {
        // A NotApplicable repeat field never counts as a repeat; otherwise equal values do.
        return (repeat == SimTextTimeOfDay.NotApplicable ? false : repeat == value);
    }
}
}

namespace TorviVia {
public class SimTextCriteriaRequiredUtils
{
    public static SimTextCriteriaRequired Parse(string value)
    {
        return (SimTextCriteriaRequired)System.Enum.Parse(typeof(SimTextCriteriaRequired), value);
    }

    public static bool CompareToCriteria(SimTextCriteriaRequired criteria, SimTextCriteriaRequired value)
    {
        return (criteria == value);
    }
}
}

namespace TorviVia {
public class SimTextJackpotUtils
{
    public static SimTextJackpot Parse(string value)
    {
        // The literal "N/A" maps to NotApplicable before the fallback to Enum.Parse.
        if (value.CompareTo("N/A") == 0)
        {
            return SimTextJackpot.NotApplicable;
        }

        return (SimTextJackpot)System.Enum.Parse(typeof(SimTextJackpot), value);
    }

    public static bool CompareToCriteria(SimTextJackpot criteria, SimTextJackpot value)
    {
        return (value == SimTextJackpot.NotApplicable || (criteria == value));
    }

    public static bool CompareToRepeatFlag(SimTextJackpot repeat, SimTextJackpot value)
    {
        return (repeat == SimTextJackpot.NotApplicable ? false : repeat == value);
    }
}
}

namespace TorviVia {
public class SimTextRepeatFlagsUtils
{
    public static SimTextRepeatFlags Parse(string value)
    {
        // Splits on commas, trims and lower-cases each term, and ORs in the matching flag. Unknown
        // terms are ignored, so "Id, TOD" gives Id | TimeOfDay and an empty string gives None.
        SimTextRepeatFlags retval = SimTextRepeatFlags.None;

        string[] terms = value.Split(new char[] {','});
        foreach (string term in terms)
        {
            string token = term.Trim();

            if (token.ToLower().CompareTo("id") == 0)
            {
                retval |= SimTextRepeatFlags.Id;
            }
            else if (token.ToLower().CompareTo("type") == 0)
            {
                retval |= SimTextRepeatFlags.Type;
            }
            else if (token.ToLower().CompareTo("tod") == 0)
            {
                retval |= SimTextRepeatFlags.TimeOfDay;
            }
            else if (token.ToLower().CompareTo("soiname") == 0)
            {
                retval |= SimTextRepeatFlags.SoiName;
            }
            else if (token.ToLower().CompareTo("zoiname") == 0)
            {
                retval |= SimTextRepeatFlags.ZoiName;
            }
            else if (token.ToLower().CompareTo("jackpot") == 0)
            {
                retval |= SimTextRepeatFlags.Jackpot;
            }
        }

        return retval;
    }
}
}

namespace TorviVia {
/// <summary>
/// Pairs a shown template with the parameters it was chosen for; the driver keeps these as its
/// repeat history.
/// </summary>
public class SimTextMessageInstance
{
    public SimTextMessageInstance(SimTextMessageTemplate message, SimTextParameters parameters)
    {
        Message = message;
        Parameters = parameters;
    }

    /// <summary>
    /// Decides whether newMessage with newParameters would repeat this already shown instance. Only
    /// the flags on this instance's template choose which fields are compared, and any single match
    /// makes it a repeat. Example: if this template has the Type and SoiName flags, a new template
    /// of the same Type is a repeat. So is a template of another type that requires a survivor of
    /// interest, when both parameter sets carry the same SoiName.
    /// </summary>
    public bool IsRepeat(SimTextMessageTemplate newMessage, SimTextParameters newParameters)
    {
        bool result = false;

        // By default, we don't want to repeat IDs
        if ((Message.RepeatFlags & SimTextRepeatFlags.Id) != SimTextRepeatFlags.None)
        {
            result = result || (Message.StringId.CompareTo(newMessage.StringId) == 0);
        }

        // By default, messages can repeat as long as the types or times of day don't match from message to message
        if ((Message.RepeatFlags & SimTextRepeatFlags.Type) != SimTextRepeatFlags.None)
        {
            result = result || (SimTextTypeUtils.CompareToCriteria(Message.Type, newMessage.Type));
        }
        if ((Message.RepeatFlags & SimTextRepeatFlags.TimeOfDay) != SimTextRepeatFlags.None)
        {
            result = result || (SimTextTimeOfDayUtils.CompareToRepeatFlag(Message.TimeOfDay, newMessage.TimeOfDay));
        }

        // If this message is to repeat on SOI repeat, we need to match names OR it doesn't care about SOI
        if ((Message.RepeatFlags & SimTextRepeatFlags.SoiName) != SimTextRepeatFlags.None)
        {
            // The name check counts only when the new template requires a survivor of interest;
            // two empty names compare equal.
            result = result || ((newMessage.SurvivorOfInterest == SimTextCriteriaRequired.Yes) && (Parameters.SoiName.CompareTo(newParameters.SoiName) == 0));
        }

        // If this message is to repeat on ZOI repeat, we need to match names OR it doesn't care about ZOI
        if ((Message.RepeatFlags & SimTextRepeatFlags.ZoiName) != SimTextRepeatFlags.None)
        {
            result = result || ((newMessage.ZombieOfInterest == SimTextCriteriaRequired.Yes) && (Parameters.ZoiName.CompareTo(newParameters.ZoiName) == 0));
        }

        if ((Message.RepeatFlags & SimTextRepeatFlags.Jackpot) != SimTextRepeatFlags.None)
        {
            result = result || (SimTextJackpotUtils.CompareToRepeatFlag(Message.Jackpot, newMessage.Jackpot));
        }

        return result;
    }

    public string Text
    {
        get
        {
            // Localizes the template's string and fills placeholders: %HeroName% becomes the local
            // hero's name wrapped in the tuning hero colour code and a closing [-], and the
            // survivor and zombie colour placeholders become their tuning colour codes.
            string result = Localization.Get(Message.StringId);

            result = result.Replace("%HeroName%", "[" + TuningVariables.Instance().GetVariableAsString("Hero Text Color", string.Empty) + "]" + World.GetInstance().LocalHero.Stats.Name + "[-]");
            result = result.Replace("%SurvivorColor%", TuningVariables.Instance().GetVariableAsString("Survivor Text Color", string.Empty));
            result = result.Replace("%ZombieColor%", TuningVariables.Instance().GetVariableAsString("Zombie Text Color", string.Empty));

            // Name placeholders are filled from the NAME_SINGULAR and NAME_PLURAL keys built on
            // the stored name; when that name is null or empty, they stay in the text unchanged.
            if (Parameters.SoiName != null && Parameters.SoiName.Length > 0)
            {
                result = result.Replace("%SOINameSingle%", Localization.Get(Parameters.SoiName + "_NAME_SINGULAR"));
                result = result.Replace("%SOINamePlural%", Localization.Get(Parameters.SoiName + "_NAME_PLURAL"));
            }
            if (Parameters.ZoiName != null && Parameters.ZoiName.Length > 0)
            {
                result = result.Replace("%ZOINameSingle%", Localization.Get(Parameters.ZoiName + "_NAME_SINGULAR"));
                result = result.Replace("%ZOINamePlural%", Localization.Get(Parameters.ZoiName + "_NAME_PLURAL"));
            }

            return result;
        }
    }

    public SimTextMessageTemplate Message { get; private set; }
    public SimTextParameters Parameters { get; private set; }

    public override string ToString()
    {
        // Debug summary that mixes template fields (id, interest requirements, repeat flags) with
        // the parameters used when the line was shown.
        string result = "[Instance]: ";

        result += Message.StringId;
        result += ", ";
        result += Parameters.Type.ToString();
        result += ", ";
        result += Parameters.TimeOfDay.ToString();
        result += ", ";
        result += Message.SurvivorOfInterest.ToString();
        result += ", ";
        result += Parameters.SoiName;
        result += ", ";
        result += Message.ZombieOfInterest.ToString();
        result += ", ";
        result += Parameters.ZoiName;
        result += ", ";
        result += Parameters.Jackpot.ToString();
        result += ", (";
        result += Message.RepeatFlags.ToString();
        result += ")";

        return result;
    }
}
}
