// THelper's texts as the leaderboard, the retry window and the flag banner show them.
using System.Linq;
using Xunit;

public class HelperTextTests
{
	[Fact]
	public void Ranks_are_0_based_and_shown_as_ordinals()
	{
		Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "102nd" },
			new[] { 0, 1, 2, 3, 10, 11, 12, 20, 101 }.Select(THelper.Print_Rank));
	}

	[Fact]
	public void The_flag_timer_shows_minutes_and_seconds()
	{
		Assert.Equal(("01:23", "00:05", "10:00"), (THelper.Print_Timer(83.4f), THelper.Print_Timer(5f), THelper.Print_Timer(600f)));
	}

	[Fact]
	public void The_server_date_is_shown_to_the_minute()
	{
		Assert.Equal("2024/05/06 07:08", THelper.Print_DateTime("2024-05-06 07:08:09"));
		Assert.Equal("soon", THelper.Print_DateTime("soon"));
	}
}
