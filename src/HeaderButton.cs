/*
 * Opens the study-retire screen under the given area on a click, and ignores clicks while that
 * instance still exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 学習中断画面を開くヘッダーのボタン
/// </summary>
public class HeaderButton : MonoBehaviour, IPointerClickHandler
{
	//prefab
	public GameObject envisionStudyRetirePrefab;
	private GameObject envisionStudyRetireObj;

	/// <summary>
	/// 学習中断画面の表示先
	/// </summary>
	public GameObject envisionStudyRetireArea;

	/// <summary>
	/// クリック判定とボタンクリック時のイベント
	/// </summary>
	/// <param name="pointerData"></param>
	public void OnPointerClick(PointerEventData pointerData)
	{
		// A destroyed instance compares equal to null, so the screen can be opened again after it
		// closes.
		if(envisionStudyRetireObj != null)
        {
			return;
        }
		envisionStudyRetireObj = UnityEngine.Object.Instantiate(envisionStudyRetirePrefab);

		envisionStudyRetireObj.transform.SetParent(envisionStudyRetireArea.transform, false);
	}
}
