/*
 * Shows one leaderboard row inside an EnhancedScroller list. The cell keeps a reference to a
 * shared rank entry and draws it on SetData and RefreshCellView. It draws it again when a
 * Ret_LeaderBoard_User_Data event carries the same rank index, so a row first drawn as busy fills
 * in once the server reply has been decoded into that entry.
 */
using UnityEngine;


using UnityEngine.SceneManagement;

using UnityEngine.UI;




public class TLeaderBoard_User_CellView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView {

	private TBusy_Image Busy_Image;

	private TLeaderBoard_User_Group	Content_Group;

	private Text Id_Text;

	private TLeaderBoard_User_Datas.TLeaderBoard_User_Data FData;



	private void Awake () {

		cellIdentifier = "LeaderBoard_User_CellView";

		Id_Text			= THelper.GetChild_Component<Text>(this.gameObject, "Id_Text", true);

		Busy_Image		= THelper.GetChild_Component<TBusy_Image>(this.gameObject, "Busy_Image", true);

		Content_Group	= THelper.GetChild_Component<TLeaderBoard_User_Group>(this.gameObject, "Content_Group", true);

		// Paired with the removal in OnDestroy. The static event would otherwise keep this cell
		// reachable and keep calling it after it is destroyed.
		TEventArgs.OnEventArgs += new TEventArgs.OnEventArgsHandler(OnEventArgs);

	}

	// Use this for initialization

	void Start () {

	}

	void OnDestroy() {

		// A new delegate for the same method and instance compares equal to the one added in
		// Awake, so this removes that subscription.
		TEventArgs.OnEventArgs -= new TEventArgs.OnEventArgsHandler(OnEventArgs);



	}

	void OnEventArgs(TEventArgs e) {

		switch (e.ID) {

			case TEventArgs.IDs.Ret_LeaderBoard_User_Data:

				// Every cell receives every row's reply, so only a matching rank index redraws
				// this cell.
				if ((FData != null) && (e.Get<int>("Idx") == FData.Idx)) {

					Update_Data();

				}

				break;



		}



	}

	// Update is called once per frame

	void Update () {

	}



	void Update_Data() {

		Id_Text.text = (FData != null)? THelper.Print_Rank(FData.Idx) : "...";

		// Flag -1 or 0 shows the busy image. Only a decoded entry with Flag 1 reaches
		// Content_Group.Set_Data, which reads User_Data.
		if ((FData == null) || (FData.Flag <= 0)) {

			Busy_Image.gameObject.SetActive(true);

			Content_Group.gameObject.SetActive(false);

		} else {

			Busy_Image.gameObject.SetActive(false);

			Content_Group.Set_Data(FData);

			Content_Group.gameObject.SetActive(true);

		}

	}



	public void SetData(TLeaderBoard_User_Datas.TLeaderBoard_User_Data _data) {

		FData = _data;

		Update_Data();

	}



	public override void RefreshCellView() {

		Update_Data();



	}



}
