/*
 * Caches leaderboard rows by rank index in a lazily created singleton and tracks which rows have
 * been requested from the server. Get_By_Idx hands out placeholder entries and sends one request
 * per missing row. Decode_Data later fills that same entry object in place, so views already
 * holding it see the new values.
 */
using System.Collections.Generic;



public class TLeaderBoard_User_Datas {

	public class TLeaderBoard_User_Data {

		public TUser User_Data;

		public int Idx;

		public int Star;

		public int Score;

		public string Update_DateTime;

		public int Flag;						// -1:Loading, 0:None, 1:Finish

	}



	private static TLeaderBoard_User_Datas	FInstance;

	public static TLeaderBoard_User_Datas Instance {

		get {

			if (FInstance == null) {

				FInstance  = new TLeaderBoard_User_Datas();



			}

			return FInstance;

		}

	}



	private Dictionary<int, TLeaderBoard_User_Data>	FDict;

	public TLeaderBoard_User_Data Owner_LeaderBoard_User_Data;	// オーナーの



	public TLeaderBoard_User_Datas() {

		FDict = new Dictionary<int, TLeaderBoard_User_Data>();



	}

	public void Clear() {

		FDict.Clear();

	}



	private int	FTotal_CC;

	public int Total_CC {

		get {

			return FTotal_CC;

		}



		// Setting the total, even to the same value, drops every cached row. Entries handed out
		// before are no longer the ones later returned.
		set {

			FTotal_CC = value;

			FDict.Clear();

		}

	}



	public TLeaderBoard_User_Data Get_By_Idx(int _idx, bool _get_data = true) {

		TLeaderBoard_User_Data lData = null;



		// Indices outside 0..Total_CC-1 yield null. With Total_CC 10, index 10 returns null, while
		// index 3 creates or returns a cached entry.
		if ((_idx >= 0) && (_idx < Total_CC)) {

			if (! FDict.TryGetValue(_idx ,out lData)) {

				lData = new TLeaderBoard_User_Data();

				lData.Idx		= _idx;

				lData.Flag		= 0;



				FDict.Add(_idx, lData);

			}

			// Only an entry in state 0 triggers a request. Repeated calls for rank 3 while it is
			// loading or finished send nothing more.
			if (lData.Flag == 0) {		// 取得中に設定

				lData.Flag = -1;

				if (_get_data) {		// NowLoading中にDetail画面を呼出すときはfalse

					TTitle_Client.Instance.Req_LeaderBoard_User_Data(_idx);

				}

				

			}

		}



		return lData;

	}

	public TLeaderBoard_User_Data Decode_Data(TTitle_Client.TCmd_LeaderBoard_User_Data _cmd) {

		if (_cmd == null) {

			return null;

		}



		// Passing false keeps a reply from issuing another request. An index outside the current
		// total drops the reply and returns null.
		TLeaderBoard_User_Data lRet = Get_By_Idx(_cmd.Idx ,false);

		if (lRet == null) {

			return null;

		}

		lRet.Flag			= 1;

		lRet.User_Data		= TUsers.Instance.Decode_Data(_cmd.User_Data);

		lRet.Star			= _cmd.Star;

		lRet.Score			= _cmd.Score;

		lRet.Update_DateTime= _cmd.Update_DateTime;



		return lRet;

	}



}
