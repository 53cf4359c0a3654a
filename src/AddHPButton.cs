/*
 * Clicking the attached widget asks the player to confirm spending the unit's awake cost. If the
 * AwakeSpell resource covers it, the unit is woken through the spirit logic; otherwise a shortage
 * dialog appears. unInfo must be set before any click, because the handler reads it.
 */
using UnityEngine;

public class AddHPButton : MonoBehaviour {
	UnitInfo _unInfo;


	public UnitInfo unInfo
		{ 
		get {
			return _unInfo;
				}
		set {
			_unInfo = value;
			}
		}

	// Use this for initialization
	void Start () {
		UIEventListener.Get(gameObject).onClick = onClickAddHPHandler;
	}
		
	void onClickAddHPHandler(GameObject button){
		ulong cost = (ulong)unInfo.m_AwakeCost;

		string costLabel = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("buy_awakespell_dailog");
		costLabel = string.Format (costLabel, cost);
		// The resource check runs only inside the confirm callback, so a shortage is reported
		// after the player confirms rather than before the dialog opens.
		GamePlayUI.Instance.ShowBuyConfirm (costLabel, () => {
			if (SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.AwakeSpell, cost)) {
				SingletonMonoBehaviour<PlayerData>.Instance.m_SpirtLogic.WakeUp(unInfo);
			} else {
				var labelStr = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("char_awakespell_ntenought");
				GamePlayUI.Instance.showDialog(false, labelStr, null, false, 0f);
			}
		});
	}
}
