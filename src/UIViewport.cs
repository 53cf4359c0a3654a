using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	/// <summary>
	/// The main camera used to draw the scene.
	/// </summary>
	public Camera sourceCamera;

	/// <summary>
	/// Target anchor --可以使用 Square 2D Sprite or an empty GameObj.
	/// </summary>
	public Transform topLeft;

	/// <summary>
	/// Target anchor -- 可以使用 Square 2D Sprite or an empty GameObj.
	/// </summary>
	public Transform bottomRight;

	/// <summary>
	/// Vertical size of the camera when the viewport is maximized.
	/// </summary>
	public float fullSize = 1f;

	// Cached for speed
	private Camera mCam;

	void Start()
	{
		mCam = camera;

		if (sourceCamera == null)
		{
			sourceCamera = Camera.main;
		}
	}

	void LateUpdate()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Viewport rect is normalized with y measured from the bottom, so the bottom-right
			// anchor gives y. Example: 1000x500 screen, tl (100,400), br (600,100) gives (0.1,
			// 0.2, 0.5, 0.6).
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
			// Shrinks the orthographic size with the rect height so the scale stays fixed.
			float realHeight = fullSize * rect.height;

			// Assign only on change.
			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != realHeight) mCam.orthographicSize = realHeight;
		}
	}
}
