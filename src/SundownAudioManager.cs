using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's music and sound effects through the Wwise sound engine. A SoundEffect is
/// posted as the Wwise event of the same name, on the given object or else on the manager's own
/// object. Unit and entity sounds set the entity's definition name as the "Entity" switch on the
/// entity's object, then post the event of their kind there. The music plays once started and
/// follows the "Music" state group. The mute choices live in the prefs MuteMusic and MuteSFX
/// (1 = muted, a missing key = on).
/// </summary>
public class SundownAudioManager : MonoBehaviour
{
    public enum SoundEffect
    {
        Null,
        GameplayBounceExplode,
        GameplayBuildingDestroyed,
        GameplayHeroJump,
        GameplayOilFireStart,
        GameplayOilFireStop,
        GameplayOilSlip,
        GameplaySquashed,
        GameplayZombieDribble,
        GameplayZombieJump,
        GameplayZombieLand,
        UIAdvisorContinue,
        UIAdvisorDone,
        UIBuildingComplete,
        UIBuildingMove,
        UIBuildingUpgraded,
        UIButtonClick,
        UICharacterPopup,
        UICollectAmmo,
        UICollectFuel,
        UICollectSteel,
        UICountdownTick,
        UIFinishConstruction,
        UIFuelIt,
        UIGenericTick,
        UIHitStreakBonusGained,
        UIMissionAllClear,
        UIMissionPlay,
        UIMissionPosterMarquee,
        UIMissionResultsAmmo,
        UIMissionResultsFuel,
        UIMissionResultsPopulation,
        UIMissionResultsSteel,
        UIMissionSimText,
        UIMissionUnlock,
        UIObjectiveClaim,
        UIObjectiveTakeMeThere,
        UIPCRewardUnlock,
        UIRaidAllClear,
        UIRaidEnd,
        UIRaidResourcesGainBegin,
        UIRaidResourcesGainComplete,
        UIRaidSearchAgain,
        UIRaidShieldBreak,
        UIRaidShieldIncreaseStart,
        UIRaidShieldIncreaseStop,
        UIRaidStart,
        UISelectDecoy,
        UIStackBuilding,
        UIWindowHide,
        UIWindowShow,
    }

    public enum MusicState
    {
        Build,
        Defense_Intro,
        Defense_Main,
        Raid_Intro,
        Raid_Main,
        Disco,
    }

    private const string PREF_MUTE_MUSIC = "MuteMusic";
    private const string PREF_MUTE_SFX = "MuteSFX";
    private const string MUSIC_STATE_GROUP = "Music";
    private const string ENTITY_SWITCH_GROUP = "Entity";

    private static SundownAudioManager sInstance;

    private MusicState mMusicState = MusicState.Build;
    // States saved by PushMusicState, restored by PopMusicState.
    private Stack<MusicState> mMusicStateStack = new Stack<MusicState>();
    private bool mMusicStarted = false;
    private bool mMusicPlaying = false;

    /// <summary>
    /// Created on first access and kept across scene loads.
    /// </summary>
    public static SundownAudioManager Instance
    {
        get
        {
            if (sInstance == null)
            {
                GameObject go = new GameObject("SundownAudioManager");
                sInstance = go.AddComponent<SundownAudioManager>();
                DontDestroyOnLoad(go);
            }
            return sInstance;
        }
    }

    private bool MusicMuted
    {
        get { return PlayerPrefs.GetInt(PREF_MUTE_MUSIC) != 0; }
    }

    private bool SfxMuted
    {
        get { return PlayerPrefs.GetInt(PREF_MUTE_SFX) != 0; }
    }

    /// <summary>
    /// Starts the music in the current state, unless it is muted or already playing.
    /// </summary>
    public void StartMusic()
    {
        mMusicStarted = true;
        AkSoundEngine.SetState(MUSIC_STATE_GROUP, mMusicState.ToString());
        UpdateMusicPlayback();
    }

    // Plays or stops the music so that it plays exactly while started and not muted.
    private void UpdateMusicPlayback()
    {
        bool shouldPlay = mMusicStarted && !MusicMuted;
        if (shouldPlay != mMusicPlaying)
        {
            AudioEventList musicEvent = shouldPlay ? AudioEventList.PLAY_MUSIC : AudioEventList.STOP_MUSIC;
            AkSoundEngine.PostEvent(musicEvent.ToString(), gameObject);
            mMusicPlaying = shouldPlay;
        }
    }

    public void SetMusicState(MusicState state)
    {
        mMusicState = state;
        AkSoundEngine.SetState(MUSIC_STATE_GROUP, state.ToString());
    }

    public void PushMusicState(MusicState state)
    {
        mMusicStateStack.Push(mMusicState);
        SetMusicState(state);
    }

    public void PopMusicState()
    {
        if (mMusicStateStack.Count > 0)
        {
            SetMusicState(mMusicStateStack.Pop());
        }
    }

    /// <summary>
    /// Drops the pushed states and returns to the Build state.
    /// </summary>
    public void ResetMusicState()
    {
        mMusicStateStack.Clear();
        SetMusicState(MusicState.Build);
    }

    public void ToggleMusicMute()
    {
        PlayerPrefs.SetInt(PREF_MUTE_MUSIC, MusicMuted ? 0 : 1);
        UpdateMusicPlayback();
    }

    public void ToggleSfxMute()
    {
        PlayerPrefs.SetInt(PREF_MUTE_SFX, SfxMuted ? 0 : 1);
    }

    /// <summary>
    /// Turns music and sound effects back on, as for a new account.
    /// </summary>
    public void ResetAudioPrefs()
    {
        PlayerPrefs.SetInt(PREF_MUTE_MUSIC, 0);
        PlayerPrefs.SetInt(PREF_MUTE_SFX, 0);
        UpdateMusicPlayback();
    }

    public void PauseAll()
    {
        AkSoundEngine.PostEvent(AudioEventList.PAUSE_ALL_GLOBAL.ToString(), gameObject);
    }

    public void ResumeAll()
    {
        AkSoundEngine.PostEvent(AudioEventList.RESUME_ALL_GLOBAL.ToString(), gameObject);
    }

    /// <summary>
    /// SoundEffect.Null plays nothing.
    /// </summary>
    public void PlaySfx(SoundEffect sfx, GameObject target = null)
    {
        if (sfx != SoundEffect.Null && !SfxMuted)
        {
            AkSoundEngine.PostEvent(sfx.ToString(), target != null ? target : gameObject);
        }
    }

    public void PlayUnitSpawnSfx(EntityBase entity)
    {
        PlayEntitySfx(entity, "UnitSpawn");
    }

    public void PlayUnitDeathSfx(EntityBase entity)
    {
        PlayEntitySfx(entity, "UnitDeath");
    }

    public void PlayEntityAttackSfx(EntityBase entity)
    {
        PlayEntitySfx(entity, "EntityAttack");
    }

    public void PlayEntityHitSfx(EntityBase entity)
    {
        PlayEntitySfx(entity, "EntityHit");
    }

    public void PlayDecoyActivateSfx(BuildingBase building)
    {
        PlayEntitySfx(building, "DecoyActivate");
    }

    public void PlayDecoyDeactivateSfx(EntityBase building)
    {
        PlayEntitySfx(building, "DecoyDeactivate");
    }

    private void PlayEntitySfx(EntityBase entity, string eventName)
    {
        if (!SfxMuted)
        {
            AkSoundEngine.SetSwitch(ENTITY_SWITCH_GROUP, entity.EntityDefinition.Name, entity.gameObject);
            AkSoundEngine.PostEvent(eventName, entity.gameObject);
        }
    }
}
