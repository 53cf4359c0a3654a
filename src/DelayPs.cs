/*
 * Hides its GameObject on Start, then reactivates it after m_Delay seconds.
 */
using UnityEngine;

public class DelayPs : MonoBehaviour
{

    public float m_Delay;

    void DelayFunc()
    {
        gameObject.SetActive(true);
    }

    void Start()
    {
        gameObject.SetActive(false);
        Invoke("DelayFunc", m_Delay);
    }
}
