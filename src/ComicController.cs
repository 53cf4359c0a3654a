/*
 * Plays the intro comic and then shows login or account creation. Start wires the buttons and
 * disables every comic tween. A tap hides the tap target and enables the tweens, and when a fake
 * comic is set it is hidden 20 s later with m_IfComicEnd set. OnPlayFinished shows the sprite
 * matching m_IfNewAccount and destroys m_UIRootGO.
 */
using UnityEngine;
using System.Collections;

public class ComicController : MonoBehaviour {

	public GameObject m_BtnCloseGO;	
	public GameObject m_UIRootGO;
    public GameObject m_TapStartGO;
    public GameObject m_FakeComicGO;

    public GameObject m_SpriteLoginGO;
    public GameObject m_SpriteCreateGO;


    // comics
    public TweenAlpha m_ComicTA;
    public TweenAlpha m_SpriteRendererTA;
    public TweenAlpha m_SubTitleTA;
    public TweenPosition m_ComicTP;
    public TweenPosition m_SubTitleTP;

    public bool m_IfNewAccount;
    public bool m_IfComicEnd;
	void Start ()
    {
		UIEventListener.Get(m_BtnCloseGO).onClick = OnPlayFinished;        //播放视频直接关闭即可
        UIEventListener.Get(m_TapStartGO).onClick = this.OnTapStart;       //一般漫画需要触摸屏幕开始播放

        m_SpriteLoginGO.SetActive(false);
        m_SpriteCreateGO.SetActive(false);

        StartCoroutine(_SetTweens(false));
	}

    void OnTapStart(GameObject btn)
    {
        m_TapStartGO.SetActive(false);
        StartCoroutine(_SetTweens(true));
    }

    public void OnPlayFinished (GameObject btn = null)
    {
        // The close button passes itself and ends at once; a call with no argument waits 2 s
        // first.
        float t = (btn == null) ? 2f : 0f;
        StartCoroutine(_Start(t));
	}

    IEnumerator _Start(float t)
    {
        yield return new WaitForSeconds(t); //登录界面仅等待2s
        m_SpriteLoginGO.SetActive(!m_IfNewAccount);
        m_SpriteCreateGO.SetActive(m_IfNewAccount);

        // m_IfComicEnd is set here only while the root still exists; a later call only switches
        // the sprites.
        if (null != m_UIRootGO)
        {
            NGUITools.Destroy(m_UIRootGO); //关闭动画，进入选择界面
            m_IfComicEnd = true;
        }
    }

    IEnumerator _SetTweens(bool ifStart)
    {
        m_ComicTA.enabled = ifStart;
        m_SpriteRendererTA.enabled = ifStart;
        m_SubTitleTA.enabled = ifStart;
        m_ComicTP.enabled = ifStart;
        m_SubTitleTP.enabled = ifStart;

        // With a fake comic in place, it is hidden 20 s after the tap starts the tweens.
        if (ifStart && null != m_FakeComicGO)
        {
            yield return new WaitForSeconds(20f);
            m_FakeComicGO.SetActive(false);
            m_IfComicEnd = true;
        }
    }
}
