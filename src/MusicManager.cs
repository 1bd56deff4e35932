/*
 * Provides a music component whose most recently awakened instance is reachable through a static
 * accessor. At start it fills a table of note names for MIDI numbers 0 to 127 and splits each
 * configured scale string into a name and semitone steps. It then registers cue, bar, beat and
 * grid handlers through an IMusicCallback created in Awake. GenerateKey parses a dash-separated
 * marker of key, scale, lowest and highest note into a list of MIDI note numbers, and relies on
 * Start having filled the table and scales. Music events are posted through the same callback
 * object, and destroying the component posts a stop event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour {
    /// <summary>
    /// Overwritten by each Awake, so GetInstance returns the last manager to wake, or null before
    /// any has.
    /// </summary>
    private static MusicManager _instance;

    private IMusicCallback MusicCallback;

    /// <summary>
    /// Each entry is a scale name and space-separated semitone steps joined by a colon, such as
    /// "Major:2 2 1 2 2 2 1"; GenerateKey reads both parts.
    /// </summary>
    public List<string> Scales = new List<string>();
    private string[] MidiLookupTable = new string[128];

    private List<string[]> _scales = new List<string[]>();

    /// <summary>
    /// Filled by GenerateKey with ascending MIDI note numbers of the chosen key and scale that fall
    /// inside the requested range.
    /// </summary>
    private List<int> currentScale = new List<int>();

    public static MusicManager GetInstance() {
        return _instance;
    }

    void Awake() {
        _instance = this;
        MusicCallback = new WwiseMusicCallback();
    }

    /// <summary>
    /// The table and parsed scales must exist before GenerateKey runs; MusicCallback is already
    /// set, because Awake runs before Start.
    /// </summary>
    void Start() {
        PopulateMidiLookupTable();
        PopulateScales();
        RegisterForCallbacks();
    }

    private void PopulateMidiLookupTable() {
        for (int i = 0; i < 128; i++) {
            // The index modulo 12 gives the pitch class, so 60 and 72 both map to C and 61 maps to
            // C#.
            switch (i % 12) {
                case 0:
                    MidiLookupTable[i] = "C";
                    break;
                case 1:
                    MidiLookupTable[i] = "C#";
                    break;
                case 2:
                    MidiLookupTable[i] = "D";
                    break;
                case 3:
                    MidiLookupTable[i] = "D#";
                    break;
                case 4:
                    MidiLookupTable[i] = "E";
                    break;
                case 5:
                    MidiLookupTable[i] = "F";
                    break;
                case 6:
                    MidiLookupTable[i] = "F#";
                    break;
                case 7:
                    MidiLookupTable[i] = "G";
                    break;
                case 8:
                    MidiLookupTable[i] = "G#";
                    break;
                case 9:
                    MidiLookupTable[i] = "A";
                    break;
                case 10:
                    MidiLookupTable[i] = "A#";
                    break;
                case 11:
                    MidiLookupTable[i] = "B";
                    break;
            }
        }
    }

    public event Action<int> OnMusicBar;
    public event Action<int> OnMusicBeat;
    public event Action<string> OnMusicMessage;

    private void PopulateScales() {
        char[] separators = new char[] { ':' };
        foreach (string s in Scales) {
            // Empty parts are dropped, so "Major::2 2" still yields the name at index 0 and the
            // steps at index 1.
            _scales.Add(s.Split(separators, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    void OnDestroy() {
        AkSoundEngine.PostEvent("Stop_Music", gameObject);
    }

    /// <summary>
    /// Expects "key-scale-low-high", for example "Eb-Major-60-72"; int.Parse throws if either bound
    /// is not a number.
    /// </summary>
    private void GenerateKey(string Key) {
        currentScale.Clear();

        int[] scaleArray = null;

        var musicInfo = Key.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

        if (musicInfo.Length != 4) {
            Debug.LogError("AUDIO: Incorrect Marker Message Formatting: " + Key);
            return;
        }

        var musicKey = musicInfo[0];
        var musicScale = musicInfo[1];
        var lowestNote = int.Parse(musicInfo[2]);
        var higestNote = int.Parse(musicInfo[3]);

        // Flats become their sharp or natural equivalent because the lookup table holds only
        // sharps; other spellings pass through unchanged and then fail the key search.
        if (musicKey.Contains("b")) {
            switch (musicKey) {
                case "Db":
                    musicKey = "C#";
                    break;
                case "Eb":
                    musicKey = "D#";
                    break;
                case "Fb":
                    musicKey = "E";
                    break;
                case "Gb":
                    musicKey = "F#";
                    break;
                case "Ab":
                    musicKey = "G#";
                    break;
                case "Bb":
                    musicKey = "A#";
                    break;
                case "Cb":
                    musicKey = "B";
                    break;
            }
        }

        // i counts the entries tried; once the last configured scale fails to match, the method
        // logs and returns with currentScale left empty.
        int i = 1;
        char[] charSeparators = new char[] { ' ' };
        foreach (string[] s in _scales) {
            if (s[0] == musicScale) {
                var array = s[1].Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                scaleArray = new int[array.Length];
                for (int x = 0; x < array.Length; x++) {
                    scaleArray[x] = int.Parse(array[x]);
                }
                break;
            }
            if (i >= Scales.Count) {
                Debug.LogError("AUDIO: Scale Not Found: " + musicScale);
                return;
            }

            i++;
        }

        // Finds the root's pitch class in the first octave; for example, D# gives j = 3.
        int j = 0;
        while (musicKey != MidiLookupTable[j]) {
            j++;
            if (j > 12) {
                Debug.LogError("AUDIO: Key Not Found: " + musicKey);
                return;
            }
        }

        // Steps accumulate from the root, so the root itself is added only after a full pattern;
        // with D# and steps 2 2 1 2 2 2 1 the notes run 5, 7, 8, 10, 12, 14, 15, 17, and only
        // those from low to high are kept.
        while (j < 128) {
            for (int x = 0; x < scaleArray.Length; x++) {
                j += scaleArray[x];
                // A note outside the range is skipped without restarting the interval pattern; j keeps
                // growing until it reaches 128.
                if (j > higestNote || j < lowestNote) {
                    continue;
                }
                currentScale.Add(j);
            }
        }
    }

    /// <summary>
    /// note must be from 0 to 127, otherwise the array index throws.
    /// </summary>
    public string GetNoteFromMidi(int note) {
        return MidiLookupTable[note];
    }

    /// <summary>
    /// Null or empty names are ignored rather than posted.
    /// </summary>
    private void PostMusicEvent(string eventName) {
        if (string.IsNullOrEmpty(eventName)) {
            return;
        }
        MusicCallback.PostMusicEvent(eventName, gameObject);
    }

    /// <summary>
    /// Posts the enum member's name as the event name.
    /// </summary>
    private void PostMusicEvent(AudioEventList eventName) {
        PostMusicEvent(eventName.ToString());
    }



    /// <summary>
    /// The four handlers receive user cue text and bar, beat and grid durations from the callback
    /// object.
    /// </summary>
    private void RegisterForCallbacks() {
        MusicCallback.SetMusicCallbacks(new PostMusicMessageCallback(UserCueCallback), new PostMusicTempoCallback(BarCallback), new PostMusicTempoCallback(BeatCallback), new PostMusicTempoCallback(GridCallback));
    }

    public void UserCueCallback(string callBackText) {
    }

    public void BarCallback(float barDuration) {
    }

    public void BeatCallback(float beatDuration) {
    }

    public void GridCallback(float gridDuration) {
    }
}
