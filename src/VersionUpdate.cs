/*
 * Opens the configured url when updatebtn is clicked; Start attaches the click handler, and Update
 * does nothing.
 */
using UnityEngine;

/// <summary>
/// 版本更新按钮
/// </summary>
public class VersionUpdate : MonoBehaviour {

    public GameObject updatebtn;
    
    /// <summary>
    /// 链接地址
    /// </summary>
    public string url;

	void Start () {
        UIEventListener.Get(updatebtn).onClick = onHandler;
	}

    private void onHandler(GameObject button)
    {
        Application.OpenURL(url);
    }
	
	
	void Update () {
	
	}
}
