/*
 * Gives the attached camera a depth texture at start, but only if it had no depth mode set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Set();

	}
	
	void Set () {
		if(GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
			GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}
}
