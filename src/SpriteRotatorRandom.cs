using UnityEngine;

/// <summary>
/// Handles the runtime rotation of a single sprite at a random speed.
/// Attach to the GameObject of the sprite you want to rotate.
/// </summary>
public class SpriteRotatorRandom : MonoBehaviour
{
	public float MinRotationalVelocity;
	public float MaxRotationalVelocity = 0.5f;
	
	private float mDegreesPerFrame;
	
	
	void Start()
	{
		float velocity = Random.Range( this.MinRotationalVelocity, this.MaxRotationalVelocity );
		if ( Random.Range( 0, 2 ) == 0 )
		{
			velocity = -velocity;
		}
		// The step is worked out from the deltaTime of the first frame and then used every frame,
		// so the spin rate depends on frame rate. Example: 0.5 revolutions at a 1/30 s frame gives
		// 6 degrees per frame.
		this.mDegreesPerFrame = velocity * Time.deltaTime * 360.0f;
	}
	
	
	public void Update()
	{
		Vector3 eulers = this.gameObject.transform.localEulerAngles;
		eulers.z += this.mDegreesPerFrame;
		this.gameObject.transform.localEulerAngles = eulers;
	}
}
