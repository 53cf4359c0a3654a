/*
 * Timeout notice whose button loads the Welcome scene. When ifAutoDisappear is set, it destroys
 * itself one second after Start.
 */
using UnityEngine;

public class TimeOutPopup : MonoBehaviour 
{
    public GameObject Btn;
	public bool ifAutoDisappear=false;
	// Use this for initialization
	void Start ()
    {
       UIEventListener.Get(Btn).onClick = onclick;
	   if(ifAutoDisappear)
			Destroy(gameObject,1);
	}

    void onclick(GameObject btn)
    { 
        Application.LoadLevel("Welcome");
    }
}
