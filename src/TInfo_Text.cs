/*
 * Shows a short text banner that zooms and fades in, holds, then zooms and fades out before hiding
 * itself. Show sets the text, makes it transparent at ten times its size and activates the object.
 * Update first applies any pending state queued through Next once its delay runs out, then
 * animates the current state. Disp_In shrinks the text from scale 10 to 1 and fades it in over 0.5
 * seconds, Disp_Text waits 2 seconds, and Disp_Out grows it back to 10 and fades it out over 0.5
 * seconds, then deactivates.
 */
using UnityEngine;

using UnityEngine.UI;

public class TInfo_Text : MonoBehaviour {
	private enum TGameState {
		None = 0,
		Disp_In = 1,
		Disp_Text = 2,
		Disp_Out = 3,
	};

	private static TInfo_Text FInstance;
	public static TInfo_Text Instance { get { return FInstance; } }
	/// <summary>
	/// Returns false when no instance has awakened yet.
	/// </summary>
	public static bool Is_Active { get { if(FInstance == null) { return false; } return FInstance.gameObject.activeSelf; } }

	private Text FSelf_Text;
	/// <summary>
	/// Captured in Awake; the fades change only the alpha of this color, so the text keeps its
	/// original tint.
	/// </summary>
	private Color FDefault_Color;

	/// <summary>
	/// State queued by Next, applied in Update once FNext_Delay reaches zero.
	/// </summary>
	private TGameState FNext_GameState;
	private TGameState FGameState;
	private float FNext_Delay;
	private float FDisplay_Time0;
	private float FDisplay_Time1;

	void Awake() {
		FInstance = this;

		FSelf_Text = GetComponent<Text>();
		FDefault_Color = FSelf_Text.color;
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// 지연시간
		if(FNext_Delay > 0) {
			FNext_Delay -= Time.deltaTime;
			// Clamping to exactly zero is what lets the state change below fire.
			if(FNext_Delay < 0) { FNext_Delay = 0; }
		}

		// 상태변경
		if(FNext_Delay == 0 && FNext_GameState != TGameState.None) {
			FGameState = FNext_GameState;
			FNext_GameState = TGameState.None;
		
			switch(FGameState) {
				case TGameState.Disp_In:
				FDisplay_Time0 = FDisplay_Time1 = 0.5f;
				break;
				case TGameState.Disp_Out:
				FDisplay_Time0 = FDisplay_Time1 = 0.5f;
				break;
				case TGameState.Disp_Text:
				// The state stays Disp_Text for two seconds; the animation switch below has no
				// case for it, so the text just holds.
				Next(TGameState.Disp_Out, 2);
				break;
			}
		}

		// 상태체크
		float r;
		Color sColor;

		switch(FGameState) {
			case TGameState.Disp_In:
			if(FDisplay_Time1 > 0) {
				FDisplay_Time1 -= Time.deltaTime;
				if(FDisplay_Time1 < 0) { FDisplay_Time1 = 0; }

				// Fraction of the fade done, from 0 to 1; with 0.25 of 0.5 seconds left, r = 0.5
				// and alpha is half.
				r = 1 - FDisplay_Time1 / FDisplay_Time0;
				sColor = FDefault_Color;
				sColor.a = r;
				FSelf_Text.color = sColor; 

				transform.localScale = Vector3.one * Mathfx.easeOutQuart(10, 1, r);
			
				// 디스플레이 종료
				if(FDisplay_Time1 == 0) {
					// With no delay, the next Update applies Disp_Text straight away.
					Next(TGameState.Disp_Text);
				}
			}
			break;
			case TGameState.Disp_Out:
			if(FDisplay_Time1 > 0) {
				FDisplay_Time1 -= Time.deltaTime;
				if(FDisplay_Time1 < 0) { FDisplay_Time1 = 0; }

				r = 1 - FDisplay_Time1 / FDisplay_Time0;
				sColor = FDefault_Color;
				sColor.a = 1 - r;
				FSelf_Text.color = sColor; 
				
				transform.localScale = Vector3.one * Mathfx.easeInQuart(1, 10, r);
			
				// 디스플레이 종료
				if(FDisplay_Time1 == 0) {
					Hide();
				}
			}
			break;
		}
	}

	// Custom 
	private void Next(TGameState _state, float delay = 0) {
		FNext_Delay = delay;
		FNext_GameState = _state;
		// A None request can never be applied by Update, so the current state is cleared here
		// directly.
		if(_state == TGameState.None) {
			FGameState = TGameState.None;
		}
	}

	public void Show(string _text) {
		Color sColor = FDefault_Color;
		sColor.a = 0;

		FSelf_Text.text = _text;
		FSelf_Text.color = sColor;

		(this.gameObject).transform.localScale = Vector3.one * 10;
		// Queued before activation, so the first Update after Show starts Disp_In.
		Next(TGameState.Disp_In);
		gameObject.SetActive(true);
	}
	
	public void Hide() {
		FInstance.gameObject.SetActive(false);
	}

	public static void Off() {
		if(FInstance == null) { return; }
		FInstance.gameObject.SetActive(false);
	}
}
