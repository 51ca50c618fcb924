// TGame_Ini: the server's ini text read at login; missing sections or keys give the documented defaults.
using Xunit;

[Collection("Game")]
public class GameIniTests
{
	[Fact]
	public void Missing_sections_or_keys_give_the_defaults()
	{
		TGame_Ini ini = TGame_Ini.Instance;
		ini.Init("; prices\r\n[Car4]\r\nSpeed=90\r\n");
		// no section: ten coins a car number, speed 100, camera 0, fuel 1, the item's own name
		Assert.Equal((30, 100f, 0, 1f, "Rocket"),
			(ini.Get_Car_Coin(3), ini.Get_Car_MaxSpeed(3), ini.Get_Car_Camera(3), ini.Get_Car_Fuel(3), ini.Get_Item_Name("Rocket")));
		// section without the key
		Assert.Equal(40, ini.Get_Car_Coin(4));
	}
}
