using UnityEngine;

/// <summary>
/// 弹窗基类: GamePlayUI.showPopup 把数据交给 initData, 子类从 _data 读取。
/// </summary>
public class SuperPopupViewer : MonoBehaviour {

	protected object _data;

	public virtual void initData(object data) {
		_data = data;
	}
}
