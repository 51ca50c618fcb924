// TGame_Ini: the server's ini text read at login; missing sections or keys give the documented defaults.
using Xunit;

[Collection("Game")]
public class GameIniTests
{
	[Fact]
	public void Present_keys_are_read_missing_ones_give_the_defaults()
	{
		TGame_Ini ini = TGame_Ini.Instance;
		ini.Init("; prices\r\n[Car2]\r\nCoin=150\r\nSpeed=120.5\r\nCamera=1\r\nFuel=0.5\r\n[Car4]\r\nSpeed=90\r\n[Mine_Item]\r\nName=Landmine\r\n");
		Assert.Equal((150, 120.5f, 1, 0.5f, "Landmine"),
			(ini.Get_Car_Coin(2), ini.Get_Car_MaxSpeed(2), ini.Get_Car_Camera(2), ini.Get_Car_Fuel(2), ini.Get_Item_Name("Mine")));
		// no section: ten coins a car number, speed 100, camera 0, fuel 1, the item's own name
		Assert.Equal((30, 100f, 0, 1f, "Rocket"),
			(ini.Get_Car_Coin(3), ini.Get_Car_MaxSpeed(3), ini.Get_Car_Camera(3), ini.Get_Car_Fuel(3), ini.Get_Item_Name("Rocket")));
		// section without the key
		Assert.Equal((40, 90f), (ini.Get_Car_Coin(4), ini.Get_Car_MaxSpeed(4)));
	}
}
