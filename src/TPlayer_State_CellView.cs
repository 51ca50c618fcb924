using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cell view for one player of the game's player list: nickname, level, score, life bar and the
/// last state line, highlighted until the data's Display_Time; the voice button blocks or unblocks
/// that player's voice (not shown on the local player's own row).
/// </summary>
public class TPlayer_State_CellView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView {

	private Text NickName_Text;
	private Text Level_Text;
	private Text Score_Text;
	private Text State_Text;
	private Image Life_Image;
	private Image Highlight_Image;
	private Button BlockVoice_Button;
	private Image BlockVoice_Image;

	private TGame_Client.TPlayer_Data FData;

	private void Awake () {
		cellIdentifier = "Player_State_CellView";
		NickName_Text		= THelper.GetChild_Component<Text>(gameObject, "NickName_Text", true);
		Level_Text			= THelper.GetChild_Component<Text>(gameObject, "Level_Text", true);
		Score_Text			= THelper.GetChild_Component<Text>(gameObject, "Score_Text", true);
		State_Text			= THelper.GetChild_Component<Text>(gameObject, "State_Text", true);
		Life_Image			= THelper.GetChild_Component<Image>(gameObject, "Life_Image", true);
		Highlight_Image		= THelper.GetChild_Component<Image>(gameObject, "Highlight_Image", true);
		BlockVoice_Image	= THelper.GetChild_Component<Image>(gameObject, "BlockVoice_Image", true);
		BlockVoice_Button	= THelper.GetChild_Component<Button>(gameObject, "BlockVoice_Button", true);
		BlockVoice_Button.onClick.AddListener(() => {
			// The choice is kept per user id (TPlayer_Data.BlockVoice_Flag); TVoiceSP_Plane reads it.
			FData.BlockVoice_Flag = !FData.BlockVoice_Flag;
			Update_Data();
		});
	}

	void Update () {
		if(FData == null) return;
		// The bar eases toward Life. The eased value is kept in the data, so a recycled cell goes
		// on from where the bar was.
		FData.Life_fillAmount = Mathf.Lerp(FData.Life_fillAmount, FData.Life, Time.deltaTime * 5.0f);
		Life_Image.fillAmount = FData.Life_fillAmount;
		Update_Highlight();
	}

	void Update_Highlight() {
		bool AFlag = Time.realtimeSinceStartup < FData.Display_Time;
		if(Highlight_Image.gameObject.activeSelf != AFlag) Highlight_Image.gameObject.SetActive(AFlag);
	}

	void Update_Data() {
		NickName_Text.text	= FData.User_Data.NickName;
		Level_Text.text		= string.Format("Lv.{0}", FData.Level);
		Score_Text.text		= string.Format("{0}", FData.Score);
		State_Text.text		= FData.State;
		Life_Image.fillAmount = FData.Life_fillAmount;
		Update_Highlight();
		BlockVoice_Button.gameObject.SetActive(FData.User_Data.Id != TUsers.Instance.Owner.Id);
		BlockVoice_Image.gameObject.SetActive(FData.BlockVoice_Flag);
	}

	public void SetData(TGame_Client.TPlayer_Data _data) {
		FData = _data;
		Update_Data();
	}

	/// <summary>
	/// Recycled cells are redrawn from the data they already hold.
	/// </summary>
	public override void RefreshCellView() {
		Update_Data();
	}
}
