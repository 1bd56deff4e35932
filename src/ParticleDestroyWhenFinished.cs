/*
 * Destroys its GameObject once every particle system found at Start has stopped; it checks the
 * object first, then its children. If none is found, the object is destroyed on the first Update.
 */
using UnityEngine;

public class ParticleDestroyWhenFinished : MonoBehaviour 
{
	private ParticleSystem[]	mParticleSystems ;

	// Use this for initialization
	void Start () 
	{
		mParticleSystems = gameObject.GetComponents<ParticleSystem>() ;
		if (mParticleSystems.Length == 0)
			mParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>() ;
	}
	
	// Update is called once per frame
	void Update () 
	{
		bool done = true ;
		foreach (ParticleSystem c in mParticleSystems)
		{
			if (!c.isStopped)
				done = false ;
		}

		if (done)
			Destroy(gameObject) ;
	}
}
