/*
 * Checks text against a word list. A config text is parsed into blocked and allowed patterns, and
 * each list is joined into one case-insensitive regex. TestString rejects text that contains a
 * blocked word unless every blocked match is also matched as an allowed word. A single shared
 * instance is built on first access, either from a resource file or from text passed in, and its
 * config is not reloaded afterward.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;



class KeywordsFilter
{
    private const string FilterFileName = "filter-input";

    private List<string> mBlackList;
    private List<string> mWhiteList;

    Regex rgxBlack;
    Regex rgxWhite;

    private KeywordsFilter()
    {
    }
    private static KeywordsFilter mInstance = null;

    public static KeywordsFilter Instance()
    {
        if(mInstance == null)
        {
            mInstance = new KeywordsFilter();
            mInstance.LoadDefaultConfig ();
        }

        return mInstance;
    }

    /// <summary>
    /// Only the first Instance call loads a config; later calls with different text return the
    /// existing instance unchanged.
    /// </summary>
    public static KeywordsFilter Instance(string filterText)
    {
        if(mInstance == null)
        {
            mInstance = new KeywordsFilter();
            mInstance.LoadConfig(filterText);
        }

        return mInstance;
    }

    private void LoadDefaultConfig()
    {
        // Loads the text asset named by FilterFileName from a Resources folder.
        TextAsset filterFile = Resources.Load(FilterFileName, typeof(TextAsset)) as TextAsset;
        LoadConfig (filterFile.text);

    }
        
    private void LoadConfig(string filterText)
    {
        mBlackList = new List<string>();
        mWhiteList = new List<string>();

        // Lines are skipped until one equals the marker checked below. The marker line itself is
        // not taken as a word, because the flag is set only after that line is examined.
        bool reachedWords = false;

        using (StringReader reader = new StringReader(filterText)) {
            while (reader.Peek() >= 0)
            {
                string line = reader.ReadLine();
                if (reachedWords && line.Length > 0)
                {
                    // Order matters: '#*' must be replaced before '*', or its star would turn into
                    // \w* first. '#*' matches zero or more letters other than a, e, i, o and u,
                    // and a plain '*' matches any run of word characters, so 'cat*' becomes
                    // cat\w*.
                    line = line.Replace("#*","[b-df-hj-np-tv-z]{0,}");
                    line = line.Replace("*","\\w*");
                    // A trailing period marks an allowed word and is stripped, so 'category.' adds
                    // category to the white list.
                    if (line.EndsWith("."))
                    {
                        line = line.Remove(line.Length - 1, 1);
                        mWhiteList.Add (line);
                    }
                    else
                    {
                        mBlackList.Add(line);
                    }
                }

                if (line.Equals("@/&!"))
                {
                    reachedWords = true;
                }
            }
        }

        BuildRegex();
    }

    private void BuildRegex()
    {
        string blackWordsConcat = string.Empty;
        StringBuilder stringBuilder = new StringBuilder();

        foreach(string word in mBlackList)
        {
            stringBuilder.Append(word);
            stringBuilder.Append("|");
        }
        stringBuilder.Remove(stringBuilder.Length - 1, 1);
        blackWordsConcat = stringBuilder.ToString();

        string whiteWordConcat = string.Empty;
        stringBuilder = new StringBuilder();

        foreach(string word in mWhiteList)
        {
            stringBuilder.Append(word);
            stringBuilder.Append("|");
        }
        stringBuilder.Remove(stringBuilder.Length - 1, 1);
        whiteWordConcat = stringBuilder.ToString(); 

        // Both lists take the form \b(w1|w2|...)(s?)\b: whole words only, with an optional plural
        // s.
        string blackRegex = string.Format ("\\b({0})(s?)\\b", blackWordsConcat);
        rgxBlack = new Regex(blackRegex, RegexOptions.IgnoreCase);

        string whiteRegex = string.Format("\\b({0})(s?)\\b", whiteWordConcat);
        rgxWhite = new Regex(whiteRegex, RegexOptions.IgnoreCase);

        SmokeTest ();
    }

    public bool TestString(string inputText)
    {
        return TestString (inputText, null);
    }

    /// <summary>
    /// foundWords is cleared and refilled only when there is a blocked match. With no match it
    /// keeps its earlier contents and true is returned. Example with black cat* and white category:
    /// 'category' is matched by both as 'category', so it passes; 'cats' is matched by black only,
    /// so it fails. The comparison uses the exact matched text.
    /// </summary>
    public bool TestString(string inputText, List<string> foundWords)
    {
        bool valid = true;
        MatchCollection matches = rgxBlack.Matches(inputText);
        if(matches.Count > 0)
        {
            if(foundWords != null)
            {
                foundWords.Clear ();
            }

            foreach(Match m in matches)
            {
                if(foundWords != null)
                {
                    foundWords.Add (m.Value);
                }
            }

            valid = false;

            MatchCollection matchesWhite = rgxWhite.Matches(inputText);
            if(matchesWhite.Count > 0)
            {
                List<string> whiteFoundWords = new List<string>();

                foreach(Match m in matchesWhite)
                {
                    whiteFoundWords.Add (m.Value);
                }

                bool whiteExceptionsFound = true;
                foreach(Match m in matches)
                {
                    if(!whiteFoundWords.Contains(m.Value))
                    {
                        whiteExceptionsFound = false;
                        break;
                    }
                }

                if(whiteExceptionsFound)
                {
                    valid = true;
                }
            }
        }

        return valid;
    }

    /// <summary>
    /// Runs the same black-then-white checks as TestString ten times on a fixed sentence and
    /// measures the time between start and end; nothing is returned.
    /// </summary>
    private void SmokeTest()
    {
        string testString = "test string  interface is useful.";

        DateTime start = DateTime.Now;
        for (int i = 0; i < 10; i++)
        {
            bool valid = true;
            MatchCollection matches = rgxBlack.Matches(testString);
            if(matches.Count > 0)
            {
                valid = false;

                MatchCollection matchesWhite = rgxWhite.Matches(testString);
                if(matchesWhite.Count > 0)
                {
                    List<string> whiteFoundWords = new List<string>();

                    foreach(Match m in matchesWhite)
                    {
                        whiteFoundWords.Add (m.Value);
                    }

                    bool whiteExceptionsFound = true;
                    foreach(Match m in matches)
                    {
                        if(!whiteFoundWords.Contains(m.Value))
                        {
                            whiteExceptionsFound = false;
                            break;
                        }
                    }

                    if(whiteExceptionsFound)
                    {
                        valid = true;
                    }
                }
            }

            
        }

        DateTime end = DateTime.Now;
        TimeSpan diff = end - start;
    }
}
