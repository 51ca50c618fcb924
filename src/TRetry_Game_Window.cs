/*
 * Runs the end-of-game window, which shows a result icon and sound, the player's score, stars and
 * rank, and offers cancel, shop and continue buttons. One instance lives under the Canvas; on
 * first access it is found by name or created from a Resources prefab. Show fills the texts,
 * stores the button callbacks and the current rank, plays the pop-in tweens and asks the game
 * client for a leaderboard update. When the matching event comes back, OnEventArgs rewrites the
 * score, stars and rank, with an arrow for the change. Each button runs its stored callback, if
 * any, and then hides the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TRetry_Game_Window : MonoBehaviour {
	private static TRetry_Game_Window FInstance = null;
	UnityEngine.UI.Image FSelf_Image,Boader_Image;
	UnityEngine.UI.Text Message_Text,Score_Text,Star_Text,Rank_Text;
	public AudioClip[] Retry_AudioClip_ary;
	public Sprite[] Retry_Sprite_ary;

	UnityEngine.UI.Button Cancel_Button,GoShop_Button,ContinuePlay_Button;
	UnityEngine.UI.Image Icon_Image;
	System.Action FCancel_CallBack,FGoShop_CallBack,FContinuePlay_CallBack;
	/// <summary>
	/// Rank captured in Show before the leaderboard request and compared with the refreshed rank to
	/// draw the change arrow.
	/// </summary>
	int FOld_Rank;
	public static TRetry_Game_Window Instance {
		get{
			if(FInstance == null){
				var canvas = THelper.Get_GameObject ("Canvas");
				// A window already placed in the scene is reused before any prefab is loaded.
				FInstance = THelper.GetChild_Component<TRetry_Game_Window> (canvas,"Retry_Game_Window", false);
				if(FInstance == null){
					var prefab = Resources.Load<TRetry_Game_Window>("Window/Retry_Game_Window");
					FInstance = MonoBehaviour.Instantiate(prefab);
					FInstance.gameObject.transform.SetParent(canvas.transform);
					// Reset after parenting because SetParent keeps the world transform by
					// default, which can leave a scale other than one under the canvas.
					FInstance.gameObject.transform.localScale = Vector3.one;
					// Named so that a later lookup by name finds this copy.
					FInstance.name = "Retry_Game_Window";
				}
			}
			return FInstance;
		}
	}

	public static bool Is_Active{
		get{
			// Checks only the cached field, so asking never creates the window.
			if(FInstance == null) return false;
			return FInstance.gameObject.activeSelf;
		}
	}
	public static void Off(){
		if(FInstance == null) return;
		FInstance.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Awake () {
		FSelf_Image = GetComponent<UnityEngine.UI.Image> ();
		Boader_Image = THelper.GetChild_Component<UnityEngine.UI.Image> (gameObject,"Boader_Image");

		Message_Text = THelper.GetChild_Component<UnityEngine.UI.Text> (gameObject,"Message_Text");
		Score_Text = THelper.GetChild_Component<UnityEngine.UI.Text> (gameObject,"Score_Text");
		Star_Text  = THelper.GetChild_Component<UnityEngine.UI.Text> (gameObject,"Star_Text");

		Rank_Text = THelper.GetChild_Component<UnityEngine.UI.Text> (gameObject,"Rank_Text");
		Icon_Image = THelper.GetChild_Component<UnityEngine.UI.Image> (gameObject, "Icon_Image");

		Cancel_Button = THelper.GetChild_Component<UnityEngine.UI.Button> (gameObject, "Cancel_Button");
		Cancel_Button.onClick.AddListener (
			()=>{
				if(FCancel_CallBack != null) FCancel_CallBack();
				Hide();
			});
		GoShop_Button = THelper.GetChild_Component<UnityEngine.UI.Button> (gameObject, "GoShop_Button");
		GoShop_Button.onClick.AddListener (
			()=>{
				if(FGoShop_CallBack != null) FGoShop_CallBack();
				Hide();
			});


		ContinuePlay_Button = THelper.GetChild_Component<UnityEngine.UI.Button> (gameObject, "ContinuePlay_Button");
		ContinuePlay_Button.onClick.AddListener (
			()=>{
				if(FContinuePlay_CallBack != null) FContinuePlay_CallBack();
				Hide();
			});
	}
	void Start(){
		TEventArgs.OnEventArgs += new TEventArgs.OnEventArgsHandler (OnEventArgs);
	}
	void OnDestroy(){
		// Cleared so the next Instance access searches for or creates a window instead of
		// returning a destroyed one.
		FInstance = null;
		// A new delegate for the same target and method compares equal, so this removes the
		// handler added in Start.
		TEventArgs.OnEventArgs -= new TEventArgs.OnEventArgsHandler (OnEventArgs);
	}
	void OnEventArgs (TEventArgs e)
	{
		switch(e.ID){
		case TEventArgs.IDs.Ret_Update_LeaderBoard:
			TGame_Client.TPlayer_Data cur_player_data = TGame_Client.Instance.Get_Player_Data(0);
			Score_Text.text =  string.Format("{0}",cur_player_data.Score);
			Star_Text.text =   string.Format("★ x {0}",cur_player_data.Star);

			// Example: old rank 10 and new rank 7 give the printed rank followed by ↗3. A new rank
			// of 12 gives ↘2, and equal ranks show no arrow.
			if(FOld_Rank > cur_player_data.Rank){
				Rank_Text.text = string.Format("{0} ↗{1}",THelper.Print_Rank(cur_player_data.Rank), FOld_Rank - cur_player_data.Rank);
			}else if(FOld_Rank < cur_player_data.Rank){
				Rank_Text.text = string.Format("{0} ↘{1}",THelper.Print_Rank(cur_player_data.Rank), cur_player_data.Rank - FOld_Rank);
			}else{
				Rank_Text.text = THelper.Print_Rank(cur_player_data.Rank);
			}
		break;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
	public void Show(bool _winner,string _message,System.Action _cancel_callback = null,System.Action _goshop_callback = null
	                 ,System.Action _continueplay_callback = null){
		Debug.Log("!!!!!!!!!!!!");
		// Index 1 holds the winner sprite and sound and index 0 the loser's, so both arrays need
		// at least two entries.
		if(_winner) {
			Icon_Image.sprite = Retry_Sprite_ary[1];
			THelper.PlaySound(Retry_AudioClip_ary[1]);
		}
		else {
			Icon_Image.sprite = Retry_Sprite_ary[0];
			THelper.PlaySound(Retry_AudioClip_ary[0]);
		}
		THelper.Show_Admob_InterstitialAd ();
		TGame_Client.TPlayer_Data cur_player_data = TGame_Client.Instance.Get_Player_Data(0);
		Message_Text.text = _message;
		Score_Text.text =  string.Format("{0}",cur_player_data.Score);
		Star_Text.text =   string.Format("★ x {0}",cur_player_data.Star);
		// Placeholder until the Ret_Update_LeaderBoard event replaces it.
		Rank_Text.text = "Ranking....";
		FOld_Rank = cur_player_data.Rank;
		FCancel_CallBack = _cancel_callback;
		FGoShop_CallBack = _goshop_callback;
		FContinuePlay_CallBack = _continueplay_callback;
		var rt = this.gameObject.GetComponent<RectTransform>();
		// Stretches the window to fill its parent, and SetAsLastSibling draws it above the other
		// canvas children.
		rt.anchorMax = new Vector2(1,1);
		rt.anchorMin = new Vector2(0,0);
		rt.offsetMax = new Vector2(0,0);
		rt.offsetMin = new Vector2(0,0);
		rt.SetAsLastSibling();
		gameObject.SetActive(true);

		// A zero-length tween sets the start value at once, so the backdrop fades in from
		// transparent and the border grows from zero on every Show.
		LeanTween.alpha (FSelf_Image.rectTransform, 0,0);
		LeanTween.alpha (FSelf_Image.rectTransform, 1.0f,0.25f);

		LeanTween.scale (Boader_Image.rectTransform, Vector3.zero,0);
		LeanTween.scale (Boader_Image.rectTransform, Vector3.one,0.25f).setEase(LeanTweenType.easeOutElastic);


		// Sent last, after FOld_Rank is stored, so the reply is compared against the rank from
		// before this request.
		TGame_Client.Instance.Req_Update_LeaderBoard(cur_player_data.Score,cur_player_data.Star);
	}
	public void Hide(){
		gameObject.SetActive(false);
	}

}
