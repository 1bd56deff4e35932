/*
 * Turns its game object off when a countdown driven by World.DeltaTime runs out; calling
 * DeactivateAfterDelay again restarts the countdown.
 */
using UnityEngine;



public class
TimedGameObjectDeactivator
    : MonoBehaviour
{
    float mTimer;

    bool mIsAutoDeactivating;

    public
        void
    DeactivateAfterDelay(
        float delaySeconds
    )
    {
        mIsAutoDeactivating = true;

        mTimer = delaySeconds;
    }

    public
        void
    Update()
    {
        if( mIsAutoDeactivating )
        {
            mTimer -= World.DeltaTime;

            if( mTimer <= 0 )
            {
                // Clearing the flag first makes each countdown deactivate the object only once.
                mIsAutoDeactivating = false;

                gameObject.SetActive(false);
            }
        }
    }
}
