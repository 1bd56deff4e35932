/*
 * Sets a sprite's fill amount to value / maximum, so 30 of 120 gives 0.25.
 */
using UnityEngine;

public class UiFillMeter : MonoBehaviour
{
    public UI2DSprite ForegroundSprite;

    public UiFillMeter()
    {
        
    }

    public void SetValue(float value, float maximum)
    {
        float ratio = value / maximum;
        ForegroundSprite.fillAmount = ratio;
    }
}
