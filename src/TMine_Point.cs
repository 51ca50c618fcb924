/// <summary>
/// Spinning pickup that adds mines on an item point (TItem_Point); a local car touching it reports to the game manager.
/// </summary>
public class TMine_Point : TItem_Point {

	protected override void Report() {
		TGame_Manger.Instance.Get_Mine_Point(this);
	}
}
