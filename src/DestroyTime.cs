using UnityEngine;

public class DestroyTime : MonoBehaviour
{
    public float fTime = 0.0f;

    // Use this for initialization
    void Start()
    {
        // fTime is the delay in seconds, and 0 destroys the object at the end of the current
        // frame.
        Destroy( gameObject, fTime );
    }
}
