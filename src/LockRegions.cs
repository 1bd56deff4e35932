/*
 * Holds scene references to western-region dirt and lock UI objects.
 */
using UnityEngine;

public class LockRegions : MonoBehaviour 
{
    public GameObject DirtNorthWest;
    public GameObject DirtSouthWest;

    public GameObject LockUiNorthWest;
    public GameObject LockUiSouthWest;
}
