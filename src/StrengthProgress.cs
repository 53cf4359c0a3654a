/*
 * Each frame, fills the slider with the main hero's spirit over HP. At zero spirit it shows the
 * sleep mask and syncs energy once; otherwise it hides the mask and refreshes a time label each
 * second.
 */
using UnityEngine;

public class StrengthProgress : MonoBehaviour {
    public AbilityItem mAbilityItem;
    public UnitStatus mUnitStatus;
    public UISlider mUISlider;
    public UILabel mUILabel;

	// 休眠蒙罩
	public GameObject mSleepMaskGO;
	/// <summary>
	/// Keeps the sleep branch from clearing the label and syncing energy again on every frame while
	/// spirit stays at zero or below.
	/// </summary>
	private bool alreadySlept;

    private float lastCheckTime = 0f;
    private float timeInterval = 1f;

    void Update()
    {
		RefreshValue ();
    }

    public void RefreshValue()
    {
        mUISlider.gameObject.SetActive(true);
		float value = SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_SpirtValue * 1.0f / SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_HP;
		mUISlider.value = value;

		float spirtValue = SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_SpirtValue;
		if (spirtValue <= 0) {
			if (!alreadySlept) {
				mUILabel.text = string.Empty;
				mSleepMaskGO.SetActive (true);
				SingletonMonoBehaviour<PlayerData>.Instance.m_SpirtLogic.SyncChararctorEnergy ();
				alreadySlept = true;
			} else { // 已经是昏睡状态，不需要再更新显示了
			}
		} else {
			// 1秒刷新
			if (Time.time - lastCheckTime >= timeInterval) {
				lastCheckTime = Time.time;
		
				if (alreadySlept) {
					alreadySlept = false;
				}
				mSleepMaskGO.SetActive (false);

				// Time left is spirit divided by m_SubHP, truncated to an int; for example, spirit
				// 90 with m_SubHP 3 gives 30.
				mUILabel.text = GameTools.Format2TimeStr ((int)(spirtValue / SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_SubHP));
			}
		}
	}
}
