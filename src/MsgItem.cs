/*
 * One row in the chat panel's message grid. It shows a voice, image, user-data or text message,
 * and plays or opens that message when tapped. Each row registers as an API listener in Start and
 * unregisters in OnDestroy. Through onPlayStart and onPlayStop, all rows keep AppContent.playingID
 * equal to the DbId being played, or 0 when nothing plays. OnClick recovers the message from the
 * row's name through AppContent's cache, so a tap does nothing once the cache has been cleared.
 * The two setMsgObj overloads, one fed a message and one fed plain values, switch the label, icon
 * and texture widgets on or off by type.
 */
using UnityEngine;
using gotye;
using System;
using System.IO;

public class MsgItem : GotyeMonoBehaviour {

    public UILabel senderLabel;

    public UILabel textMsgLabel;

    public UILabel voiceSecondsLabel;

    public UISprite voiceMsgIcon;

    public UITexture imgMsg;
    // Use this for initialization
    void Start () 
    {
        GotyeAPI.GetInstance().AddListener(this);
    }

    void OnDestroy()
    {
        GotyeAPI.GetInstance().RemoveListener(this);
    }

	void Awake () {
	}
	
	void Update () {
	    
	}

    /// <summary>
    /// Every row is a listener, so each one writes the same shared value.
    /// </summary>
    public override void onPlayStop()
    {


        AppContent.playingID = 0;
    }

    public override void onPlayStart(GotyeStatusCode code, GotyeMessage message)
    {
        AppContent.playingID = message.DbId;
    }

    /// <summary>
    /// Splits the name at underscores, so a row named "msg_42_3" yields DbId 42 and type 3; the
    /// cached message's own Type then decides what happens.
    /// </summary>
    void OnClick()
    {
        string name = gameObject.name;
        string[] arr = name.Split('_');
        long dbID = long.Parse(arr[1]);
        int msgType = int.Parse(arr[2]);
        GotyeMessage message = AppContent.getMsgByID(dbID);
        if (message == null)
        {
            return;
        }
        Debug.Log("evtevan msg.Type=" + message.Type);
        if (message.Type == GotyeMessageType.Audio)
        {
            // While realtime voice plays, taps on voice rows are ignored.
            if (AppContent.isRealPlaying)
            {
                return;
            }

            // Tapping the row that is playing stops it. Tapping any other row stops the current
            // playback and plays this message. If the local file is missing, a download is
            // requested instead, and ChatLogin's onDownloadMediaInMessage plays it when it
            // arrives.
            if (File.Exists(message.Media.Path))
            {
                if (AppContent.playingID == message.DbId)
                {
                    
                     api.StopPlay();
                }
                else
                {
                    api.StopPlay();

                    api.PlayMessage(message);
                }
            }
            else
            {


                api.DownloadMediaInMessage(message);
            }
        }
        else
        {
            // Any message that is not audio is stored in AppContent.showImage, and the
            // ShowBigImage scene is loaded in place of the current one.
            AppContent.showImage = message;
            Application.LoadLevel("ShowBigImage");
        }
    }

    public void setMsgObj(GotyeMessage message, bool history)
    {
        senderLabel.text = message.Sender.Name;
        senderLabel.color = Color.white;
       
        if (message.Type == GotyeMessageType.Audio)
        {
            // Integer division by 1000 truncates the duration, and anything under one second shows
            // as 1. For example, 2500 shows 2" and 400 shows 1".
            int len = message.Media.Duration/1000;
            if (len < 1)
            {
                len = 1;
            }
            NGUITools.SetActive(voiceMsgIcon.gameObject, true);
            NGUITools.SetActive(textMsgLabel.gameObject, false);
            NGUITools.SetActive(imgMsg.gameObject, false);
            NGUITools.SetActive(voiceSecondsLabel.gameObject, true);
            voiceSecondsLabel.text = string.Empty + len +"\"";

        


        }
        else if (message.Type == GotyeMessageType.Image)
        {

            string img = message.Media.Path;
            api.Log(img);

            NGUITools.SetActive(voiceMsgIcon.gameObject, false);
            NGUITools.SetActive(textMsgLabel.gameObject, false);
            NGUITools.SetActive(imgMsg.gameObject, true);
            NGUITools.SetActive(voiceSecondsLabel.gameObject, false);
          
            // With no path the image widget stays on but keeps whatever texture it already had.
            if (img == null || img.Length <= 0)
            {
                return;
            }

             // If the file cannot be read, null comes back and the bundled room_icon texture is
             // shown instead.
             Texture2D t = AppContent.getTextureFromFile(img, 100, 100);
            if (t != null)
            {
                api.Log("texture");
                imgMsg.mainTexture = t;
            }
            else
            {

                imgMsg.mainTexture = Resources.Load("room_icon", typeof(Texture2D)) as Texture2D;
            }
            
        }
        else if (message.Type == GotyeMessageType.UserData)
        {
            NGUITools.SetActive(voiceMsgIcon.gameObject, false);
            NGUITools.SetActive(textMsgLabel.gameObject, true);
            NGUITools.SetActive(imgMsg.gameObject, false);
            NGUITools.SetActive(voiceSecondsLabel.gameObject, false);
            // A user-data row shows its media path as the text.
            textMsgLabel.text = message.Media.Path;
            textMsgLabel.color = Color.white;
        }
        else
        {
            NGUITools.SetActive(voiceMsgIcon.gameObject, false);
            NGUITools.SetActive(textMsgLabel.gameObject, true);
            NGUITools.SetActive(imgMsg.gameObject, false);
            NGUITools.SetActive(voiceSecondsLabel.gameObject, false);
            // Text longer than 20 characters is cut to its first 8 characters plus "...". A
            // 25-character text therefore shows 8 characters and the ellipsis, while 20 or fewer
            // show in full.
            if (message.Text.Length > 20)
            {
                textMsgLabel.text = message.Text.Substring(0,8) + "...";
            }
            else
            {
                textMsgLabel.text = message.Text;
            }
          
            textMsgLabel.color = Color.white;
        }
    }

    /// <summary>
    /// Value-based overload. It leaves the sender label untouched, loads images with the plain file
    /// read rather than the sized one, and shows voiceSeconds exactly as given.
    /// </summary>
    public void setMsgObj(string sender, string text, int type, string path, int voiceSeconds)
    {
        if (type == (int)GotyeMessageType.Audio)
        {

            NGUITools.SetActive(voiceMsgIcon.gameObject, true);
            NGUITools.SetActive(textMsgLabel.gameObject, false);
            NGUITools.SetActive(imgMsg.gameObject, false);
            NGUITools.SetActive(voiceSecondsLabel.gameObject, true);
            voiceSecondsLabel.text = string.Empty + voiceSeconds + "\"";
        }
        else if (type == (int)GotyeMessageType.Image)
        {


            NGUITools.SetActive(voiceMsgIcon.gameObject, false);
            NGUITools.SetActive(textMsgLabel.gameObject, false);
            NGUITools.SetActive(imgMsg.gameObject, true);
            NGUITools.SetActive(voiceSecondsLabel.gameObject, false);
            if (path == null || path.Length <= 0)
            {
                return;
            }
            Texture2D t = AppContent.getTextureFromFile( path);
            if (t != null)
            {
                imgMsg.mainTexture = t;
            }
            else
            {

                imgMsg.mainTexture = Resources.Load("room_icon", typeof(Texture2D)) as Texture2D;
            }

        }
        else
        {

            NGUITools.SetActive(voiceMsgIcon.gameObject, false);
            NGUITools.SetActive(textMsgLabel.gameObject, true);
            NGUITools.SetActive(imgMsg.gameObject, false);
            NGUITools.SetActive(voiceSecondsLabel.gameObject, false);
            textMsgLabel.text = text;
            textMsgLabel.color = Color.white;
        }
    }
  
}
