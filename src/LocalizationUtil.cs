/*
 * Builds display strings from localization ids. LocPrint runs a fixed pipeline: it looks up the
 * id, fills numbered "%Ns" tokens, localizes any TXT_ ids left in the text, then fills hero and
 * player name keywords. The helpers below it format numbers with group separators and format
 * durations as at most two units, such as "1d 3h".
 */
using System;
using System.Text.RegularExpressions;

public class LocalizationUtil
{
    // Pass variables in the way they appear in the string with increasing numbers starting at 0
    // Example:
    // Localized string = "Hello %0s"
    // Variables = { "world" }    
    public static string LocPrint(String stringId, params String[] variables)
    {
        // The order matters: tokens are filled before the second pass, so a TXT_ id passed in as a
        // variable is also localized.
        String localized = Localization.Get(stringId);
        localized = LocReplaceTokens(localized, variables);
        localized = LocSecondPass(localized);
        localized = LocReplaceKeywords(localized);
        return localized;
    }

    public static String LocReplaceTokens(String localized, params String[] variables)
    {
        for (int i = 0; i < variables.Length; ++i)
        {
            // Token i is matched as the exact text "%" + i + "s", so "%1s" does not touch "%10s".
            // A value inserted earlier can still be changed by a later token if it contains, say,
            // "%1s".
            localized = localized.Replace("%" + i.ToString() + "s", variables[i]);
        }
        return localized;
    }

    public static string LocSecondPass(string fullString)
    {
        // The text is cut into words at spaces, common punctuation, brackets and newlines; only
        // words that start with TXT_ are treated as ids.
        var args = fullString.Split(new char[] { ' ', ',', '.', '!', '[', ']', '?', '\n' });

        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("TXT_"))
            {
                Regex replace = new Regex(args[i]);
                // Each id is used as a regex pattern and only its first match is replaced. A
                // repeated id still gets all its copies localized: "TXT_A and TXT_A" splits into
                // two TXT_A words, so two passes each replace the next remaining copy.
                fullString = replace.Replace(fullString, Localization.Get(args[i]), 1);
            }
        }

        return fullString;
    }

    public static string LocReplaceKeywords(string localized)
    {
        // Check for validity
        if (World.GetInstance() != null && World.GetInstance().LocalHero != null)
        {
            localized = localized.Replace("%HeroName%", World.GetInstance().LocalHero.Stats.Name);
        }

        if (World.GetInstance() != null && World.GetInstance().LocalRaidHero != null)
        {
            localized = localized.Replace("%RaidHeroName%", World.GetInstance().LocalRaidHero.Stats.Name);
        }
        else // use default hero name
        {
            // Unlike the other two keywords, %RaidHeroName% is always replaced: it falls back to a
            // localized default name when there is no world or raid hero.
            localized = localized.Replace("%RaidHeroName%", Localization.Get("TXT_DEFAULT_RAID_HERO_NAME"));
        }

        if (World.GetInstance() != null)
        {
            localized = localized.Replace("%PlayerName%", World.GetInstance().GetOwnerName());
        }
        
        return localized;
    }

    public static string LocalizeNumber(float number, int precision = 2)
    {
        // "NF" is N for number and F for precision
        string formatSpecifier = "N" + precision.ToString();
        // With precision 2, 1234.5f gives "1,234.50" in an English culture; separators follow the
        // current culture.
        return number.ToString(formatSpecifier);
    }

    public static string LocalizeNumber(int number)
    {
        return number.ToString("N0");
    }

    public static string TimeToString(double seconds)
    {
        return TimeSpanToString(TimeSpan.FromSeconds(seconds));
    }

    public static string TimeSpanToString(TimeSpan span)
    {
        string value = string.Empty;

        int units = 0;
        if (span.Days > 0)
        {
            value += span.Days.ToString() + "d";
            units++;
        }

        if (span.Hours > 0)
        {
            if (units > 0)
            {
                value += " ";
            }

            value += span.Hours.ToString() + "h";
            units++;
        }

        if (span.Minutes > 0 && units < 2)
        {
            if (units > 0)
            {
                value += " ";
            }

            value += span.Minutes.ToString() + "m";
            units++;
        }

        // The && binds before ||, so seconds are added when fewer than two units were used and
        // seconds are nonzero, or when nothing was added at all. A zero span therefore gives "0s".
        if (units < 2 && span.Seconds > 0 || units == 0)
        {
            if (units > 0)
            {
                value += " ";
            }
            value += span.Seconds.ToString() + "s";
            units++;
        }

        // Only the two largest nonzero units are kept once days or hours are used: 90061 seconds
        // (1d 1h 1m 1s) gives "1d 1h", and 3725 seconds gives "1h 2m". Days plus minutes can still
        // pair, as in "1d 5m".
        return value;
    }
}
