/*
 * Shows the rewards of an exchange. CreateIcons walks a JSON array of item/count entries and
 * credits each one to the player. It refreshes the matching counter label and fills one pooled
 * MailContentIcon per entry with a sprite and count. The grid is relaid afterwards. OnTimeout
 * destroys the whole panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExchangeSuccessInfo : MonoBehaviour
{
    public Transform mIconRoot;
    public UILabel mInfoLabel;
    private string mIconPrefabName = "Prefabs/UI/MailContentIcon";

    /// <summary>
    /// Pool that persists across CreateIcons calls; only the first data.Count entries are shown
    /// after a call.
    /// </summary>
    private List<MailContentIcon> mIconList = new List<MailContentIcon>();

	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void ResetIcons()
    {
        for (int i = 0; i < mIconList.Count; ++i)
        {
            mIconList[i].gameObject.SetActive(false);
        }
    }

    public void CreateIcons(LitJson.JsonData data)
    {
        // Hides every pooled icon first, so icons left over from a longer earlier list don't stay
        // visible.
        ResetIcons();
        if (null != mIconRoot)
        {
            if (data.IsArray)
            {
                for (int i = 0; i < data.Count; ++i)
                {
                    LitJson.JsonData item = data[i];

                    // Each entry needs int fields item and count. The resource is credited before
                    // the labels below are refreshed, so they read the new totals.
                    SingletonMonoBehaviour<PlayerData>.Instance.AddResource((GlobalDefine.eResourceType)((int)item["item"]), (ulong)((int)item["count"]), GlobalDefine.UmengStatistics.UmengInGiftDiamond);

                    int fromType = (int)item["item"];

                    string spriteStr = string.Empty;

                    //1 药剂
                    //2 元宝
                    //3 仙丹
                    //4 金币
                    //5 勇气秘药
                    //6 胆气秘药
                    //7 能力秘药


                    if (fromType == 1)
                    {
                        spriteStr = "rongyuxiongzhang";
                        GamePlayUI.Instance.PotionCountLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell).ToString();
                    }
                    else if (fromType == 2)
                    {
                        GamePlayUI.Instance.DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
                        spriteStr = "diamond";
                    }
                    else if (fromType == 3)
                    {
                        GamePlayUI.Instance.revialCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.revialValue;
                        spriteStr = "renascence_icon";
                    }
                    else if (fromType == 4)
                    {
                        GamePlayUI.Instance.coinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
                        GamePlayUI.Instance.allCoinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
                        spriteStr = "coin";
                    }
                    else if (fromType == 7)
                    {
                        spriteStr = "shop_01";
                    }

                    MailContentIcon mci = null;
                    // Reuse by index: the pooled icon at i is reactivated, otherwise a new one is
                    // instantiated from the Resources prefab under mIconRoot and pooled.
                    if (i < mIconList.Count)
                    {
                        mci = mIconList[i];
                        mci.gameObject.SetActive(true);
                    }
                    else
                    {
                        GameObject go = NGUITools.AddChild(mIconRoot.gameObject, Resources.Load(mIconPrefabName) as GameObject);
                        mci = go.GetComponent<MailContentIcon>();
                        mIconList.Add(mci);
                    }
                    
                    mci.mIconSprite.spriteName = spriteStr;
                    mci.mCountLabel.text = ((int)item["count"]).ToString();
					// Called after the sprite name changes, so the sprite is sized to the new
					// image.
					mci.mIconSprite.MakePixelPerfect();
                }

            }

            // Repositioned once, after every icon is set, so the grid lays out the final set.
            UIGrid grid = mIconRoot.GetComponent<UIGrid>();
            if (null != grid)
            {
                grid.Reposition();
            }

        }

    }

    public void OnTimeout()
    {
        NGUITools.Destroy(this.gameObject);
    }
}
