// Pieces of the game scene, in process: the damage flash over the screen, and the room's start points, which replace
// the map's own.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class GameSceneTests
{
	[Fact]
	public void The_damage_flash_starts_strong()
	{
		var go = new GameObject("Fader_Image", typeof(Image), typeof(TFader_Image));
		go.GetComponent<TFader_Image>().Shake_Red(10f);
		Assert.InRange(go.GetComponent<Image>().color.a, 0.7f, 0.8f);
	}

	[Fact]
	public void A_car_starts_only_on_the_rooms_own_start_points()
	{
		// the map's eight points, then a room with one
		var map = new GameObject("Start_Point_Group");
		for (int i = 0; i < 8; i++)
			new GameObject("Start_Point", typeof(TStart_Point)).transform.SetParent(map.transform);
		map.AddComponent<TStart_Point_Group>();
		TStart_Point_Group.Instance.Decode_Data(new float[] { 5, 0, 6, 0, 0, 0, 1 });
		for (int i = 0; i < 20; i++)
			Assert.Equal(new Vector3(5, 0, 6), TStart_Point_Group.Instance.Get_Rand_Transform().position);
	}
}
