/*
 * Animates a zipline that flies in carrying a chest and grants a random reward when the chest is
 * clicked free. _InitializingZiplinNChest tweens the zipline from m_ZiplinStartPos to
 * m_ZiplinAnimStartPos with the click collider off, while Update keeps the chest glued to it.
 * OnZiplinFlyFinished marks arrival, enabling the animator and collider, or, once
 * m_ZiplinFlyingAway is set, schedules destruction. A click frees the chest to rise and straighten
 * and sends the zipline back a second later; with no click within m_FlyTime the zipline leaves
 * with the chest still attached. OnChestFlyFinished then picks a weighted reward, reports it to
 * the server, spawns drop items and destroys the objects.
 */
using UnityEngine;
using System.Collections;

public class ZiplinController : MonoBehaviour
{
    /// <summary>
    /// Setting this in the inspector replays the fly-in once on the next frame.
    /// </summary>
    public bool m_Test = false;

    public Transform m_ZiplinTF;

    public Transform m_ChestTF;

    public Vector3 m_ZiplinStartPos;

    public Vector3 m_ZiplinAnimStartPos;

    public Vector3 m_ChestAnimStartPos;

    public TweenPosition m_ZiplinTP;

    public TweenPosition m_ChestTP;

    public TweenRotation m_ChestTR;

    public Animator m_ZiplinAnimator;

    public Animator m_ChestAnimator;

    /// <summary>
    /// Seconds after m_ShowTime that an unclicked, arrived zipline waits before leaving.
    /// </summary>
    public float m_FlyTime;

    private float m_ShowTime;
    
    /// <summary>
    /// Tells OnZiplinFlyFinished whether a finished tween was a departure, which destroys the
    /// object, or the arrival.
    /// </summary>
    private bool m_ZiplinFlyingAway = false;
    /// <summary>
    /// True while the chest follows the zipline; it goes false only in _ReleaseChest.
    /// </summary>
    private bool m_NotSeperate = true;
    /// <summary>
    /// True until the arrival tween ends; it blocks the timeout in Update.
    /// </summary>
    private bool m_ZiplinFlyingIn = true;

	void Start () 
    {
        UIEventListener.Get(m_ZiplinTF.gameObject).onClick = _OnClick;
        _InitializingZiplinNChest();
	}

    private void _InitializingZiplinNChest()
    {
        m_ZiplinTF.localPosition = m_ZiplinStartPos;
        m_ZiplinTP.ResetToBeginning();
        m_ZiplinTP.from = m_ZiplinStartPos;
        m_ZiplinTP.to = m_ZiplinAnimStartPos;
        m_ZiplinTP.duration = 1.5f;
        m_ZiplinTP.Play(true);
        m_ZiplinAnimator.enabled = false;
        // The collider stays off during the fly-in, so clicks count only after arrival.
        m_ZiplinTF.GetComponent<Collider>().enabled = false;
        m_ChestTF.localPosition = m_ZiplinTF.localPosition;
        m_ChestTP.ResetToBeginning();
        m_ChestTP.from = m_ChestAnimStartPos;
        m_ChestTP.Play(false);
        m_ChestTR.Play(false);
        m_ChestAnimator.enabled = false;

        m_ZiplinFlyingIn = true;
        m_NotSeperate = true;
        // The timeout in Update is measured from here.
        m_ShowTime = Time.time;
    }
	
	void Update () 
    {
        if (m_NotSeperate)
        {
            // The chest copies the zipline's position each frame and eases toward its rotation at
            // ten times deltaTime.
            m_ChestTF.localPosition = new Vector3(m_ZiplinTF.localPosition.x, m_ZiplinTF.localPosition.y, m_ZiplinTF.localPosition.z);
            m_ChestTF.rotation = Quaternion.Slerp(m_ChestTF.rotation, m_ZiplinTF.rotation, Time.deltaTime * 10f);
            // This check stays true on later frames because m_NotSeperate remains set, so
            // _ReleaseZiplin runs again each frame.
            if (!m_ZiplinFlyingIn && Time.time > m_ShowTime + m_FlyTime)
            {
                m_ZiplinFlyingAway = true;
                _ReleaseZiplin();
            }
        }
        if (m_Test)
        {
            _FlyZiplin();
            m_Test = false;
            m_ShowTime = Time.time;
        }
	}

    private void _FlyZiplin()
    {
        _InitializingZiplinNChest();
        m_ZiplinAnimator.enabled = true;
    }

    private void _OnClick(GameObject btn)
    {
        // Only the first click acts, since _ReleaseChest clears m_NotSeperate.
        if (m_NotSeperate)
        {
            m_ZiplinFlyingAway = true;
            _ReleaseChest();
            StartCoroutine(_ReleaseZiplinInSeconds(1f));
        }
    }

    private IEnumerator _ReleaseZiplinInSeconds(float sec)
    {
        yield return new WaitForSeconds(sec);
        _ReleaseZiplin();
    }

    private void _ReleaseChest()
    {
        m_NotSeperate = false;
        // Reparenting to the effect container stops the chest from moving with the zipline.
        m_ChestTF.parent = SingletonMonoBehaviour<FightController>.Instance.effectContainerTF;
        m_ChestTP.from = m_ChestTF.localPosition;
        m_ChestTP.to = new Vector3(m_ChestTF.localPosition.x, 20f, m_ChestTF.localPosition.z);
        m_ChestTP.Play(true);
        // Rotation is reset only when the yaw is more than 45 degrees from zero; a yaw of 30 or
        // 330 is left as is.
        if (45f < m_ChestTF.localEulerAngles.y && 315f > m_ChestTF.localEulerAngles.y)
        {
            m_ChestTR.from = m_ChestTF.localEulerAngles;
            m_ChestTR.to = new Vector3(0f, 0f, 0f);
            m_ChestTR.Play(true);
        }
        Destroy(gameObject, 5f);
    }

    private void _ReleaseZiplin()
    {
        m_ZiplinAnimator.enabled = false;
        m_ZiplinTP.from = m_ZiplinTF.localPosition;
        m_ZiplinTP.to = m_ZiplinStartPos;
        // Departing with the chest takes 3 s; departing empty after separation takes 2 s.
        if (m_NotSeperate)
        {
            m_ZiplinTP.duration = 3f;
        }
        else
        {
            m_ZiplinTP.duration = 2f;
        }
        m_ZiplinTP.Play(true);
    }

    public void OnZiplinFlyFinished()
    {
        if (m_ZiplinFlyingAway)
        {
            Destroy(gameObject, 7f);
        }
        else
        {
            m_ZiplinAnimator.enabled = true;
            m_ZiplinTF.GetComponent<Collider>().enabled = true;
            m_ZiplinFlyingIn = false;
            m_ZiplinTP.ResetToBeginning();
            m_ZiplinTP.Play(false);
        }
    }

    public void OnChestFlyFinished()
    {
        // Only a freed chest triggers the reward; the chest is destroyed after 2 s and the whole
        // controller after 7 s.
        if (!m_NotSeperate)
        {
            m_ChestAnimator.enabled = true;
            _GameplayEvent();
            Destroy(gameObject, 7f);
            Destroy(m_ChestTF.gameObject, 2f);
        }
    }

    // 以下为游戏内奖励实现
    private void _GameplayEvent()
    {
        int power = 0;
        // Cumulative weights: EventsTable powers 10, 20, 30, 40 give 0, 10, 30, 60, 100, so a roll
        // from 0 to 99 of 25 selects event 2.
        int[] ceilPowers = new int[5]; ceilPowers[0] = 0;
        for (int i = 1; i < 5; ++i)
        {
            power = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EventsTable>((uint)i).m_Power;
            ceilPowers[i] = power + ceilPowers[i-1];
        }
        // The integer Random.Range excludes the max; if all weights are zero it returns 0, no
        // interval matches, and eventType stays 0.
        int randomValue = Random.Range(ceilPowers[0], ceilPowers[4]);
        int eventType = 0;
        for (int i = 1; i < 5; ++i)
        {
            if (randomValue >= ceilPowers[i - 1] && randomValue < ceilPowers[i]) { eventType = i; break; }
        }
        ulong topValue = 0ul;
        ulong totalValue = 0ul;
        if (eventType == 1)
        {
            // Gold reward: the table value times the current level's m_MonsterCoins.
            randomValue = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EventsTable>((uint)eventType).m_Value;
            topValue = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID).m_MonsterCoins;
            totalValue = (ulong)randomValue * topValue;
            Debug.Log("eventType " + eventType + ", drop gold 1 ");
            SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(totalValue);
        }
        else if (eventType == 2)
        {
            // Diamond reward: the table value is the amount itself.
            totalValue = (ulong)SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EventsTable>((uint)eventType).m_Value;
            SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond, totalValue, GlobalDefine.UmengStatistics.UmengInAirshipDrop);
            Debug.Log("eventType " + eventType + ", drop diamond 1 ");
        }
        else if (eventType == 3)
        {
            randomValue = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EventsTable>((uint)eventType).m_Value;
            topValue = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID).m_MonsterCoins;
            totalValue = (ulong)randomValue * topValue;
            Debug.Log("eventType " + eventType + ", drop gold 2 ");
            SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(totalValue);
        }
        else if (eventType == 4)
        {
            totalValue = (ulong)SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EventsTable>((uint)eventType).m_Value;
            SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond, totalValue, GlobalDefine.UmengStatistics.UmengInAirshipDrop);
            Debug.Log("eventType " + eventType + ", drop diamond 2");
        }
        else if (eventType == 5)
        {
            randomValue = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EventsTable>((uint)eventType).m_Value;
            topValue = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID).m_MonsterCoins;
            totalValue = (ulong)randomValue * topValue;
            Debug.Log("eventType " + eventType + ", drop gold 3");
            SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(totalValue);
        }
        else if (eventType == 6)
        {
            totalValue = (ulong)SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EventsTable>((uint)eventType).m_Value;
            SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond, totalValue, GlobalDefine.UmengStatistics.UmengInAirshipDrop);
            Debug.Log("eventType " + eventType + ", drop diamond 3");
        }
        else
        {
            Debug.Log("Warning: No ziplin event found!");
        }
        
        // Reports the chosen type and amount to the server; _ValidateEvent only logs a non-zero
        // result.
        LitJson.JsonData rewardData = ServerManager.Hash(new object[] { "reward_type", eventType, "add_value", totalValue });
        Debug.Log(rewardData.ToJson());

        SingletonMonoBehaviour<ServerManager>.Instance.Post("/reward/random_reward/", _ValidateEvent, rewardData, true);

        Vector3 dropPt = new Vector3(m_ChestTF.localPosition.x, m_ChestTF.localPosition.y - 40f, m_ChestTF.localPosition.z);

        // Gold events spawn ten coin items passing topValue; every other event spawns one diamond
        // per unit of totalValue, so event 0 spawns nothing.
        if (eventType == 1 || eventType == 3 || eventType == 5)
        {
            for (int i = 0; i < 10; ++i)
            {
                CoinDropItem.Create(topValue, dropPt);
            }
        }
        else
        {
            int iCount = (int)totalValue;
            for (int i = 0; i < iCount; ++i)
            {
                StartCoroutine(_CollectDiamond(CoinDropItem.CreateDiamond(topValue, dropPt).transform));
            }
        }

        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalChests, 1ul);

        // Hands the outcome to the gameplay UI with a 2 s display time.
        StartCoroutine(GamePlayUI.Instance.ZiplinEventControl(eventType, totalValue, 2f));
    }

    private void _ValidateEvent(LitJson.JsonData data)
    {
        if (null != data)
        {
            if (!data["result"].ToString().Equals("0"))
            {
                Debug.Log("result = " + data["result"]);
            }
        }
    }

    private IEnumerator _CollectDiamond(Transform tf)
    {
        yield return new WaitForSeconds(2.4f);
        GameObject go = Instantiate(SingletonMonoBehaviour<ConfManager>.Instance.m_EffectDiamondDisappearGO) as GameObject;
        // Parenting to the diamond, matching its scale and zeroing the position puts the effect on
        // the diamond; moving it to the effect container afterwards keeps that world position so
        // it outlives the diamond.
        go.transform.parent = tf;
        go.transform.localScale = tf.localScale;
        go.transform.localPosition = Vector3.zero;
        go.transform.parent = SingletonMonoBehaviour<FightController>.Instance.effectContainerTF;
        Destroy(go, 2f);
    }
}
