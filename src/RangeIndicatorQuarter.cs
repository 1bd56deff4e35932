/*
 * Range indicator drawn as a quarter sprite that can face four directions. The inherited
 * RadiusSpriteRenderer serves up and down, and RadiusSpriteRendererHorizontal serves left and
 * right. Each SetDirection call activates one renderer, deactivates the other and mirrors the
 * active one by negating one scale axis. The tint overrides keep both renderers in step, so the
 * base class's dynamic updates colour whichever one is shown.
 */
using UnityEngine;

public class RangeIndicatorQuarter : RangeIndicator
{
    //Sprite Renderers
    public SpriteRenderer RadiusSpriteRendererHorizontal;

    //Public Functions
    public void SetDirectionLeft()
    {
		RadiusSpriteRendererHorizontal.gameObject.SetActive(true);
        // Left wants a positive x scale and right a negative one, and the sprite flips only when
        // the sign is wrong, so repeated calls leave the scale as it is; up and down do the same
        // with y.
        if (RadiusSpriteRendererHorizontal.gameObject.transform.localScale.x <= 0) 
        {
            FlipHorizontalSprite();
        }

        RadiusSpriteRenderer.gameObject.SetActive(false);
    }

    public void SetDirectionRight()
    {
		RadiusSpriteRendererHorizontal.gameObject.SetActive(true);
        if (RadiusSpriteRendererHorizontal.gameObject.transform.localScale.x >= 0) 
        {
            FlipHorizontalSprite();
        }

        RadiusSpriteRenderer.gameObject.SetActive(false);
    }

    public void SetDirectionUp()
    {
		RadiusSpriteRenderer.gameObject.SetActive(true);
        if (RadiusSpriteRenderer.gameObject.transform.localScale.y <= 0)
        {
            FlipVerticalSprite();
        }

        RadiusSpriteRendererHorizontal.gameObject.SetActive(false);
    }

    public void SetDirectionDown()
    {
		RadiusSpriteRenderer.gameObject.SetActive(true);
        if (RadiusSpriteRenderer.gameObject.transform.localScale.y >= 0)
        {
            FlipVerticalSprite();
        }

        RadiusSpriteRendererHorizontal.gameObject.SetActive(false);
    }

    //Private Functions
    private void FlipHorizontalSprite()
    {
        Vector3 scale = RadiusSpriteRendererHorizontal.gameObject.transform.localScale;
        scale.x = scale.x * -1f;

        RadiusSpriteRendererHorizontal.gameObject.transform.localScale = scale;
    }

    private void FlipVerticalSprite()
    {
        Vector3 scale = RadiusSpriteRenderer.gameObject.transform.localScale;
        scale.y = scale.y * -1f;

        RadiusSpriteRenderer.gameObject.transform.localScale = scale;
    }

    public override void SetTint(Color tint)
    {
        RadiusSpriteRenderer.color = tint;
        RadiusSpriteRendererHorizontal.color = tint;
    }

    public override void SetTintAlpha(float value)
    {
        // The colour is read from the vertical renderer, so the horizontal one takes its RGB as
        // well as the new alpha.
        Color colour = RadiusSpriteRenderer.color;
        colour.a = value;
        RadiusSpriteRenderer.color = colour;
        RadiusSpriteRendererHorizontal.color = colour;
    }
}
