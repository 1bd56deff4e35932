/*
 * Wraps a game-object pool in a component configured in the inspector. Awake builds the pool from
 * ObjectPrefab and the two sizes, and Update advances delayed releases each frame.
 */
using UnityEngine;
using System;

public class PrefabGameObjectPool : MonoBehaviour
{
    public GameObject
        ObjectPrefab;

    public int
        InitialPoolSize = 10;

    public int
        AllocationSize = 10;

    private GameObjectPool
        mObjectPool;

    public GameObject
        Fetch()
    {
        return mObjectPool.Fetch();
    }

    public T
        Fetch<T>()
        where T : MonoBehaviour
    {
        return mObjectPool.Fetch<T>();
    }

    public bool
        Release(
            GameObject go
        )
    {
        return mObjectPool.Release(go);
    }

    public void
        Release(
            GameObject go,
            float delay
        )
    {
        mObjectPool.Release(
            go,
            delay
        );
    }

    private void Awake()
    {
        // The initial objects are instantiated right here, so ObjectPrefab must be assigned before
        // Awake, and Fetch and Release need Awake to have run.
        mObjectPool = new GameObjectPool(
            new Func<GameObject>(InstantiateGameObjectPrefab),
            initialPoolSize: InitialPoolSize,
            allocationSize: AllocationSize
        );
    }

    private void Update()
    {
        mObjectPool.Update();
    }

    private GameObject InstantiateGameObjectPrefab()
    {
        GameObject go = GameObject.Instantiate(ObjectPrefab) as GameObject;

        // Parenting with worldPositionStays false keeps the prefab's local position, rotation and
        // scale under this object.
        go.transform.SetParent(
            gameObject.transform,
            false
        );

        return go;
    }
}
