/*
 * Rotates its object about local Y by 10 degrees each frame from its starting angles, so spin
 * speed follows frame rate.
 */
using UnityEngine;

public class FireworkSpinner : MonoBehaviour
{
    private const float SPIN_SPEED = 10.0f;
    
    private Vector3 mRotation;

    public FireworkSpinner()
    {
    }
	
    public void Start()
    {
        mRotation = gameObject.transform.localEulerAngles;
    }
    
    public void Update()
    {
        mRotation.y += SPIN_SPEED;
        gameObject.transform.localEulerAngles = mRotation;
    }
}
