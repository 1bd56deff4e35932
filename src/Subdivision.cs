/*
 * Holds a subdivision's width, height and origin, and toggles its GameObject active.
 */
using UnityEngine;

public class Subdivision : MonoBehaviour {

    public int Width;
    public int Height;

	void Start () {
	    
	}
    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
    public Vector2 Origin { get; set; }
}
