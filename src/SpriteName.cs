/*
 * Stores an AssetPrefix string on its GameObject; Start is empty.
 */
using UnityEngine;

public class SpriteName : MonoBehaviour
{
    public string AssetPrefix = null;

    void Start()
    {

    }

}
