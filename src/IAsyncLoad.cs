/*
 * Base component whose virtual Load, Progress and IsComplete report finished by default;
 * AsyncLoader gathers every instance and averages the Progress values.
 */
using UnityEngine;
using System.Collections;

public class IAsyncLoad : MonoBehaviour
{
    public virtual IEnumerator Load()
    {
        yield return 1;
    }
    public virtual float Progress()
    {
        return 1.0f;
    }
    public virtual bool IsComplete()
    {
        return true;
    }
}
