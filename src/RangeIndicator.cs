using UnityEngine;

/// <summary>
/// Range ring sprite, scaled to a radius and tinted by how close the nearest relevant thing is.
/// </summary>
public class RangeIndicator : MonoBehaviour
{
    //Sprite Renderers
    public SpriteRenderer RadiusSpriteRenderer;

    private float mFadeSqrDelta;
    /// <summary>
    /// Stays a reused field so its alpha can be changed each frame in place.
    /// </summary>
    private Color mWarningColour = new Color(1.0f, 0.92f, 0.016f, 1.0f);         // This field is only used in the dynamic update method so we don't needlessly allocate very frame
    public Color mFireWarningColour = new Color(1.0f, 0.8f, 0.016f, 0.6f);       // Public as RangeIndicatorQuarter needs to change its value

    private float mRadiusSqr = 8 * 8;
    private float mOuterFadeRadiusSqr = 8 * 8;

    private static float INDICATOR_SIZE_FACTOR = 0.975f;        // slight adjustment for up-ness

    public static Color ARMED_COLOR = new Color(1f, 1f, 1f, 0.6f);
    public static Color FIRE_ARMED_COLOR = new Color(0.61f, 0.77f, 1f, 0.6f);
    public static Color MIN_RANGE_COLOR = new Color(0.643f, 0.035f, 0.035f, 1f);

	public void Show()
	{
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
	}
	
	public void Hide()
	{
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
	}

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// All checks use squared distances. With radius 8 and a fade distance of 2, inner is 64, outer
    /// is 100 and the fade band is 36.
    /// </summary>
    public virtual void SetRadius(float radius, float parentSpriteScale = 1.0f)
    {
        mRadiusSqr = radius * radius;
        float outerRadius = radius + TuningVariables.Instance().GetVariableAsFloat("Radius Fade Distance");
        mOuterFadeRadiusSqr = outerRadius * outerRadius;
        mFadeSqrDelta = mOuterFadeRadiusSqr - mRadiusSqr;

        // Scale is the diameter shrunk by INDICATOR_SIZE_FACTOR and divided by the parent's sprite
        // scale: radius 8 with parent scale 1 gives 15.6.
        float scale = ((radius * 2) * INDICATOR_SIZE_FACTOR) / parentSpriteScale;
        gameObject.transform.localScale = new Vector3(scale, scale, 1f);
    }
    
    public virtual void SetTint(Color tint)
    {
        RadiusSpriteRenderer.color = tint;
    }

    public virtual void SetTintAlpha(float value)
    {
        Color colour = RadiusSpriteRenderer.color;
        colour.a = value;
        RadiusSpriteRenderer.color = colour;
    }

public void DynamicUpdateForGameplayAttraction(float nearestDistanceSqr)
{
    // Inside the radius the ring is fully tinted; in the fade band alpha falls linearly in squared
    // distance; beyond it the ring is hidden.
    if (nearestDistanceSqr <= mRadiusSqr)
    {
        // If we're inside the range, show green
        SetTint(Color.green);
        Show();
    }
    else if (mFadeSqrDelta > 0 && nearestDistanceSqr < mOuterFadeRadiusSqr)
    {
        // Because the distance is squared we can't lerp the scale value, so just make it an alpha value instead
        float a = 1f - ((nearestDistanceSqr - mRadiusSqr) / mFadeSqrDelta);
        mWarningColour.a = a;
        SetTint(mWarningColour);
        Show();
    }
    else
    {
        Hide();
    }
}
    
public void DynamicUpdateForGameplayTargeting(float nearestDistanceSqr)
{
    if (nearestDistanceSqr <= mRadiusSqr)
    {
        // If we're inside the range, show white
        SetTint(ARMED_COLOR);
        Show();
    }
    else if (mFadeSqrDelta > 0 && nearestDistanceSqr < mOuterFadeRadiusSqr)
    {
        // Because the distance is squared we can't lerp the scale value, so just make it an alpha value instead
        Color armedColour = RadiusSpriteRenderer.color;
        float alpha = ARMED_COLOR.a * (1f - ((nearestDistanceSqr - mRadiusSqr) / mFadeSqrDelta));        // Fade alpha from the ARMED alpha level down to 0
        armedColour.a = alpha;
        SetTint(armedColour);
        Show();
    }
    else
    {
        Hide();
    }
}

public void DynamicUpdateForMinimumRange(float nearestDistanceSqr)
{
    if (nearestDistanceSqr <= mRadiusSqr)
    {
        // If we're inside the range, show red
        SetTint(MIN_RANGE_COLOR);
        Show();
    }
    else if (mFadeSqrDelta > 0 && nearestDistanceSqr < mOuterFadeRadiusSqr)
    {
        // Because the distance is squared we can't lerp the scale value, so just make it an alpha value instead
        Color armedColour = RadiusSpriteRenderer.color;
        float alpha = MIN_RANGE_COLOR.a * (1f - ((nearestDistanceSqr - mRadiusSqr) / mFadeSqrDelta));        // Fade alpha from the MIN_RANGE alpha level down to 0
        armedColour.a = alpha;
        SetTint(armedColour);
        Show();
    }
    else
    {
        Hide();
    }
}

/// <summary>
/// The caller decides whether the target is in range; the squared distance only drives the fade.
/// </summary>
public void DynamicUpdateForGameplayFire(bool isInRange, float nearestDistanceSqr)
{
    if (isInRange)
    {
        // If we're inside the range, show the fire armed colour
        SetTint(FIRE_ARMED_COLOR);
        Show();
    }
    else if (mFadeSqrDelta > 0 && nearestDistanceSqr < mOuterFadeRadiusSqr)
    {
        mFireWarningColour.a = FIRE_ARMED_COLOR.a * (1f - ((nearestDistanceSqr - mRadiusSqr) / mFadeSqrDelta));     // Fade alpha from the Armed alpha level down to 0
        SetTint(mFireWarningColour);
        Show();
    }
    else
    {
        Hide();
    }
}
    
    public float SmallestRelevantDistanceSqr { get { return mRadiusSqr; } private set { } }
}
