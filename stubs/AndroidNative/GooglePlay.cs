// Stand-in for the Android Native plug-in's Google Play sign-in (GooglePlayConnection, GooglePlayManager,
// GooglePlayConnectionResult, GP_ConnectionResultCode): plain, written from the game's calls. Connect signs in
// the local player named by GAME_PLAYER_ID / GAME_PLAYER_NAME, or answers CANCELED without GAME_PLAYER_ID.
using System;
using SA.Common.Pattern;

public enum GP_ConnectionResultCode
{
	SUCCESS = 0,
	INVALID_ACCOUNT = 5,
	CANCELED = 13,
}

public class GooglePlayConnectionResult
{
	public GP_ConnectionResultCode code;

	public bool IsSuccess { get { return code == GP_ConnectionResultCode.SUCCESS; } }
}

public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
	public static event Action ActionPlayerConnected;
	public static event Action ActionPlayerDisconnected;
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	public bool IsConnected { get; private set; }

	public void Connect()
	{
		Later(() => {
			string id = Environment.GetEnvironmentVariable("GAME_PLAYER_ID");
			if (string.IsNullOrEmpty(id))
			{
				ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult { code = GP_ConnectionResultCode.CANCELED });
				return;
			}
			string name = Environment.GetEnvironmentVariable("GAME_PLAYER_NAME");
			Singleton<GooglePlayManager>.Instance.player = new GooglePlayerTemplate {
				playerId = id, name = string.IsNullOrEmpty(name) ? id : name, iconImageUrl = string.Empty };
			IsConnected = true;
			// The player event comes first: the game's handlers unsubscribe all three on the first one.
			ActionPlayerConnected?.Invoke();
			ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult { code = GP_ConnectionResultCode.SUCCESS });
		});
	}

	public void Disconnect()
	{
		IsConnected = false;
		Later(() => ActionPlayerDisconnected?.Invoke());
	}
}

// The signed-in player.
public class GooglePlayerTemplate
{
	public string playerId;
	public string name;
	public string iconImageUrl;
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
	public GooglePlayerTemplate player;
}
