/*
 * Holds an inspector-assigned array of animator controllers; Start does nothing.
 */
using UnityEngine;

public class AnimatorList : MonoBehaviour
{
    public RuntimeAnimatorController[] AnimationControllers;
    
    void Start()
    {
    }
}
