/// <summary>
/// String ids shared by several screens; each is the constant's name with the TXT_ prefix.
/// </summary>
public class LocalizationKeys
{
    public const string AGO = "TXT_AGO";
    public const string INFO_LEVEL_BRACKETS = "TXT_INFO_LEVEL_BRACKETS";
    public const string LEVEL_ABBR = "TXT_LEVEL_ABBR";
    public const string PERCENTAGE_VALUE = "TXT_PERCENTAGE_VALUE";
    public const string POPUP_MISSED_ATTACKS_TIME_AGO = "TXT_POPUP_MISSED_ATTACKS_TIME_AGO";
    public const string RAID_LOG_LOSS_MSG = "TXT_RAID_LOG_LOSS_MSG";
    public const string RAID_LOG_WIN_MSG = "TXT_RAID_LOG_WIN_MSG";
    public const string STAT_HP = "TXT_STAT_HP";
    public const string STAT_PROGRESS_LABEL_FRACTION = "TXT_STAT_PROGRESS_LABEL_FRACTION";
    public const string STAT_STORAGE = "TXT_STAT_STORAGE";
    public const string TIMES_NUMBER = "TXT_TIMES_NUMBER";
}
