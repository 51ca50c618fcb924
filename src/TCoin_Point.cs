/// <summary>
/// Spinning coin pickup on an item point (TItem_Point); a local car touching it reports to the game manager.
/// </summary>
public class TCoin_Point : TItem_Point {

	protected override void Report() {
		TGame_Manger.Instance.Get_Coin_Point(this);
	}
}
