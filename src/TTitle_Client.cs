/*
 * Client side of the title service: it builds request commands, turns incoming JSON into typed
 * replies, and applies each reply to shared client state before queuing an event. The constructor
 * registers OnDeserialize and OnCmdEvent under Cmd_Id. A reply is therefore parsed by job id,
 * dispatched by job id to its OnTRet handler, and the resulting TEventArgs is put on
 * TEventArgs.EventQueue. Title data has to arrive first, because it rebuilds the area list and
 * sets the leaderboard total that later area and rank replies depend on.
 */
using System.Collections.Generic;



public class TTitle_Client {

	/// <summary>
	/// Each job id is both the Job_Id passed to the command base class and the key switched on in
	/// OnDeserialize and OnCmdEvent. A new command needs entries in both switches.
	/// </summary>
	public class Job_Ids {

		public const string TReq_Title_Data 			= "TReq_Title_Data";

		public const string TRet_Title_Data				= "TRet_Title_Data";



		public const string TReq_LeaderBoard_User_Data	= "TReq_LeaderBoard_User_Data";

		public const string TRet_LeaderBoard_User_Data	= "TRet_LeaderBoard_User_Data";



		public const string TReq_Buy_Item				= "TReq_Buy_Item";

		public const string TRet_Buy_Item				= "TRet_Buy_Item";



		public const string TReq_Area_Data				= "TReq_Area_Data";

		public const string TRet_Area_Data				= "TRet_Area_Data";



	}



	public class TReq_Title_Data : TBase_Cmd {

		public TReq_Title_Data() : base(Cmd_Id, Job_Ids.TReq_Title_Data) {

		}



	}

	/// <summary>
	/// Wire form of one area in the title reply. HiScore is not copied into TArea_Data.
	/// </summary>
	public class TCmd_Area_Data {

		public int	Id;

		public int	HiScore;		// 最大スコア

		public int	Player_Count;	

		public int	Used;			// 開放完了（広告視聴）済み

		public int	Coin;			// 解放に必要なコイン数

	}



	public class TArea_Data {

		public int	Id;

		public int	Player_Count;	

		public int	Used;			// 開放完了（広告視聴）済み

		public int	Coin;			// 解放に必要なコイン数

	}



	public class TRet_Title_Data : TBase_Cmd {

		public int					Total_Rank_Count;

		public TCmd_LeaderBoard_User_Data			Owner_Rank_User;

		public TCmd_Area_Data[]					Area_Data_ary;



		public TRet_Title_Data() : base(Cmd_Id, Job_Ids.TRet_Title_Data) {



		}

	}

	// ユーザー情報

	public class TCmd_LeaderBoard_User_Data {

		public	int						Idx;

		public	TClient.TCmd_User_Data	User_Data;

		public	int						Star;

		public	int						Score;

		public	string					Update_DateTime;



	}



	// ランキング取得

	public class TReq_LeaderBoard_User_Data : TBase_Cmd {

		public int						Idx;

		public TReq_LeaderBoard_User_Data() : base(Cmd_Id, Job_Ids.TReq_LeaderBoard_User_Data) {



		}

	}

	public class TRet_LeaderBoard_User_Data : TBase_Cmd {

		public TCmd_LeaderBoard_User_Data	Data;



		public TRet_LeaderBoard_User_Data() : base(Cmd_Id, Job_Ids.TRet_LeaderBoard_User_Data) {



		}

	}



	// アイテム購入

	public class TReq_Buy_Item : TBase_Cmd {

		public string	Item_Type;		// 購入アイテム

		public int		Item_No;		// 購入アイテムのインデックス

		public int		Item_Coin;		// 車は購入コイン数（サーバーでチェックする）

		public TReq_Buy_Item() : base(Cmd_Id, Job_Ids.TReq_Buy_Item) {



		}

	}

	public class TRet_Buy_Item : TBase_Cmd {

		public string	Item_Type;

		public int		Item_No;

		public int		Item_Coin;



		public int		Remove_AD_Flag;		// 1:有り

		public int		Remove_AD_Time;



		public int[]	Car_Used_ary;

		public int[]	Area_Used_ary;



		public int		Coin;

		public int		Mine;

		public int		Rocket;

		public int		Splotch;

		public int		Oil;



		public TRet_Buy_Item() : base(Cmd_Id, Job_Ids.TRet_Buy_Item) {



		}

	}

	// エリアデータ取得

	public class TCmd_Area_Data1 {

		/// <summary>
		/// Area data replies carry only the id and player count, which update existing TArea_Data
		/// entries.
		/// </summary>
		public int	Id;

		public int	Player_Count;

	}

	public class TReq_Area_Data : TBase_Cmd {

		public TReq_Area_Data() : base(Cmd_Id, Job_Ids.TReq_Area_Data) {

		}

	}

	public class TRet_Area_Data : TBase_Cmd {

		public TCmd_Area_Data1[]	Area_Data_ary;



		public TRet_Area_Data() : base(Cmd_Id, Job_Ids.TRet_Area_Data) {



		}

	}





	private static TTitle_Client	FInstance;

	public static TTitle_Client Instance {

		get {

			if (FInstance == null) {

				FInstance  = new TTitle_Client();

			}

			return FInstance;

		}

	}



	public const string Cmd_Id = "TTitle_Service";



	/// <summary>
	/// Filled only by title data. Buy and area replies change entries in place and cannot add
	/// areas.
	/// </summary>
	public List<TArea_Data> Area_Data_List = new List<TArea_Data>();



	/// <summary>
	/// Runs once, on the first read of Instance, which is when this service's handlers are
	/// registered.
	/// </summary>
	public TTitle_Client() {

		TSocket.Add_CmdEvent(Cmd_Id, OnCmdEvent);

		TBase_Cmd.Add_Deserialize(Cmd_Id, OnDeserialize);



	}



	/// <summary>
	/// A job id not listed here returns null.
	/// </summary>
	public TBase_Cmd OnDeserialize(string _job_id, string _str) {

		TBase_Cmd lRet = null;

		switch (_job_id) {

		case Job_Ids.TReq_Title_Data:			lRet = SimpleJson.SimpleJson.DeserializeObject<TReq_Title_Data>(_str);	break;

		case Job_Ids.TRet_Title_Data:			lRet = SimpleJson.SimpleJson.DeserializeObject<TRet_Title_Data>(_str);	break;



		case Job_Ids.TReq_LeaderBoard_User_Data:lRet = SimpleJson.SimpleJson.DeserializeObject<TReq_LeaderBoard_User_Data>(_str);	break;

		case Job_Ids.TRet_LeaderBoard_User_Data:lRet = SimpleJson.SimpleJson.DeserializeObject<TRet_LeaderBoard_User_Data>(_str);	break;



		case Job_Ids.TReq_Buy_Item:				lRet = SimpleJson.SimpleJson.DeserializeObject<TReq_Buy_Item>(_str);	break;

		case Job_Ids.TRet_Buy_Item:				lRet = SimpleJson.SimpleJson.DeserializeObject<TRet_Buy_Item>(_str);	break;



		case Job_Ids.TReq_Area_Data:			lRet = SimpleJson.SimpleJson.DeserializeObject<TReq_Area_Data>(_str);	break;

		case Job_Ids.TRet_Area_Data:			lRet = SimpleJson.SimpleJson.DeserializeObject<TRet_Area_Data>(_str);	break;

		}

		return lRet;

	}



	public void OnCmdEvent(TBase_Cmd _cmd, byte[] _bin_data = null) {

		UnityEngine.Debug.Log("OnCmdEvent:" + _cmd.Cmd_Id + " : " + _cmd.Job_Id);

		TEventArgs lEventArgs = null;

		// Request job ids deserialize but produce no event here; only the four reply ids are
		// handled.
		switch (_cmd.Job_Id) {

		case Job_Ids.TRet_Title_Data:					lEventArgs = OnTRet_Title_Data(_cmd); break;

		case Job_Ids.TRet_LeaderBoard_User_Data:		lEventArgs = OnTRet_LeaderBoard_User_Data(_cmd); break;

		case Job_Ids.TRet_Buy_Item:						lEventArgs = OnTRet_Buy_Item(_cmd); break;

		case Job_Ids.TRet_Area_Data:					lEventArgs = OnTRet_Area_Data(_cmd); break;

		}



		// A handler that returns null adds nothing to the queue. The leaderboard handler returns a
		// Noop event instead of null on bad input.
		if (lEventArgs != null) {

			TEventArgs.EventQueue.Enqueue(lEventArgs);

		}



	}





	// ---------------------------------------------------------------

	public void Req_Title_Data() {

		TReq_Title_Data lReq = new TReq_Title_Data();

		TClient.Instance.Send_Cmd(lReq);



	}



	public TArea_Data Get_Area_Data(int _area_id) {

		TArea_Data lRet = null;

		// Linear search by id. lRet is reset after each miss, so an id not in the list returns
		// null rather than the last entry checked.
		for (int i = 0;i < Area_Data_List.Count;i ++) {

			lRet  = Area_Data_List[i];

			if (lRet.Id == _area_id) {

				break;

			}

			lRet = null;

		}



		return lRet;

	}



	public TEventArgs OnTRet_Title_Data(TBase_Cmd _cmd) {

		TRet_Title_Data lCmd = _cmd as TRet_Title_Data;



		// The list is rebuilt from scratch, and a null array leaves it empty.
		Area_Data_List.Clear();

		if (lCmd.Area_Data_ary != null) {

			foreach (TCmd_Area_Data lArea in lCmd.Area_Data_ary) {

				TArea_Data lAreaData = new TArea_Data();

				lAreaData.Id			= lArea.Id;

				lAreaData.Player_Count	= lArea.Player_Count;

				lAreaData.Used			= lArea.Used;

				lAreaData.Coin			= lArea.Coin;



				Area_Data_List.Add(lAreaData);

			}

		}



		// Title_Dialog の トップ カードランキング用

		TLeaderBoard_User_Datas.Instance.Total_CC = lCmd.Total_Rank_Count;

		// Total_CC has to be set before the owner is decoded. Its setter clears the row cache and
		// defines the valid index range, so the reverse order would discard the owner's entry or
		// reject its index. The owner is null when Owner_Rank_User is null or its index is not
		// below the total.
		TLeaderBoard_User_Datas.Instance.Owner_LeaderBoard_User_Data = TLeaderBoard_User_Datas.Instance.Decode_Data(lCmd.Owner_Rank_User);



		TEventArgs lRet = new TEventArgs(TEventArgs.IDs.Ret_Title_Data);



		return lRet;

	}



	// ---------------------------------------------------------------

	public void Req_LeaderBoard_User_Data(int _idx) {

		TReq_LeaderBoard_User_Data lReq	= new TReq_LeaderBoard_User_Data();

		lReq.Idx						= _idx;

		TClient.Instance.Send_Cmd(lReq);

	}



	public TEventArgs OnTRet_LeaderBoard_User_Data(TBase_Cmd _cmd) {

		TRet_LeaderBoard_User_Data lCmd = _cmd as TRet_LeaderBoard_User_Data;



		TEventArgs lRet = null;

		// A failed cast, a missing payload or an out-of-range index yields Noop. Otherwise the
		// event carries Idx, so only the cell showing that rank redraws.
		if ((lCmd == null) || (lCmd.Data == null)) {

			lRet = new TEventArgs(TEventArgs.IDs.Noop);

		} else {

			TLeaderBoard_User_Datas.TLeaderBoard_User_Data lData = TLeaderBoard_User_Datas.Instance.Decode_Data(lCmd.Data);

			if (lData != null) {

				lRet = new TEventArgs(TEventArgs.IDs.Ret_LeaderBoard_User_Data);

				lRet.Add("Idx", lData.Idx);

			} else {

				lRet = new TEventArgs(TEventArgs.IDs.Noop);

			}

		}

		return lRet;

	}



	// ---------------------------------------------------------------

	// アイテム購入

	public void Req_Buy_Item(string _item_type, int _item_no = 0, int _item_coin = 0) {

		TReq_Buy_Item	lReq	= new TReq_Buy_Item();

		lReq.Item_Type			= _item_type;

		lReq.Item_No			= _item_no;

		lReq.Item_Coin			= _item_coin;



		TClient.Instance.Send_Cmd(lReq);



	}



	public TEventArgs OnTRet_Buy_Item(TBase_Cmd _cmd) {

		TRet_Buy_Item lCmd = _cmd as TRet_Buy_Item;



		// Any nonzero Remove_AD_Flag, such as 1, sets the flag to true.
		THelper.Remove_AD_Flag0	= ! (lCmd.Remove_AD_Flag == 0);

		THelper.Remove_AD_Time	= lCmd.Remove_AD_Time;



		THelper.Remove_AD_Flag0	= ! (lCmd.Remove_AD_Flag == 0);

		THelper.Remove_AD_Time	= lCmd.Remove_AD_Time;



		// 購入した車

		TClient.Instance.Car_Used_List.Clear();

		// The owned-car list is replaced wholesale by the server's list, and a null array leaves
		// it empty.
		if (lCmd.Car_Used_ary != null) {

			for (int i = 0;i < lCmd.Car_Used_ary.Length;i ++) {

				TClient.Instance.Car_Used_List.Add(lCmd.Car_Used_ary[i]);

			}

		}



		// 解放したエリア

		if (lCmd.Area_Used_ary != null) {

			// Position i maps to area id i+1. An array [1, 0] sets area 1 Used to 1 and area 2
			// Used to 0, and ids missing from the title list are skipped.
			for (int i = 0;i < lCmd.Area_Used_ary.Length;i ++) {

				TTitle_Client.TArea_Data lAreaData = Get_Area_Data(i + 1);

				if (lAreaData != null) {

					lAreaData.Used		= lCmd.Area_Used_ary[i];

				}

			}

		}



		// Coin and item counts are overwritten with the server's totals, not added to.
		TClient.Instance.Coin		= lCmd.Coin;;

		TClient.Instance.Mine		= lCmd.Mine;

		TClient.Instance.Rocket		= lCmd.Rocket;

		TClient.Instance.Splotch	= lCmd.Splotch;

		TClient.Instance.Oil		= lCmd.Oil;



		TGameData.Instance.Load();





		// The event reports which item type and number were bought, so listeners can tell
		// purchases apart.
		TEventArgs lRet = new TEventArgs(TEventArgs.IDs.Ret_Buy_Item);

		lRet.Add("Item_Type"	, lCmd.Item_Type);

		lRet.Add("Item_No"		, lCmd.Item_No);

		return lRet;

	}



	// ---------------------------------------------------------------

	public void Req_Area_Data() {

		TReq_Area_Data	lReq	= new TReq_Area_Data();

		TClient.Instance.Send_Cmd(lReq);



	}



	public TEventArgs OnTRet_Area_Data(TBase_Cmd _cmd) {

		TRet_Area_Data lCmd = _cmd as TRet_Area_Data;



		// Only Player_Count changes, and only for areas already known from title data. An id with
		// no entry is ignored.
		if (lCmd.Area_Data_ary != null) {

			foreach (TCmd_Area_Data1 lArea in lCmd.Area_Data_ary) {

				TArea_Data lAreaData	= Get_Area_Data(lArea.Id);

				if (lAreaData != null) {

					lAreaData.Player_Count	= lArea.Player_Count;

				}

			}

		}



		TEventArgs lRet = new TEventArgs(TEventArgs.IDs.Ret_Area_Data);



		return lRet;

	}



}
