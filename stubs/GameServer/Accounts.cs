// Stand-in for the game's server: accounts (TClient_Service: login, profile) and the title service
// (TTitle_Service: areas, leaderboard, shop). Accounts live in memory only; a restart starts afresh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

class Account
{
    public int Id;
    public string Device_Id;      // guests
    public string Binding_UID;    // signed-in players
    public string NickName, Image_Url = string.Empty, Country, Login_DateTime;
    public byte[] Image;
    public int Image_Ver;

    public int Coin, Mine, Rocket, Splotch, Oil, Car_Type, Level = 1, Star, Score;
    public int[] Car_Used;
    public bool[] Area_Bought = new bool[4];
    public long Remove_AD_Time;

    // leaderboard row (best kept), none until the first TReq_Update_LeaderBoard
    public bool Ranked;
    public int Rank_Star, Rank_Score;
    public string Rank_DateTime;

    public Session Session;       // the connection logged in now
}

static partial class Server
{
    static readonly List<Account> FAccounts = new List<Account>();
    static int Car_Count;

    static int Cfg(string _section, string _key, int _default = 0) { return Ini.GetValue_AsInt(_section, _key, _default); }

    static void Init_Accounts()
    {
        while (Ini.GetValue_AsString("Car" + Car_Count, "Coin", null) != null) Car_Count++;
    }

    static string Now_Text() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

    // Same default as the client's TGame_Ini.Get_Car_Coin.
    static int Car_Price(int _no) { return Cfg("Car" + _no, "Coin", _no * 10); }
    static int Area_Price(int _id) { return Cfg("Area" + _id, "Coin"); }
    static int Area_Used(Account a, int _id) { return Area_Price(_id) == 0 || a.Area_Bought[_id - 1] ? 1 : 0; }
    static bool Car_Owned(Account a, int _no) { return _no >= 0 && _no < Car_Count && a.Car_Used[_no] != 0; }

    static TClient.TCmd_User_Data User_Data(Account a)
    {
        return new TClient.TCmd_User_Data { Id = a.Id, NickName = a.NickName, Image_Url = a.Image_Url, Country = a.Country, Login_DateTime = a.Login_DateTime };
    }

    static Account New_Account()
    {
        Account a = new Account { Id = FAccounts.Count + 1, Country = Ini.GetValue_AsString("Start", "Country", "US"), Car_Used = new int[Car_Count] };
        a.Coin = Cfg("Start", "Coin");
        a.Mine = Cfg("Start", "Mine");
        a.Rocket = Cfg("Start", "Rocket");
        a.Splotch = Cfg("Start", "Splotch");
        a.Oil = Cfg("Start", "Oil");
        a.Car_Used[0] = 1;
        FAccounts.Add(a);
        return a;
    }

    // A guest is found by device, a signed-in player by the sign-in id; an unknown one is made.
    static void On_Login(Session s, TClient.TReq_Login q)
    {
        TClient.TRet_Login ret = new TClient.TRet_Login();
        bool guest = string.IsNullOrEmpty(q.Binding_Account) || q.Binding_Account == TClient.GUESTPLAYER;
        string key = guest ? q.Device_Id : q.Binding_UID;
        if (string.IsNullOrEmpty(key))
        {
            ret.Error = true;
            ret.Error_Message = guest ? "No device id." : "No player id.";
            Send(s, ret);
            return;
        }

        Account a = guest ? FAccounts.Find(x => x.Binding_UID == null && x.Device_Id == key) : FAccounts.Find(x => x.Binding_UID == key);
        if (a == null)
        {
            a = New_Account();
            if (guest)
            {
                a.Device_Id = key;
                a.NickName = "Guest" + a.Id;
            }
            else
            {
                a.Binding_UID = key;
                a.NickName = string.IsNullOrEmpty(q.Binding_NickName) ? "Player" + a.Id : q.Binding_NickName;
                a.Image_Url = q.Binding_Image_Url ?? string.Empty;
            }
            Log(s.Name + " new account u" + a.Id + " (" + (guest ? "guest" : q.Binding_Account) + ")");
        }

        if (a.Session != null && a.Session != s) Logout(a.Session, "This account has logged in on another device.");
        if (s.Acc != null && s.Acc != a)
        {
            Leave_Room(s);
            s.Acc.Session = null;
            s.Trial_Cars.Clear();
        }
        s.Acc = a;
        a.Session = s;
        s.Car_Type = a.Car_Type;
        a.Login_DateTime = Now_Text();

        ret.User_Data = User_Data(a);
        ret.UnixTimeNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        ret.Remove_AD_Day = Cfg("Game", "Remove_AD_Day", 1);
        ret.Remove_AD_Time = a.Remove_AD_Time;
        ret.Car_Used_ary = (int[])a.Car_Used.Clone();
        ret.Coin = a.Coin;
        ret.Mine = a.Mine;
        ret.Rocket = a.Rocket;
        ret.Splotch = a.Splotch;
        ret.Oil = a.Oil;
        ret.Buy_Mine_Coin = Cfg("Mine_Item", "Coin");
        ret.Buy_Rocket_Coin = Cfg("Rocket_Item", "Coin");
        ret.Buy_Splotch_Coin = Cfg("Splotch_Item", "Coin");
        ret.Buy_Oil_Coin = Cfg("Oil_Item", "Coin");
        ret.Buy_Mine_Count = Cfg("Mine_Item", "Count");
        ret.Buy_Rocket_Count = Cfg("Rocket_Item", "Count");
        ret.Buy_Splotch_Count = Cfg("Splotch_Item", "Count");
        ret.Car_Type = a.Car_Type;
        ret.Game_Ini = Ini_Text;
        Send(s, ret);
    }

    // Account and title requests; false when the command is not one of them.
    static bool On_Account_Cmd(Session s, TBase_Cmd _cmd, byte[] _bin)
    {
        Account a = s.Acc;
        switch (_cmd)
        {
            case TClient.TReq_Update_ProFile q:
                if (!string.IsNullOrEmpty(q.NickName)) a.NickName = q.NickName;
                if (_bin != null && _bin.Length > 0)
                {
                    a.Image = _bin;
                    a.Image_Ver++;
                    a.Image_Url = string.Format("http://127.0.0.1:{0}/image/{1}_{2}.{3}", Port + 1, a.Id, a.Image_Ver, Is_Png(_bin) ? "png" : "jpg");
                }
                Send(s, new TClient.TRet_Update_ProFile { User_Data = User_Data(a) });
                if (s.Room != null) Send_Room(s.Room, new TClient.TEvent_Update_ProFile { User_Data = User_Data(a) }, null, s);
                return true;

            case TTitle_Client.TReq_Title_Data _:
                List<Account> board = Board();
                int idx = board.IndexOf(a);
                TTitle_Client.TRet_Title_Data ret = new TTitle_Client.TRet_Title_Data();
                ret.Total_Rank_Count = board.Count;
                ret.Owner_Rank_User = idx < 0 ? null : Board_Row(board, idx);
                ret.Area_Data_ary = Enumerable.Range(1, 4).Select(i => new TTitle_Client.TCmd_Area_Data {
                    Id = i, HiScore = FArea_HiScore[i - 1], Player_Count = Area_Players(i), Used = Area_Used(a, i), Coin = Area_Price(i) }).ToArray();
                Send(s, ret);
                return true;

            case TTitle_Client.TReq_Area_Data _:
                Send(s, new TTitle_Client.TRet_Area_Data {
                    Area_Data_ary = Enumerable.Range(1, 4).Select(i => new TTitle_Client.TCmd_Area_Data1 { Id = i, Player_Count = Area_Players(i) }).ToArray() });
                return true;

            case TTitle_Client.TReq_LeaderBoard_User_Data q:
                board = Board();
                Send(s, new TTitle_Client.TRet_LeaderBoard_User_Data { Data = q.Idx >= 0 && q.Idx < board.Count ? Board_Row(board, q.Idx) : null });
                return true;

            case TTitle_Client.TReq_Buy_Item q:
                Buy_Item(s, q);
                return true;
        }
        return false;
    }

    // Players with a leaderboard row, by stars, then score, then who got there first.
    static List<Account> Board()
    {
        return FAccounts.Where(x => x.Ranked).OrderByDescending(x => x.Rank_Star).ThenByDescending(x => x.Rank_Score)
                        .ThenBy(x => x.Rank_DateTime, StringComparer.Ordinal).ThenBy(x => x.Id).ToList();
    }

    static TTitle_Client.TCmd_LeaderBoard_User_Data Board_Row(List<Account> _board, int _idx)
    {
        Account a = _board[_idx];
        return new TTitle_Client.TCmd_LeaderBoard_User_Data { Idx = _idx, User_Data = User_Data(a), Star = a.Rank_Star, Score = a.Rank_Score, Update_DateTime = a.Rank_DateTime };
    }

    // Coin purchases are checked against the coins; Free_* and Remove_AD_Day are ad rewards; Remove_AD and
    // Buy_Coin1..4 are paid with real money, which this stand-in cannot check, so they grant nothing.
    // The reply always carries the account's whole state.
    static void Buy_Item(Session s, TTitle_Client.TReq_Buy_Item q)
    {
        Account a = s.Acc;
        int price = 0;
        string result = "granted";
        switch (q.Item_Type)
        {
            case "Coin_Car":
                price = Car_Price(q.Item_No);
                if (q.Item_No < 0 || q.Item_No >= Car_Count || Car_Owned(a, q.Item_No)) result = "refused: no such car or owned";
                else if (a.Coin < price) result = "refused: coins";
                else { a.Coin -= price; a.Car_Used[q.Item_No] = 1; }
                break;
            case "Free_Car":
                if (q.Item_No >= 0 && q.Item_No < Car_Count && !s.Trial_Cars.Contains(q.Item_No)) s.Trial_Cars.Add(q.Item_No);
                break;
            case "Buy_Area":
                price = q.Item_No >= 1 && q.Item_No <= 4 ? Area_Price(q.Item_No) : 0;
                if (q.Item_No < 1 || q.Item_No > 4 || Area_Used(a, q.Item_No) != 0) result = "refused: no such area or open";
                else if (a.Coin < price) result = "refused: coins";
                else { a.Coin -= price; a.Area_Bought[q.Item_No - 1] = true; }
                break;
            case "Buy_Mine":
            case "Buy_Rocket":
            case "Buy_Splotch":
            case "Free_Mine":
            case "Free_Rocket":
            case "Free_Splotch":
                string item = q.Item_Type.Substring(q.Item_Type.IndexOf('_') + 1);
                price = q.Item_Type.StartsWith("Buy_") ? Cfg(item + "_Item", "Coin") : 0;
                if (a.Coin < price) { result = "refused: coins"; break; }
                a.Coin -= price;
                int count = Cfg(item + "_Item", "Count");
                if (item == "Mine") a.Mine += count;
                else if (item == "Rocket") a.Rocket += count;
                else a.Splotch += count;
                break;
            case "Buy_Oil":
                // the price the shop shows: base * (level + 1)^2
                price = Cfg("Oil_Item", "Coin") * (a.Oil + 1) * (a.Oil + 1);
                if (a.Oil >= 5) result = "refused: tank full";
                else if (a.Coin < price) result = "refused: coins";
                else { a.Coin -= price; a.Oil++; }
                break;
            case "Free_Oil":
                break;                  // a free can for the run; the client keeps it
            case "Free_Coin":
                a.Coin += Cfg("Coin_Item", "Free");
                break;
            case "Remove_AD_Day":
                a.Remove_AD_Time = Math.Max(a.Remove_AD_Time, DateTimeOffset.UtcNow.ToUnixTimeSeconds()) + Cfg("Game", "Remove_AD_Day", 1) * 86400L;
                break;
            default:                    // Remove_AD, Buy_Coin1..4 and anything unknown
                result = "nothing granted (no payment proof)";
                break;
        }
        Log(s.Name + " buy " + q.Item_Type + " " + q.Item_No + ": " + result);

        Send(s, new TTitle_Client.TRet_Buy_Item {
            Item_Type = q.Item_Type, Item_No = q.Item_No, Item_Coin = price,
            Remove_AD_Flag = 0, Remove_AD_Time = (int)a.Remove_AD_Time,
            Car_Used_ary = (int[])a.Car_Used.Clone(),
            Area_Used_ary = Enumerable.Range(1, 4).Select(i => Area_Used(a, i)).ToArray(),
            Coin = a.Coin, Mine = a.Mine, Rocket = a.Rocket, Splotch = a.Splotch, Oil = a.Oil });
    }
}
