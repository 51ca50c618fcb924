/*
 * Fills the widgets of one leaderboard row from a decoded rank entry. Awake resolves the child
 * components by name once. Set_Data then copies profile, nickname, star count, score, update time
 * and country into them.
 */
using UnityEngine;



using UnityEngine.SceneManagement;

using UnityEngine.UI;



public class TLeaderBoard_User_Group : MonoBehaviour {

	private GameObject Content_Group;

	private TProFile_Image ProFile_Image;

	private Text NickName_Text;

	private Text Star_Text;

	private Text Score_Text;

	private Text Update_DateTime_Text;

	private TFlag_Image Flag_Image;



	private void Awake () {

		ProFile_Image	= THelper.GetChild_Component<TProFile_Image>	(this.gameObject, "ProFile_Image", true);



		NickName_Text	= THelper.GetChild_Component<Text>	(this.gameObject, "NickName_Text", true);

		Star_Text		= THelper.GetChild_Component<Text>	(this.gameObject, "Star_Text", true);

		Score_Text		= THelper.GetChild_Component<Text>	(this.gameObject, "Score_Text", true);

		Update_DateTime_Text = THelper.GetChild_Component<Text>	(this.gameObject, "Update_DateTime_Text", true);

		Flag_Image		= THelper.GetChild_Component<TFlag_Image>(this.gameObject, "Flag_Image", true);



	}

	// Use this for initialization

	void Start () {

	}

	// Update is called once per frame

	void Update () {

	}



	/// <summary>
	/// Expects a decoded entry with non-null User_Data. The cell view calls this only once Flag is
	/// above zero.
	/// </summary>
	public void Set_Data(TLeaderBoard_User_Datas.TLeaderBoard_User_Data _data) {

		ProFile_Image.Show(_data.User_Data);



		NickName_Text.text			= _data.User_Data.NickName;

		// Star 5 is shown as "x5", and the score is printed as a bare number.
		Star_Text.text				= string.Format("x{0}", _data.Star);

		Score_Text.text				= string.Format("{0}", _data.Score); 



		Update_DateTime_Text.text	= THelper.Print_DateTime(_data.Update_DateTime);



		// The country code is handed to the flag image, which picks what to show from it.
		Flag_Image.Country_Code		= _data.User_Data.Country;

	}

}
