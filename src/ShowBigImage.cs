using UnityEngine;

/// <summary>
/// 大图: the ShowBigImage scene shows AppContent.showImage's picture (the image row MsgItem opened)
/// and goes back to the Game scene on a tap or Escape.
/// </summary>
public class ShowBigImage : MonoBehaviour {

	public UITexture bigImage;

	void Start () {
		bigImage.mainTexture = AppContent.getTextureFromFile(AppContent.showImage.Media.Path);
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			OnClick();
		}
	}

	void OnClick () {
		Application.LoadLevel("Game");
	}
}
