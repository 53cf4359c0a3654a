using UnityEngine;
using System.Collections;

public class LoadingController : MonoBehaviour {
	
	public Transform mLoadRoot;
	
	public int mReferenceCount;
	
	// Use this for initialization
	void Start () {
		
		if(null != mLoadRoot)
			mLoadRoot.gameObject.SetActive(false);
		
		// The ring stays hidden for the first second, so loads that remove this object sooner
		// never display it.
		StartCoroutine(ShowLoadingRing(1f));
	}
	
	IEnumerator ShowLoadingRing(float waitTimer)
	{
		yield return new WaitForSeconds( waitTimer );
		
		if(null != mLoadRoot)
			mLoadRoot.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
