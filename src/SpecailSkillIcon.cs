/*
 * Controls the button for the hero's special skill. A click does nothing while the skill is
 * running; otherwise it uses a free use if one is left, or asks the player to pay diamonds, and
 * posts the use to the server. backUseSkill then charges diamonds when no free use remains, calls
 * mainHero.Yfs and starts a 180-second cooldown bar that Update drains. freeSkillLeftTimes works
 * out the free uses from which card the player owns.
 */
using UnityEngine;
using System.Collections;
using ZMTool;
using static GlobalDefine;
using LitJson;


public class SpecailSkillIcon : MonoBehaviour {
	
	public Collider button;
	public UILabel RestTimesLabel;
	public UISlider progressUI;
	private bool mPlayYFS = false;
	/// <summary>
	/// Time.time when the last accepted use started. Update measures the cooldown from this value.
	/// </summary>
	private float mCooldownTimer;
	
	// Use this for initialization
	void Start () {
		UIEventListener.Get(button.gameObject).onClick=onClickHandler;

        int freeChance = freeSkillLeftTimes();
        if (freeChance > 0)
        {
            RestTimesLabel.text = "剩余" + freeChance + "次";
            RestTimesLabel.gameObject.SetActive(true);
        }
        else
        {
            RestTimesLabel.gameObject.SetActive(false);
        }
	}
	
	// Update is called once per frame
	void Update () {
		if(mPlayYFS)
		{
			if ((Time.time-mCooldownTimer) <= 180f)
	        {
	            // The bar falls linearly from 1 to 0. For example, 45 seconds after a use it shows
	            // (180 - 45) / 180 = 0.75.
	            progressUI.value = ((mCooldownTimer + 180f) - Time.time) / 180f;
	        }
	        else
	        {
	            progressUI.value = 0;
	            mPlayYFS = false;
	        }
		}
	}
	
	void onClickHandler(GameObject button)
	{
		if(SingletonMonoBehaviour<FightController>.Instance.mainHero.m_IsYfsing)
			return;
			
		int cost = (int)(SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<GlobaConfTable>((uint)GlobalDefine.GlobaConfTable.GlobaConfTable_Attack)).m_Value;
		string msg = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("char_conf_yfs");
		msg = string.Format(msg, cost, 2);

        // The free path sends use_card_auth. The paid path first checks diamonds locally, and only
        // after the player confirms.
        if (freeSkillLeftTimes() > 0)
        {

            JsonData docJson = ServerManager.Hash(new object[2] { "use_card_auth", true });
            SingletonMonoBehaviour<ServerManager>.Instance.Post("/partner/useskill/", backUseSkill, docJson);

        }
        else
        {
            // 弹出道具充值界面
            GamePlayUI.Instance.ShowBuyConfirm(msg, delegate()
            {
                if (SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(eResourceType.Diamond, (ulong)cost))
                {
                    SingletonMonoBehaviour<ServerManager>.Instance.Post("/partner/useskill/", backUseSkill);
                }
                else
                {
                    GamePlayUI.Instance.showDialog(false, "钻石不够");
                }
            });
        }

        // The label updates at once, before any reply, so it still shows the count from before
        // this use.
        int freeChance = freeSkillLeftTimes();
        if (freeChance > 0)
        {
            RestTimesLabel.text = "剩余" + freeChance + "次";
            RestTimesLabel.gameObject.SetActive(true);
        }
        else
        {
            RestTimesLabel.gameObject.SetActive(false);
        }
	}
	
    void backUseSkill(JsonData datas)
    {
        if (datas != null && datas["result"].ToString() == "0")
        {
			int cost = (int)(SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<GlobaConfTable>((uint)GlobalDefine.GlobaConfTable.GlobaConfTable_Attack)).m_Value;

            // Diamonds are charged only when no free use is left. A free use instead raises
            // m_useSkillCount, which lowers freeSkillLeftTimes by one.
            if (freeSkillLeftTimes() <= 0)
                SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(eResourceType.Diamond, (ulong)cost, UmengStatistics.UmengOutUseShadowAttack);
            SingletonMonoBehaviour<FightController>.Instance.mainHero.Yfs();
            if (freeSkillLeftTimes() > 0)
                SingletonMonoBehaviour<PlayerData>.Instance.m_useSkillCount++;

            if (progressUI != null)
            {
                mPlayYFS = true;
                mCooldownTimer = Time.time;
            }
        }
    }

    int freeSkillLeftTimes()
    {
        int time = 0;
        // The best card owned wins: card3 gives 20, card2 gives 10 and card1 gives 5, minus
        // m_useSkillCount. For example, card2 with 4 uses made gives 6, and owning no card gives
        // 0.
        if (0 < SingletonMonoBehaviour<PlayerData>.Instance.card3_count)
        {
            time = 20 - SingletonMonoBehaviour<PlayerData>.Instance.m_useSkillCount;
        }
        else if (0 < SingletonMonoBehaviour<PlayerData>.Instance.card2_count)
        {
            time = 10 - SingletonMonoBehaviour<PlayerData>.Instance.m_useSkillCount;
        }
        else if (0 < SingletonMonoBehaviour<PlayerData>.Instance.card1_count)
        {
            time = 5 - SingletonMonoBehaviour<PlayerData>.Instance.m_useSkillCount;
        }

        return time;
    }

    IEnumerator startcd(float totaltime = 60)
    {
        float time = totaltime;
        while (time > 0)
        {
            progressUI.value = time / totaltime;
            time -= Time.deltaTime;
            yield return 0f;
        }
    }
}
