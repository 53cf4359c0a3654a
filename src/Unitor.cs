/*
 * Runs one battle unit that attacks the fight controller's current monster on a repeating timer.
 * Start finds the animator and skinned mesh, attaches a cloned shadow, optionally plays a spawn
 * effect with the model hidden, and the _Start coroutine later reveals the model and arms the
 * attack cycle. Update runs a small state machine kept in m_Stage: -1 waiting to enter, 0 charging
 * the attack interval, 1 waiting for a missile's fire moment, 2 asleep while
 * m_UnitInfo.m_SpirtValue is zero or less. Units without a positive bullet ID hit directly through
 * _Attack with a crit roll, and the others spawn a Missle through _MissleAttack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Unitor : MonoBehaviour
{
    /// <summary>
    /// 攻击特效
    /// </summary>
    public GameObject m_AttackVFXGO;

    // 动画状态机
    public Animator m_Animtor;

    /// <summary>
    /// Receives each missile spawned by _MissleAttack.
    /// </summary>
    private List<Missle> m_MissleList = new List<Missle>();

    [System.NonSerialized]
    public int m_StandIDX = -1;

    public UnitInfo m_UnitInfo;

    public Transform m_FireTF;

    /// <summary>
    /// 是否是主角
    /// </summary>
    public bool m_IsHoster;

    protected bool m_Start = false;

    /// <summary>
    /// Seconds after spawn before the unit may leave stage -1; it can also lengthen the intro in
    /// _Start.
    /// </summary>
    public float m_AttackDelay = 0f;

    /// <summary>
    /// -1 before entry, 0 charging, 1 missile wind-up, 2 asleep; Update reads and changes it every
    /// frame.
    /// </summary>
    protected int m_Stage = -1;

    private Transform m_ShadowTF;

    private SkinnedMeshRenderer mSkinnedMeshRenderer;

    private GameObject mFlyText;

    [System.NonSerialized]
    public bool m_IsApplySpawnVFX = true;

    // 攻击循环时间
    private float m_LoadTime = 0f;

    // 发射准备
    private float m_FireTime = 0f;

    /// <summary>
    /// While asleep, m_SleepLoadTime counts up and the sleep effect plays once it passes
    /// m_SleepEffectTime, a random 8 to 10 second threshold.
    /// </summary>
    protected float m_SleepLoadTime = 0f;

    protected float m_SleepEffectTime = 0f;

    /// <summary>
    /// 发射源位置
    /// </summary>
    private Vector3 firePosition
    {
        get
        {
            // The result is in the unit's parent space, which _MissleAttack uses as the missile's
            // localPosition under the fight container.
            if (null == m_FireTF) return transform.localPosition;
            return transform.parent.InverseTransformPoint(m_FireTF.position);
        }
    }

    protected void Start()
    {
        if (null == m_Animtor)
        {
            m_Animtor = GetComponentInChildren<Animator>();
        }

        if (null == mSkinnedMeshRenderer)
        {
            mSkinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        m_Start = true;
        // The shadow is cloned as a child and zeroed so it sits at the unit's origin and follows
        // it.
        m_ShadowTF = SingletonMonoBehaviour<ConfManager>.Instance.Clone<Transform>(SingletonMonoBehaviour<ConfManager>.Instance.m_ShadowPrefabGO, transform);
        m_ShadowTF.localPosition = Vector3.zero;
        m_ShadowTF.localRotation = Quaternion.identity;

        // 出场表演： 添加出生特效，援护等待一定时间出场
        if (m_IsApplySpawnVFX)
        {
            GameTools.PlayVfx(SingletonMonoBehaviour<ConfManager>.Instance.m_EffectSpwanPrefabGO, transform.position);
        }
        // With the spawn effect the model starts hidden and _Start shows it after 0.4 s; without
        // it the model is visible at once.
        m_Animtor.gameObject.SetActive(!m_IsApplySpawnVFX);
        StartCoroutine(_Start());
    }

    private IEnumerator _Start()
    {
        float delayShow = 0.4f;
        float elapsed = 0f;
        // Example: m_AttackDelay 1.5 gives a 1.5 s intro, while m_AttackDelay 0 gives the 0.4 s
        // minimum.
        float introTime = Mathf.Max(delayShow, m_AttackDelay);
        while (true)
        {
            elapsed += Time.deltaTime;
            // This arms stage 0 only if the model is already visible; a hidden model is armed by
            // the check below once it is shown.
            if (elapsed >= m_AttackDelay && -1 == m_Stage)
            {
                m_LoadTime = 0f;
                if (m_Animtor.gameObject.activeSelf) m_Stage = 0;
            }
            // 出场攻击
            if (elapsed >= delayShow)
            {
                m_Animtor.gameObject.SetActive(true);
                if (elapsed >= m_AttackDelay && -1 == m_Stage) m_Stage = 0;
            }
            // 出场攻击后相应特效
            if (elapsed >= introTime)
            {
                // Weapon trails start emitting only when the intro ends, and then the coroutine
                // exits.
                MeleeWeaponTrail[] trails = GetComponentsInChildren<MeleeWeaponTrail>();
                if (null != trails)
                {
                    System.Array.ForEach(trails, x => x.Emit = true);
                }
                break;
            }
            yield return null;
        }
    }

    protected virtual void Update()
    {
        // With no monster or a hidden model every timer pauses, because nothing below runs.
        if (null == SingletonMonoBehaviour<FightController>.Instance.monster || !m_Animtor.gameObject.activeSelf) return;
        {
            if (0 == m_Stage) // attack prepare
            {
                // An interval of zero or less keeps the unit charging forever without attacking.
                if (0f < m_UnitInfo.m_AtkInterval)
                {
                    // The buff is clamped so the rate never drops below 1; with speedRate 1.5 and
                    // m_AtkInterval 3 the interval becomes 2 s, and the attack animation also
                    // plays 1.5 times faster.
                    float speedRate = Mathf.Max(1f, 1f + GameMathf.Permillage(SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.PartnerSpeedRate)));                    
                    float interval = m_UnitInfo.m_AtkInterval / speedRate;
                    if (m_LoadTime >= interval)
                    {
                        // A positive bullet ID takes the missile path through stage 1; otherwise
                        // damage is dealt immediately.
                        if (0 < m_UnitInfo.m_BulletID)
                        {
                            if (null != m_Animtor)
                            {
                                m_Animtor.Play("attack");
                                m_Animtor.speed = speedRate;
                            }
                            m_FireTime = 0f;
                            m_Stage = 1;
                        }
                        else
                        {
                            _Attack();
                        }
                        // The charge restarts on both branches, and it does not grow during stage
                        // 1, so the next interval counts from the missile launch.
                        m_LoadTime = 0f;
                    }
                    else
                    {
                        m_LoadTime += Time.deltaTime;
                    }
                }
            }
            else if (1 == m_Stage) // missle fire
            {
                if (m_FireTime > m_UnitInfo.m_FireTime)
                {
                    m_Stage = 0;
                    _MissleAttack();
                }
                else
                {
                    m_FireTime += Time.deltaTime;
                }
            }
            else if (2 == m_Stage) // sleep forward
            {
                // Restored spirit wakes the unit straight into charging.
                if (0 < m_UnitInfo.m_SpirtValue)
                {
                    m_Stage = 0;
                    if (null != m_Animtor) m_Animtor.SetInteger("sleep", 0);
                }
                else
                {
                    float lastLoadTime = m_SleepLoadTime;
                    m_SleepLoadTime += Time.deltaTime;
                    // The effect fires once, on the frame the counter crosses the threshold, then
                    // a new threshold is drawn and the counter restarts.
                    if (lastLoadTime <= m_SleepEffectTime && m_SleepLoadTime > m_SleepEffectTime) 
                    {
                        GameTools.PlayVfx(SingletonMonoBehaviour<ConfManager>.Instance.m_EffectSleepPrefabGO, transform.position);
                        m_SleepEffectTime = Random.Range(8f, 10f);
                        m_SleepLoadTime = 0f;
                    }
                }
            }
            // This also applies in stage -1, so a unit with no spirit can fall asleep before it is
            // ever armed, and waking puts it in stage 0.
            if (2 != m_Stage)
            {
                if (0 >= m_UnitInfo.m_SpirtValue)
                {
                    if (null != m_Animtor) m_Animtor.SetInteger("sleep", 1);
                    m_SleepLoadTime = 0f;
                    m_SleepEffectTime = Random.Range(8f, 10f);
                    m_Stage = 2;
                }
            }
        }
    }

    /// <summary>
    /// Doubles the unit's scale for playTimer seconds, then restores it to one.
    /// </summary>
    IEnumerator _PlayCritalEffect(float playTimer = 2f)
    {
        transform.localScale = new Vector3(2f, 2f, 2f);
        yield return new WaitForSeconds(playTimer);
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// 攻击
    /// </summary>
    protected virtual void _Attack()
    {
        if (null == SingletonMonoBehaviour<FightController>.Instance.monster || !m_Animtor.gameObject.activeSelf) return;
        Vector3 dir = SingletonMonoBehaviour<FightController>.Instance.monster.attackWorldPos - transform.position;
        Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
        float vfxPlayTimer = GameTools.PlayVfx(m_AttackVFXGO, transform.position, rot);
        if (null != m_Animtor)
        {
            m_Animtor.Play("attack");
        }
        // Example: attackPower 100 with a crit rate of 2.5 gives 250; the double is truncated when
        // cast back to ulong.
        ulong hitValue = m_UnitInfo.attackPower;
        int critalValue = Calculator.CritalValue();
        float critalPermillage = GameMathf.Permillage(critalValue);
        double critalHitValue = hitValue;
        if (GameMathf.RandomOn(critalPermillage))
        {
            // An existing TweenScale is reused; otherwise Begin creates one that scales to 2x over
            // 2 s, and _TSComplete undoes the crit look when it finishes.
            TweenScale ts = GetComponent<TweenScale>();
            if (null == ts)
            {
                ts = TweenScale.Begin(gameObject, 2f, new Vector3(2f, 2f, 2f));
            }
            ts.ResetToBeginning();
            ts.PlayForward();
            ts.SetOnFinished(new EventDelegate.Callback(_TSComplete));
            if (null != ts)
            {
                ts.PlayForward();
            }
            critalHitValue *= Calculator.CritalRate();
            if (null != mSkinnedMeshRenderer)
            {
                mSkinnedMeshRenderer.material.SetColor("_color", new Color(1f, 0.5f, 0.5f));
            }
            // Only one crit text exists at a time; a crit during an active one reuses it.
            if (null == mFlyText)
            {
                mFlyText = Instantiate(Resources.Load<GameObject>("vfx/baoji")) as GameObject;
                if (null != mFlyText)
                {
                    mFlyText.transform.parent = transform;
                    mFlyText.transform.localPosition = new Vector3(0f, 1.2f, 0f);
                }
            }
        }
        // The attack effect's duration returned by PlayVfx is forwarded with the damage.
        SingletonMonoBehaviour<FightController>.Instance.monster.BeAttack((ulong)critalHitValue, false, vfxPlayTimer);
    }

    private void _TSComplete()
    {
        // Reverses every crit change made in _Attack: scale, tint and the crit text.
        transform.localScale = Vector3.one;
        if (null != mSkinnedMeshRenderer)
        {
            mSkinnedMeshRenderer.material.SetColor("_color", new Color(1f, 1f, 1f));
        }
        if (null != mFlyText)
        {
            Destroy(mFlyText);
            mFlyText = null;
        }
    }

    private void _MissleAttack()
    {
        GameTools.PlayVfx(m_AttackVFXGO, transform.position);
        // The prefab is looked up by Consts.MisslePath plus the bullet ID and parented to the
        // fight container.
        Missle missle = SingletonMonoBehaviour<ConfManager>.Instance.Clone<Missle>(Consts.MisslePath + m_UnitInfo.m_BulletID.ToString(), SingletonMonoBehaviour<FightController>.Instance.containerTF);
        missle.transform.localPosition = firePosition;
        // Aims at the monster's local position raised by a random 1.2 to 2.1 units.
        missle.m_TargetPos = SingletonMonoBehaviour<FightController>.Instance.monster.transform.localPosition + Vector3.up * Random.Range(1.2f, 2.1f);
        // Missiles carry plain attack power, so crits apply only to direct hits.
        missle.m_Damage = m_UnitInfo.attackPower;

        m_MissleList.Add(missle);
    }
}
