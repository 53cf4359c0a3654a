using UnityEngine;
using gotye;
/// <summary>
/// Chat panel: wires the clear, send, close and overlay-toggle buttons, and shows the player's own
/// line before sending it.
/// </summary>
public class ChatShow : GotyeMonoBehaviour {

    public GameObject cleanBtn;
    public GameObject sendBtn;
    public GameObject closeBtn;
    public UIInput inputText;
    public ChatLogin chatListen;
    public UITextList textList;

    public GameObject danmuBtn;

    public UILabel danmuLable;

    // Voice and image messages get a row each, which plays or opens its message when tapped.
    public UIGrid msgGrid;
    public GameObject msgItem;
    // Use this for initialization
    void Start () {
        UIEventListener.Get(cleanBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(sendBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(closeBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(danmuBtn).onClick = onButtonClickHandler;
        // Takes the ChatLogin from GamePlayUI, replacing any value assigned in the inspector.
        chatListen = GamePlayUI.Instance.gameObject.GetComponent<ChatLogin>();

    }

    private void onButtonClickHandler(GameObject button)
    {
        if (cleanBtn == button)
        {
            textList.Clear();
            AppContent.clearMessageCache();
            for (int i = msgGrid.transform.childCount - 1; i >= 0; i--)
            {
                NGUITools.Destroy(msgGrid.transform.GetChild(i).gameObject);
            }
        }
        else if (sendBtn == button)
        {
            OnSubmit();

        }
        else if (closeBtn ==button)
        {
            gameObject.SetActive(false);
        }
        else if(danmuBtn == button)
        {
            // The toggle's value is copied straight into mIsdanmuOpen; true means overlay
            // messages are shown.
            chatListen.mIsdanmuOpen = button.GetComponent<UIToggle>().value;
            ZMDebug.Log("evtevan chatListen.mIsdanmuOpen=" + chatListen.mIsdanmuOpen);
        }

    
    }
    public void OnSubmit()
    {
        if (textList != null)
        {
            // StripSymbols removes NGUI colour and markup codes so typed text cannot recolour the
            // list.
            string text = NGUIText.StripSymbols(inputText.value);
            if (!string.IsNullOrEmpty(text))
            {
                textList.scrollValue = 1;
                // The line is added locally at once; the server echo only goes to the overlay, not
                // to this list.
                textList.Add("[00FF00]" + SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerName + "[-]:" + text);
                inputText.value = string.Empty;
                inputText.isSelected = false;

                chatListen.sendTextMessage(text);
            }
        }
    }

    /// <summary>
    /// A row for a voice or image message, named "msg_dbId_type" as MsgItem.OnClick reads it; the
    /// message is cached for that lookup.
    /// </summary>
    public void AddMsgItem(GotyeMessage message, bool history)
    {
        if (message.Type != GotyeMessageType.Audio && message.Type != GotyeMessageType.Image)
        {
            return;
        }
        AppContent.toCacheMessage(message);
        GameObject row = NGUITools.AddChild(msgGrid.gameObject, msgItem);
        row.name = "msg_" + message.DbId + "_" + (int)message.Type;
        row.GetComponent<MsgItem>().setMsgObj(message, history);
        msgGrid.Reposition();
    }
	
}
