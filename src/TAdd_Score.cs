using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating "+N" at a hit: rises and fades out over the given time, then deactivates itself so
/// TGame_Manger can reuse it (its pool takes the first inactive one).
/// </summary>
public class TAdd_Score : MonoBehaviour {
	private Text Score_Text;
	private Vector3 FPosition;
	private float FShow_Time0;
	private float FShow_Time1;

	void Awake () {
		Score_Text = THelper.GetChild_Component<Text>(gameObject, "Score_Text", true);
	}

	void Update () {
		FShow_Time1 -= Time.deltaTime;
		if(FShow_Time1 < 0) FShow_Time1 = 0;
		float r = 1 - FShow_Time1 / FShow_Time0;
		// Rises 2 units over the whole time; fades out in the second half.
		transform.position = FPosition + Vector3.up * (2.0f * r);
		transform.rotation = TSmoothFollow.Instance.transform.rotation;
		Score_Text.color = new Color(Score_Text.color.r, Score_Text.color.g, Score_Text.color.b, r < 0.5f ? 1.0f : 2.0f - 2.0f * r);
		if(FShow_Time1 == 0) gameObject.SetActive(false);
	}

	public void Show(int _score, Vector3 _position, float _time) {
		// Activated first, so a copy of an inactive prefab has woken before its text is set.
		gameObject.SetActive(true);
		Score_Text.text = string.Format("+{0}", _score);
		Score_Text.color = new Color(Score_Text.color.r, Score_Text.color.g, Score_Text.color.b, 1.0f);
		FPosition = _position;
		transform.position = _position;
		FShow_Time0 = FShow_Time1 = _time;
	}
}
