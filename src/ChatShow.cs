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
            // The toggle's value is copied straight into mIsdanmuClose; true means overlay
            // messages are shown.
            chatListen.mIsdanmuClose = button.GetComponent<UIToggle>().value;
            ZMDebug.Log("evtevan chatListen.mIsdanmuClose=" + chatListen.mIsdanmuClose);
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
	
}
