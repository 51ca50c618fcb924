using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// Player list of the game scene: one cell per entry of Data_List, which TGame_Manger fills and
/// orders (the player an update is about goes on top).
/// </summary>
public class TPlayer_State_Scroller : MonoBehaviour, IEnhancedScrollerDelegate {
	private static TPlayer_State_Scroller FInstance;
	public static TPlayer_State_Scroller Instance { get { return FInstance; } }

	[HideInInspector]
	public EnhancedScroller scroller;

	public TPlayer_State_CellView Player_State_CellView_Prefab;

	private List<TGame_Client.TPlayer_Data> FData_List = new List<TGame_Client.TPlayer_Data>();
	public List<TGame_Client.TPlayer_Data> Data_List { get { return FData_List; } }

	void Awake () {
		FInstance = this;
		scroller = THelper.GetChild_Component<EnhancedScroller>(gameObject, "Scroller", true);
	}

	void Start () {
		scroller.Delegate = this;
	}

	public void ReloadData() {
		scroller.ReloadData();
	}

	/// <summary>
	/// Redraws the live cells from their data without rebuilding the list.
	/// </summary>
	public void RefreshActiveCellViews() {
		scroller.RefreshActiveCellViews();
	}

	public int GetNumberOfCells(EnhancedScroller scroller) {
		return FData_List.Count;
	}

	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
		return 64f;
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
		TPlayer_State_CellView cellView = scroller.GetCellView(Player_State_CellView_Prefab) as TPlayer_State_CellView;
		cellView.name = "Cell " + dataIndex.ToString();
		cellView.SetData(FData_List[dataIndex]);
		return cellView;
	}
}
