using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A behaviour for managing and accessing all animations in the game. Currently all it does is provide the 
/// Animator functions, leaving animation arrays to be handled individually, however there is scope to provide
/// indexed arrays of all animations to any class that needs them.
/// </summary>
public class AnimatorManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awoken manager, so with a day and a night manager in one
    /// scene the later one wins.
    /// </summary>
    public static AnimatorManager Instance = null;
    
    private World mWorld;
    private bool mWaitingOnWorld = false;

    public AnimatorList Animators;
    public bool IsNightManager;

    /// <summary>
    /// Awake is called before Start.
    /// </summary>
    void Awake()
    {
        AnimatorManager.Instance = this;
        mWaitingOnWorld = true;
    }

    private void Initialize()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The world may not exist yet when Awake runs, so every frame polls until it appears and
        // then initializes once.
        if (mWaitingOnWorld)
        {
            mWorld = World.GetInstance();

            if (mWorld != null)
            {
                mWaitingOnWorld = false;
                Initialize();
            }
        }
    }

    /// <summary>
    /// Gets the animation controllers.
    /// </summary>
    /// <value>The animation controllers.</value>
    public RuntimeAnimatorController[] AnimationControllers
    {
        get { return Animators.AnimationControllers; }
    }

    /// <summary>
    /// Returns the first listed controller whose name starts with the current name minus any
    /// "_night" suffix, or the current controller when none matches or it is null. List order
    /// decides between prefix matches such as "Hero" and "HeroBig".
    /// </summary>
    public RuntimeAnimatorController GetAnimatorController(RuntimeAnimatorController currentAnimator)
    {
        if (currentAnimator)
        {
            string prefix = currentAnimator.name;

            if (prefix.Contains("_night"))
            {
                // Cuts at the first "_night", so "wolf_night_run" becomes "wolf".
                prefix = prefix.Substring(0, prefix.IndexOf("_night"));
            }

            // For now, just look for any night controller that starts with the same name as the current controller.
            // all night controllers end in '_night' so we'll be fine for now.
            foreach (RuntimeAnimatorController controller in AnimationControllers)
            {
                if (controller.name.StartsWith(prefix))
                {
                    return controller;
                }
            }
        }

        return currentAnimator;
    }

    /// <summary>
    /// Unloads every listed controller, including any still assigned to an Animator.
    /// </summary>
    public void UnloadEverything()
    {
        foreach (RuntimeAnimatorController controller in AnimationControllers)
        {
            Resources.UnloadAsset(controller);
        }
    }
}
