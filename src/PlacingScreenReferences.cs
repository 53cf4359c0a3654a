using UnityEngine;

// To be tidy, this class assumes that the camera is always placed in the direction of the world Z axis.
// This means all the placing references have the same Z coordinate value.
public class PlacingScreenReferences : MonoBehaviour 
{
	public Camera cam;

	public Transform Ref_Left_1;
	public Transform Ref_Left_2; 
	public Transform Ref_Right_2;
	public Transform Ref_Right_1; 
	
	// Use this for initialization
	void Awake () 
	{
		float Screen_W = Screen.width;
		
		// Screen y and z are 0, so z is the camera's near position; with a perspective camera all
		// markers land on one plane only through this z.
		Ref_Left_1.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f, 0, 0));
		// Applying the nudge in localPosition means it is in the parent's units, not pixels.
		Ref_Left_1.localPosition = new Vector3(Ref_Left_1.localPosition.x + 10f, Ref_Left_1.localPosition.y, Ref_Left_1.localPosition.z);
		
		Ref_Left_2.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f*2, 0, 0));
		Ref_Right_2.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f*3 , 0 , 0));
		
		Ref_Right_1.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f*4, 0 , 0));
		Ref_Right_1.localPosition = new Vector3(Ref_Right_1.localPosition.x - 10f, Ref_Right_1.localPosition.y, Ref_Right_1.localPosition.z);
	}
	
	/// <summary>
	/// Repeats the Awake placement unchanged, so the markers are positioned again once Start runs.
	/// </summary>
	void Start()
	{
		float Screen_W = Screen.width;
		
		Ref_Left_1.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f, 0, 0));
		Ref_Left_1.localPosition = new Vector3(Ref_Left_1.localPosition.x + 10f, Ref_Left_1.localPosition.y, Ref_Left_1.localPosition.z);
		
		Ref_Left_2.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f*2, 0, 0));
		Ref_Right_2.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f*3 , 0 , 0));
		
		Ref_Right_1.position = cam.ScreenToWorldPoint(new Vector3(Screen_W/5f*4, 0 , 0));
		Ref_Right_1.localPosition = new Vector3(Ref_Right_1.localPosition.x - 10f, Ref_Right_1.localPosition.y, Ref_Right_1.localPosition.z);
	}
	
	
}
