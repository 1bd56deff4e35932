using UnityEngine;

public class LoadingSpinner : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {
        // Turns 1.5 degrees per frame, so the speed follows frame rate.
        transform.localRotation *= Quaternion.AngleAxis(1.5f, Vector3.back); // back is clockwise
    }
}
