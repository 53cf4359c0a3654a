/*
 * Push-to-talk button. Pressing starts recording to the current chat target from AppContent, and
 * releasing stops it. While recording, OnGUI draws a texture near the screen's centre. The stop
 * result is handled by ChatLogin's onStopTalk, which sends recordings that are not realtime.
 */
using UnityEngine;
using gotye;

public class VoiceSelector : MonoBehaviour {
    private GotyeAPI api;
    public Texture aTexture;
    bool isTalking;
	// Use this for initialization
	void Start () {
        api = GotyeAPI.GetInstance();
	}

    void OnDestroy()
    {
    }

    void Awaek()
    {

    }
    void Update()
    {

    }

    /// <summary>
    /// Only swaps sprite names after a click; recording itself is driven by OnPress.
    /// </summary>
    void OnClick()
    {
        GetComponent<UISprite>().spriteName = "chat_voice_down";
        GetComponent<UIButton>().normalSprite = "chat_voice";

    }
    void OnPress(bool isPress)
    {
     
        if (isPress)
        {
            Debug.Log("evtevan 开始录音");
            startTalk();
        }
        else
        {
            stopTalk();
            Debug.Log("evtevan 停止录音");
        }

      
    }
    void OnGUI()
    {
       
        if (isTalking)
        {
            
            // The square is a third of the screen width on each side, with its corner at one third
            // of the width and height. On a 1920x1080 screen it starts at (640, 360) and is
            // 640x640.
            GUI.DrawTexture(new Rect(Screen.width / 3, Screen.height/3,
                                     Screen.width / 3, Screen.width / 3), aTexture,
                              ScaleMode.ScaleToFit,
                                true, 1.0F);
        }
    }

    private void startTalk()
    {
        isTalking = true;
        // The target is chosen the same way as in ChatLogin's send methods: user, then room,
        // otherwise group.
        if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeUser)
        {

            Debug.Log("evtevan 私聊");
            api.StartTalk(AppContent.user,GotyeWhineMode.GotyeWhineModeDefault,false,60000);

        }
        else if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            Debug.Log("evtevan 聊天室");
            api.StartTalk(AppContent.room, GotyeWhineMode.GotyeWhineModeDefault, false, 60000);

        }
        else
        {
            Debug.Log("evtevan 群聊");
            api.StartTalk(AppContent.group, GotyeWhineMode.GotyeWhineModeDefault, false, 60000);

        }
    }
    private void stopTalk()
    {
        // Clearing the flag before StopTalk removes the overlay on the next OnGUI pass.
        isTalking = false;
        api.StopTalk();
    }
}
