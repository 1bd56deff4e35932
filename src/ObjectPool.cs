/*
 * Recycles instances of T. Idle objects wait in a queue and fetched ones are tracked in a list.
 * When the queue runs dry, the pool creates more in batches through the supplied factory, and
 * subclasses can react to each new object in OnObjectCreated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ObjectPool<T>
{
    protected int mInitialPoolSize;
    protected int mAllocationSize;

    protected Queue<T> mObjects;
    protected List<T> mActiveObjects;

    protected Func<T> mInstantiationMethod;

    public ObjectPool(
        Func<T> instantiationMethod,
        int initialPoolSize = 10,
        int allocationSize = 10
    )
    {
        mInstantiationMethod = instantiationMethod;

        mInitialPoolSize = initialPoolSize;

        mAllocationSize = allocationSize;

        mObjects = new Queue<T>(mInitialPoolSize);

        mActiveObjects = new List<T>(mInitialPoolSize);

        IncreasePoolSize(mInitialPoolSize);
    }

    public virtual T Fetch()
    {
        T obj = default(T);

        if( mObjects.Count == 0 )
        {
            // The pool grows by mAllocationSize. With an allocation size of zero and an empty
            // queue, default(T) is returned.
            IncreasePoolSize(mAllocationSize);
        }

        if( mObjects.Count > 0 )
        {
            obj = mObjects.Dequeue();

            mActiveObjects.Add(obj);
        }

        return obj;
    }

    public virtual bool Release(T obj)
    {
        // Only objects currently handed out are accepted, so a second release or a foreign object
        // returns false.
        bool removed = mActiveObjects.Remove(obj);

        if( removed )
        {
            mObjects.Enqueue(obj);

            return true;
        }

        return false;
    }

    protected void IncreasePoolSize(int allocationSize)
    {
        for( int i = 0; i < allocationSize; ++i )
        {
            T obj = mInstantiationMethod();

            mObjects.Enqueue(obj);

            // This is also called from the constructor, before any subclass constructor body has
            // run.
            OnObjectCreated(obj);
        }
    }

    protected virtual void OnObjectCreated(T obj)
    {
    }
}
