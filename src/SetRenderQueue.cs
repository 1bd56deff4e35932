/*
 * Gives this object's renderer, or else its particle system's renderer, a private material copy
 * with renderQueue set, and destroys that copy when the object is destroyed.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
	//VARIABLES
	public int renderQueue = 3000;
	private Material mMat;

	//called from unity
	private void Start()
	{
		Renderer mRdr = renderer;
		if(mRdr == null)
		{
			ParticleSystem psSys = gameObject.GetComponent<ParticleSystem>();
			if(psSys != null)
			{
				mRdr = psSys.renderer;
			}
		}

		if (mRdr != null)
		{
			mMat = new Material(mRdr.sharedMaterial);
			mMat.renderQueue = renderQueue;
			mRdr.material = mMat;
		}
	}
	
	void OnDestroy()
	{
		if(mMat != null)
		{
			Destroy(mMat);
		}
	}
}
