/*
 * Shows a unit's status with one of three marker objects and, when clicked, moves the unit between
 * in-battle and waiting through PlayerData, firing onStaus after every status change.
 */
using UnityEngine;
using System.Collections;

public class UnitStatus : MonoBehaviour
{
    public delegate void StatusDelegate(int sta);
    public StatusDelegate onStaus;

    /// <summary>
    /// Markers by index: 0 offline, 1 in battle, 2 any other status; the array needs at least three
    /// entries.
    /// </summary>
    public GameObject[] m_StatusSignGOArray;
    [System.NonSerialized]
    public GameObject m_WarningGO;

    //customed data
    private int m_Status = (int)GlobalDefine.eUnitStatus.EUS_INBATTLE;//0offline1inbattle2wait
    [System.NonSerialized]
    public UnitInfo m_UnitInfo;

    void Start()
    {
        UIEventListener.Get(gameObject).onClick = _OnClickHandler;

        // Reassigning the current value runs the setter once, so markers, collider and onStaus
        // match the starting status.
        status = status;
    }

    public int status
    {
        get
        {
            return m_Status;
        }
        set
        {
            // All markers are hidden first so only the chosen one shows; offline also disables the
            // collider, so an offline unit ignores clicks.
            System.Array.ForEach(m_StatusSignGOArray, x => { x.SetActive(false); });
            m_Status = value;
            if (m_Status == (int)GlobalDefine.eUnitStatus.EUS_OFFLINE)
            {
                m_StatusSignGOArray[0].gameObject.SetActive(true);
                GetComponent<Collider>().enabled = false;
            }
            else if (m_Status == (int)GlobalDefine.eUnitStatus.EUS_INBATTLE)
            {
                m_StatusSignGOArray[1].gameObject.SetActive(true);
                GetComponent<Collider>().enabled = true;
            }
            else
            {
                m_StatusSignGOArray[2].gameObject.SetActive(true);
                GetComponent<Collider>().enabled = true;
            }
            if (onStaus != null)
            {
                onStaus(m_Status);
            }
        }
    }

    private void _OnClickHandler(GameObject go)
    {
        GamePlayUI.Instance.RegisterLastTap(false);
        //PvE 主角不能离线
        if (m_UnitInfo.m_TypeID == (int)GlobalDefine.eHeroType.EHT_HOST)
        {
            return;
        }
        //PvP 主角不能离线
        if (m_UnitInfo.m_TypeID == (int)GlobalDefine.eHeroType.EHT_PVP_ENTRY && SingletonMonoBehaviour<PlayerData>.Instance.CheckUnitorStatus((int)GlobalDefine.eHeroType.EHT_PVP_ENTRY) == 1)
        {
            return;
        }
        // Leaving battle sets status before PlayerData is updated, so onStaus listeners run first;
        // joining battle below does the reverse.
        if (status == (int)GlobalDefine.eUnitStatus.EUS_INBATTLE)
        {
            status = (int)GlobalDefine.eUnitStatus.EUS_WAIT;
            //该单位离线
            SingletonMonoBehaviour<PlayerData>.Instance.SetHeroInBattle(m_UnitInfo.m_TypeID, false);
        }
        else if (status == (int)GlobalDefine.eUnitStatus.EUS_WAIT && !m_UnitInfo.m_NeedRecoveFull)
        {
            // A waiting unit joins only while fewer heroes are in battle than there are
            // formations: with 4 formations and 4 heroes in battle, the warning shows instead.
            bool canSwitch = SingletonMonoBehaviour<PlayerData>.Instance.heroInBattleCount < SingletonMonoBehaviour<FightController>.Instance.formations.Length;
            // Cancels a pending hide so that a warning shown again stays up a full three seconds.
            StopCoroutine("_Close");
            if (canSwitch)
            {
                //该单位出战
                SingletonMonoBehaviour<PlayerData>.Instance.SetHeroInBattle(m_UnitInfo.m_TypeID, true);
                status = (int)GlobalDefine.eUnitStatus.EUS_INBATTLE;
                m_WarningGO.SetActive(false);
            }
            else
            {
                m_WarningGO.SetActive(true);
                StartCoroutine("_Close", m_WarningGO);
            }
        }
    }
    /// <summary>
    /// Started by name so that StopCoroutine("_Close") can cancel it.
    /// </summary>
    IEnumerator _Close(GameObject go)
    {
        yield return new WaitForSeconds(3f);
        go.SetActive(false);
    }
}
