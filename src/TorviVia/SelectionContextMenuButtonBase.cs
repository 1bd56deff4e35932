using UnityEngine;

namespace TorviVia
{
  /// <summary>
  /// Base for every context menu button. Presses are ignored unless mButtonEnabled is true, and
  /// only the IsAnimating setter changes it here.
  /// </summary>
  public class SelectionContextMenuButtonBase : MonoBehaviour
  {
    protected bool mIsShowing = false;
    protected bool mIsAnimating = false;
    protected bool mButtonEnabled = false;
    
    public bool IsAnimating
    {
      get { return mIsAnimating; }
      // Enabling is tied to animation: a button accepts presses only while it is not animating in
      // or out.
      set { mIsAnimating = value; mButtonEnabled = !mIsAnimating; }
    }        
    
    #region "virtual functions"
    public virtual void ClearEntityReferences() { }
    #endregion
    
    #region "virtual functions"
    // this function will be called if any values on the mother menu are changed that may require updates to the buttons
    public virtual void SetAnimXPosition(float xPos)
    { transform.localPosition = new Vector3(xPos, transform.localPosition.y, 0f); }
    public virtual void UpdateButton(SelectionContextMenu menu) {}
    /// <summary>
    /// Overrides call this only after their own checks pass, so the click sound plays only for
    /// presses that act.
    /// </summary>
    public virtual void OnButtonPressed() 
    {
      SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIButtonClick, null);
    }
    #endregion
    
  }
}
