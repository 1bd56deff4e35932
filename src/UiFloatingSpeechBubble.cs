/*
 * Speech bubble tied to an entity. Initialize places it at the entity, sets the text, and raises
 * the backing by the entity's float-text height plus any offsets. Show and Hide toggle the object,
 * and Show works only while enabled. Setting Enabled to false also hides the bubble, and Reset
 * hides it and drops the entity.
 */
using UnityEngine;

public class UiFloatingSpeechBubble : MonoBehaviour {

    private const int MESSAGE_TEXT_PADDING = 20;

    public UILabel MessageLabel;
    public UI2DSprite Backing;

    private EntityBase mEntity;
    private bool mEnabled;

    public void Initialize(EntityBase entity, string message, float xPosOffset = 0f, float yPosOffset = 0f, bool enabled = true)
    {
        // A null or destroyed entity fails Unity's bool test and leaves every field unchanged,
        // including mEnabled.
        if (entity)
        {
            mEntity = entity;
            transform.position = mEntity.transform.position;
            MessageLabel.text = message;

            if (entity.IsOfType(EntityType.Camp))
            {
                // Camp entities get their bubble lowered by 640 units on top of any given offset.
                yPosOffset -= 640;
            }

            Backing.transform.localPosition = new Vector3(xPosOffset, mEntity.EntityDefinition.FloatTextHeight + yPosOffset);
            // The backing is 20 units wider than the label, e.g. a 180-wide label gives a 200-wide
            // backing.
            Backing.width = MessageLabel.width + MESSAGE_TEXT_PADDING; // to account for the padding around the message

            mEnabled = enabled;
        }
    }

    public void Reset()
    {
        Hide();
        // Keeps mEnabled, so a later Initialize without the flag argument still sets it from the
        // default of true.
        mEntity = null;
    }

    public void Show()
    {
        if (mEnabled && !gameObject.activeSelf)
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

    public void UpdatePosition(float x, float y)
    {
        transform.position = new Vector3(x, y);
    }

    public bool Enabled
    {
        get { return mEnabled; }
        set 
        {
            mEnabled = value;
            if (!mEnabled)
            {
                Hide();
            }
        }
    }
}
