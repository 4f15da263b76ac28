/*
 * Destroys every object whose 2D collider enters this object's trigger.
 */
using UnityEngine;

public class DestroyScript : MonoBehaviour
{
    void OnTriggerEnter2D( Collider2D other )
    {
        Destroy( other.gameObject );
    }
}
