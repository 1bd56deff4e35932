/*
 * Fires the Animator's flip trigger once each time the trap starts attacking, and re-arms it when
 * attacking stops.
 */
using UnityEngine;

public class PitTrapBuilding : RoadPlaceableBuilding
{
    public Animator Animator;
    public GameObject Lid;

    private bool mWasAttacking = false;

    public void Update()
    {
        if (EntityState.Attacking)
        {
            if (mWasAttacking == false)
            {
                Animator.SetTrigger("flip");
                mWasAttacking = true;
            }
        }
        else
        {
            mWasAttacking = false;
        }
    }
}
