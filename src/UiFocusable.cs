/*
 * Base for focusable UI items. Focus and Unfocus only set IsFocused, and subclasses override them
 * to add visuals; the activation hooks do nothing.
 */
using UnityEngine;

public class UiFocusable : ActivatedBehavior
{
    public UiFocusable()
    {
    }

    public virtual void Focus()
    {
        IsFocused = true;
    }

    public virtual void Unfocus()
    {
        IsFocused = false;
    }

    protected override void OnActivated()
    {

    }

    protected override void OnDeactivated()
    {
    }

    public bool IsFocused { get; protected set; }
}
