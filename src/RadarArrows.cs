using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While shown, one arrow at the screen edge toward each other active car of
/// TGame_Manger.UserCar_List, seen from the follow camera (straight ahead is up).
/// </summary>
public class RadarArrows : MonoBehaviour {
	private static RadarArrows FInstance;
	public static RadarArrows Instance { get { return FInstance; } }

	// The first arrow is the Arrow_Image child; more are copied from it as needed.
	private List<Image> FArrow_List = new List<Image>();

	void Awake () {
		FInstance = this;
		FArrow_List.Add(THelper.GetChild_Component<Image>(gameObject, "Arrow_Image", true));
	}

	void Update () {
		Transform AView = TSmoothFollow.Instance.transform;
		// The arrows ride a rectangle 40 units inside the screen edge, round the centre.
		float AHalf_W = Screen.width / 2 - 40.0f;
		float AHalf_H = Screen.height / 2 - 40.0f;
		int ACount = 0;
		foreach(TUserCar lCar in TGame_Manger.Instance.UserCar_List) {
			if(!lCar.gameObject.activeSelf || lCar == TGame_Manger.Instance.Owner_Car) continue;
			// As TFlag_Plane's arrow: the view-minus-car offset turned by the inverse of the view's
			// yaw, and the angle turned round by 180.
			Vector3 APos = Quaternion.Euler(0, -AView.eulerAngles.y, 0) * (AView.position - lCar.transform.position);
			float AAngle = THelper.AngleInDeg1(Vector3.zero, APos) + 180.0f;
			Vector2 ADir = new Vector2(Mathf.Cos((AAngle + 90.0f) * Mathf.Deg2Rad), Mathf.Sin((AAngle + 90.0f) * Mathf.Deg2Rad));
			if(ACount == FArrow_List.Count) {
				Image ANew = Instantiate(FArrow_List[0]);
				ANew.transform.SetParent(transform);
				ANew.transform.localScale = Vector3.one;
				FArrow_List.Add(ANew);
			}
			Image AArrow = FArrow_List[ACount++];
			// Out along the direction until the nearer edge.
			AArrow.rectTransform.anchoredPosition = ADir * Mathf.Min(AHalf_W / Mathf.Abs(ADir.x), AHalf_H / Mathf.Abs(ADir.y));
			AArrow.transform.rotation = Quaternion.Euler(0, 0, AAngle);
			if(!AArrow.gameObject.activeSelf) AArrow.gameObject.SetActive(true);
		}
		for(int i = ACount; i < FArrow_List.Count; i++)
			if(FArrow_List[i].gameObject.activeSelf) FArrow_List[i].gameObject.SetActive(false);
	}

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}
