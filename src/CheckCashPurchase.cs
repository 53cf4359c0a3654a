/*
 * Drives a button that opens the cumulative-purchase bonus popup and flags bonuses that can be
 * claimed. Start reads three spending thresholds from OpenServerTable rows 1 to 3 and checks once,
 * Update checks again at a fixed frame interval, and a click opens the popup and hands it the
 * thresholds.
 */
using static GlobalDefine;
using LitJson;
using System.Security.Cryptography;
using UnityEngine;

public class CheckCashPurchase : MonoBehaviour {
    public GameObject NewBonusAvailibleSign;
    int PruchaseStandard1;
    int PruchaseStandard2;
    int PruchaseStandard3;
    /// <summary>
    /// Frame countdown. Update counts it from 311 down to 0 and checks on the next frame, so there
    /// is one check every 312 frames.
    /// </summary>
    int checkInterval = 311;
	// Use this for initialization
	void Start () {
        UIEventListener.Get(gameObject).onClick = onClick;
        NewBonusAvailibleSign.SetActive(false);
        PruchaseStandard1 = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>(1).m_Condition;
        PruchaseStandard2 = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>(2).m_Condition;
        PruchaseStandard3 = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>(3).m_Condition;
        checkPurchaseSum();
    }
	
	// Update is called once per frame
	void Update () {
        if (checkInterval > 0)
            checkInterval--;
        else
        {
            checkInterval = 311;
            checkPurchaseSum();
        }
	}

    void checkPurchaseSum()
    {
        // The sign turns on when any uncollected bonus has its threshold met. For example,
        // SpentCash 100 with thresholds 50, 200 and 500 and bonus 1 uncollected turns it on. Only
        // a click turns it off.
        if ((!SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[0] && SingletonMonoBehaviour<PlayerData>.Instance.SpentCash>=PruchaseStandard1) ||
            (!SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[1] && SingletonMonoBehaviour<PlayerData>.Instance.SpentCash>=PruchaseStandard2) ||
            (!SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[2] && SingletonMonoBehaviour<PlayerData>.Instance.SpentCash>=PruchaseStandard3))
            NewBonusAvailibleSign.SetActive(true);
        // Once all three bonuses are collected the whole button hides itself, and an inactive
        // object gets no more Update calls.
        if (SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[0] && SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[1] && SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[2])
            gameObject.SetActive(false);
    }

    void onClick(GameObject btn)
    {
        SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
        GameObject gameObj = GamePlayUI.Instance.showPopup("shouchong");
        PurchaseBonus purchaseBonus = gameObj.GetComponent<PurchaseBonus>();
        // Clearing first keeps the list at exactly three entries, because PurchaseBonus.Start
        // reads them by index 0 to 2.
        purchaseBonus.PruchaseStandards.Clear();
        purchaseBonus.PruchaseStandards.Add(PruchaseStandard1);
        purchaseBonus.PruchaseStandards.Add(PruchaseStandard2);
        purchaseBonus.PruchaseStandards.Add(PruchaseStandard3);
        NewBonusAvailibleSign.SetActive(false);
    }
}
