/// <summary>
/// Spinning oil can pickup on an item point (TItem_Point); a local car touching it reports to the game manager.
/// </summary>
public class TOil_Point : TItem_Point {

	protected override void Report() {
		TGame_Manger.Instance.Get_Oil_Point(this);
	}
}
