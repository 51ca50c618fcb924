using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mini map round the owner's car, north up: one dot per active car of TGame_Manger.UserCar_List
/// (the target green, the others red), placed by its offset from the target; cars farther than 60
/// units are left off. MMUIRoot is the map panel; TGame_Manger wires its Button to hide it again.
/// </summary>
public class TMiniMap : MonoBehaviour {
	private static TMiniMap FInstance;
	public static TMiniMap Instance { get { return FInstance; } }

	public GameObject MMUIRoot;

	private Transform FTarget;
	private float FHide_Time;
	// The first dot is the Car_Dot child; more are copied from it as needed.
	private List<Image> FDot_List = new List<Image>();

	void Awake () {
		FInstance = this;
		FDot_List.Add(THelper.GetChild_Component<Image>(MMUIRoot, "Car_Dot", true));
	}

	void Update () {
		if(FHide_Time > 0) {
			FHide_Time -= Time.deltaTime;
			MMUIRoot.transform.localScale = Vector3.one * Mathf.Clamp01(FHide_Time / 0.25f);
			if(FHide_Time <= 0) {
				FHide_Time = 0;
				MMUIRoot.SetActive(false);
			}
		}
		if(!MMUIRoot.activeSelf || FTarget == null) return;
		int ACount = 0;
		foreach(TUserCar lCar in TGame_Manger.Instance.UserCar_List) {
			if(!lCar.gameObject.activeSelf) continue;
			Vector3 AOffset = lCar.transform.position - FTarget.position;
			AOffset.y = 0;
			if(AOffset.magnitude > 60.0f) continue;
			if(ACount == FDot_List.Count) {
				Image ANew = Instantiate(FDot_List[0]);
				ANew.transform.SetParent(FDot_List[0].transform.parent);
				ANew.transform.localScale = Vector3.one;
				FDot_List.Add(ANew);
			}
			Image ADot = FDot_List[ACount++];
			// 60 world units reach the map's edge, 120 map units from its centre.
			ADot.rectTransform.anchoredPosition = new Vector2(AOffset.x, AOffset.z) * 2.0f;
			ADot.color = lCar.transform == FTarget ? Color.green : Color.red;
			if(!ADot.gameObject.activeSelf) ADot.gameObject.SetActive(true);
		}
		for(int i = ACount; i < FDot_List.Count; i++)
			if(FDot_List[i].gameObject.activeSelf) FDot_List[i].gameObject.SetActive(false);
	}

	public void Show(GameObject _target) {
		FTarget = _target.transform;
		FHide_Time = 0;
		MMUIRoot.transform.localScale = Vector3.one;
		MMUIRoot.SetActive(true);
	}

	/// <summary>
	/// True shrinks the map away over 0.25 s (the player's tap); false hides it at once.
	/// </summary>
	public void Hiden(bool _tween) {
		if(_tween && MMUIRoot.activeSelf) {
			FHide_Time = 0.25f;
		} else {
			FHide_Time = 0;
			MMUIRoot.SetActive(false);
		}
	}
}
