/*
 * Specializes the generic pool for game objects by tying pool membership to the active flag:
 * objects are switched off when created, on when fetched and off again when released. Delayed
 * releases are held as countdown entries, and they only reach the base pool when Update is called,
 * once per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameObjectPool : ObjectPool<GameObject>
{
    /// <summary>
    /// Helper to keep track of objects that should be reclaimed but with a timer.
    /// </summary>
    private class
        DeferredRemovalObject
    {
        public GameObject
            GameObject;

        public float
            Delay;

        public
            DeferredRemovalObject(
                GameObject go,
                float delay
            )
        {
            GameObject = go;
            Delay = delay;
        }
    }

    private List<DeferredRemovalObject>
        mDeferredReleaseList;

    public
        GameObjectPool(
            Func<GameObject> instantiationMethod,
            int initialPoolSize = 10,
            int allocationSize = 10
        )
        : base(
            instantiationMethod,
            initialPoolSize,
            allocationSize
        )
    {
        mDeferredReleaseList = new List<DeferredRemovalObject>();
    }

    public override GameObject Fetch()
    {
        GameObject go = base.Fetch();

        if( null != go )
        {
            go.SetActive(true);
        }

        return  go;
    }

    /// <summary>
    /// If the object has no T component, null is returned while the object stays fetched and
    /// active.
    /// </summary>
    public T Fetch<T>()
        where T : MonoBehaviour
    {
        GameObject go = Fetch();

        if( null != go )
        {
            T cmp = go.GetComponent<T>();

            return cmp;
        }

        return null;
    }

    public override bool Release(GameObject go)
    {
        // The object is deactivated even if the base pool rejects it and false is returned.
        go.SetActive(false);

        return base.Release(go);
    }

    public void Release(GameObject go, float delay)
    {
        mDeferredReleaseList.Add(
            new DeferredRemovalObject(
                go,
                delay
            )
        );
    }

    public void Update()
    {
        if( mDeferredReleaseList.Count > 0 )
        {
            // Walking backwards lets RemoveAt drop entries without skipping any. A delay of zero
            // or less is released on the next update.
            for( int i = mDeferredReleaseList.Count - 1; i >= 0; i-- )
            {
                DeferredRemovalObject removalObject = mDeferredReleaseList[i];

                removalObject.Delay -= Time.deltaTime;

                if( removalObject.Delay <= 0 )
                {
                    Release(removalObject.GameObject);
                    mDeferredReleaseList.RemoveAt(i);
                }
            }
        }
    }

    protected override void OnObjectCreated(GameObject obj)
    {
        base.OnObjectCreated(obj);

        // This runs from the base constructor, before mDeferredReleaseList is assigned, so it must
        // not use that list.
        obj.SetActive(false);
    }
}
