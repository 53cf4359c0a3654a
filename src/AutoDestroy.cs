/*
 * Hides the object at start, shows it again after delay seconds, then destroys it once duration
 * seconds of active time have passed.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{

    public float delay;
    public float duration;

    void DelayFunc()
    {
        gameObject.SetActive( true );
    }

    void Start()
    {
        gameObject.SetActive( false );
        Invoke( "DelayFunc", delay );
    }

    void Update()
    {
        if( duration <= 0 )
        {
            Destroy( gameObject );
        }

        duration -= Time.deltaTime;
    }
}
