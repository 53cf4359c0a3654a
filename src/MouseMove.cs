using UnityEngine;

public class MouseMove : MonoBehaviour {
	private Vector3 _originalPos;
	[SerializeField]private float _sensitivity = 0.5f;
	// Use this for initialization
	void Start () {
		_originalPos = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 eventPos = Input.mousePosition;
		eventPos.x /= Screen.width;
		eventPos.y /= Screen.height;
		eventPos.x -= 0.5f;
		eventPos.y -= 0.5f;
		// Maps the pointer to -1..1 per axis, times sensitivity: at the right edge with 0.5, x
		// shifts by +0.5.
		eventPos *= 2.0f * _sensitivity;
		transform.position = _originalPos + eventPos;
	}
}
