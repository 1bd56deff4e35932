/*
 * Forwards presses and releases on this object to the linked queue tile's OnUnqeue, subscribing
 * only while the behaviour is activated.
 */
using UnityEngine;
using TorviVia;

public class UiUnitTrainingRemoveQueueTile : ActivatedBehavior
{
    public UiUnitTrainingQueueTile QueueTile;

    override protected void OnActivated()
    {
        UIEventListener.Get(gameObject).onPress += OnButtonPressed;
    }

    override protected void OnDeactivated()
    {
        UIEventListener.Get(gameObject).onPress -= OnButtonPressed;
    }

    private void OnButtonPressed(GameObject go, bool isPressed)
    {
        QueueTile.OnUnqeue(isPressed);
    }
}
