/*
 * Runs the seven-day login reward panel. Start finds the first day whose gift status is 0, loads
 * each day's reward from OpenServerTable rows 4 to 10, and makes only that day clickable, and only
 * once enough login days have passed. A click grants the reward, marks the day collected, posts
 * the claim, plays an effect on the day's icon and moves on to the next day.
 */
using System.Collections.Generic;
using static GlobalDefine;
using LitJson;
using UnityEngine;

public class SevenDayLogin : MonoBehaviour
{
    public GameObject CloseBtn;
    public GameObject PE_Collect;
    public List<UISprite> Icons;
    public List<UILabel> Names;
    public List<GameObject> Buttons;
    /// <summary>
    /// Index of the one claimable day. If all seven statuses are nonzero it stays 0.
    /// </summary>
    int collectDay;
    List<int> GiftValues = new List<int>();
    Color btnCol;
    // Use this for initialization
    void Start()
    {
        // A click on the panel itself closes it, just like the close button.
        UIEventListener.Get(gameObject).onClick = onClose;
        UIEventListener.Get(CloseBtn).onClick = onClose;
        Buttons.ForEach(x =>
        {
            UIEventListener.Get(x.gameObject).onClick = onBtnSelect;
        });
        btnCol = Buttons[0].GetComponent<UISprite>().color;
        GiftValues.Clear();

        for (int day = 0; day < 7; ++day)
        {
            ZMDebug.Log(day + ", collectDay:LoginGiftStatus" + collectDay + ":" + SingletonMonoBehaviour<PlayerData>.Instance.m_LoginGiftStatuList[day]);
            // The first zero status wins. For example, statuses 1, 1, 0, ... give collectDay 2.
            if (SingletonMonoBehaviour<PlayerData>.Instance.m_LoginGiftStatuList[day] == 0)
            {
                collectDay = day;
                break;
            }
            else
                collectDay = 0;
        }
        ZMDebug.Log("end, collectDay = " + collectDay);

        for (int i = 0; i < 7; ++i)
        {
            OpenServerTable openItem = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>((uint)(i + 4));
            int itemID = openItem.m_ItemInfoArray[0].m_Type;
            Icons[i].spriteName = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable>((uint)itemID).m_Icon;
            Names[i].text = openItem.m_ItemInfoArray[0].m_Name;
            GiftValues.Add((int)openItem.m_ItemInfoArray[0].m_Num);
            setButtonCondition(i);
        }
    }
    void setButtonCondition(int dayNum)
    {
        UISprite btnRect = Buttons[dayNum].GetComponent<UISprite>();
        // A day stays grey and unclickable if m_LoginDays does not reach it (day 2 needs
        // m_LoginDays of 3 or more), if it is already collected, or if it is not collectDay.
        // Collected days are hidden as well.
        if (SingletonMonoBehaviour<PlayerData>.Instance.m_LoginDays - 1 < dayNum || SingletonMonoBehaviour<PlayerData>.Instance.m_LoginGiftStatuList[dayNum] == 1 || collectDay != dayNum)
        {
            btnRect.color = new Color(0.5f, 0.5f, 0.5f);
            Buttons[dayNum].GetComponent<Collider>().enabled = false;
            if (SingletonMonoBehaviour<PlayerData>.Instance.m_LoginGiftStatuList[dayNum] == 1)
                Buttons[dayNum].SetActive(false);
        }
        else
        {
            Buttons[dayNum].SetActive(true);
            btnRect.color = btnCol;
            Buttons[dayNum].GetComponent<Collider>().enabled = true;
        }
    }

    void onClose(GameObject btn)
    {
        // Before the panel is destroyed, the top-left menu is asked to recheck its new-event and
        // new-stuff markers.
        GameObject.Find("TopLeft Menu").GetComponent<MenuController>().CheckNewEvent();
        SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().CheckNewStuff();
        Destroy(gameObject);
    }
    void onBtnSelect(GameObject btn)
    {
        int num = 0;
        // index is the table row, 4 plus the clicked button's position. The third button gives num
        // 2 and row 6.
        int index = 4;
        foreach (var item in Buttons)
        {
            if (item == btn)
            {
                index += num;
                break;
            }
            num++;
        }
        SingletonMonoBehaviour<PlayerData>.Instance.m_LoginGiftStatuList[num] = 1;
        int itemID = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>((uint)index).m_ItemInfoArray[0].m_Type;
        // The item id is cast directly to a resource type. The amount is the value GiftValues
        // cached in Start.
        SingletonMonoBehaviour<PlayerData>.Instance.AddResource((eResourceType)itemID, (ulong)GiftValues[num], UmengStatistics.UmengInEvent7DayLogin);
        if (itemID == (int)eResourceType.Coin)
            GamePlayUI.Instance.isRefreshCoin = true;
        GamePlayUI.Instance.RefreshResourcesDisplay();
        
        JsonData docJson = ServerManager.Hash(new object[] { "gift_no", index });
        ZMDebug.Log(docJson.ToJson());
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/opevent/login_reward_accept/", validateGift, docJson);

        var effect = Instantiate(SingletonMonoBehaviour<ConfManager>.Instance.m_EffectCompanionUpgradeGO) as GameObject;
        effect.transform.parent = Icons[num].transform;
        effect.transform.localScale = Icons[num].transform.localScale;
        effect.transform.localPosition = new Vector3(0, 40, 0);

        // Advancing collectDay and reapplying every button's state opens the next day once
        // m_LoginDays reaches it.
        collectDay++;
        for (int i = 0; i < 7; ++i)
        {
            setButtonCondition(i);
        }
    }

    void validateGift(JsonData backData)
    {
        if (backData != null && backData["result"].ToString() != "0")
        {
            ZMDebug.Log("result = " + backData["result"]);
        }
    }

}
