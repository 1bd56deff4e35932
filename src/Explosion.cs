using UnityEngine;

public class Explosion : MonoBehaviour
{
    private const float RADIUS_UNMODIFIED = 2.0f;
    
    private SpriteState mSpriteState;
    
    // Use this for initialization
    void Start ()
    {
        mSpriteState = GetComponent<SpriteState>();
    }

    /// <summary>
    /// The prefab is sized for radius 2, so scale is radius / 2; radius 5 gives scale 2.5. Z stays
    /// 1 because the effect is flat.
    /// </summary>
    public void Explode(float radius = RADIUS_UNMODIFIED)
    {
        float scale = radius / 2.0f;
        gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);

        Animator[] animators = GetComponentsInChildren<Animator>();
        foreach (Animator animator in animators)
        {
            animator.SetTrigger("Explode");
        }
    }

    public void LateUpdate()
    {
        if(mSpriteState != null)
        {
            // this vfx's sprite state must update sprite combines
            // each frame if the animation changes it
            SpriteManager.Instance.SetupCombineMaterials(mSpriteState);
        }
    }
}
