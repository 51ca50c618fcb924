// Stand-in for the game's server: the rooms (TGame_Service): seats, the relay of the cars' updates, scores and
// levels, items, mines, splotches, rockets, the leaderboard, voice turns and the flag.
// The map is the one the host builds for all four areas: ground 200 x 200 centred on the origin with its top
// at y = 0, water over x > 80; start and item points at y = 0 with |x|, |z| <= 70.
using System;
using System.Collections.Generic;
using System.Linq;
using TGameCmd = TGame_Client.TGameCmd;

class Room
{
    public int Area, Id;
    public Session[] Seats = new Session[32];
    public double Start;
    public int[] Items;                 // item type at each item point, -1 while taken
    public double[] Respawn;            // when a taken item comes back
    public Dictionary<string, float[]> Mines = new Dictionary<string, float[]>();
    public Dictionary<string, float[]> Splotches = new Dictionary<string, float[]>();

    public int Flag_State;              // 0 none (next one at Flag_Time), 1 on the ground (gone at Flag_Time), 2 held (won at Flag_Time,
                                        // within the 3 s the client's banner shows the taken flag)
    public double Flag_Time;
    public int Flag_Point;
    public Session Flag_Holder;

    public Session Speaker;
    public double Speaker_End;

    public float Tick { get { return (float)(Server.Now - Start); } }
}

static partial class Server
{
    static readonly List<Room> FRooms = new List<Room>();
    static readonly int[] FArea_HiScore = new int[4];
    static float[] FStart_Points, FItem_Points;
    static int FItem_Count;             // item points 0..FItem_Count-1 hold items, the rest are flag points
    static readonly Random FRandom = new Random();

    // Eight start points on a ring facing the centre; items on a 5 x 5 grid; four flag points.
    static void Init_Map()
    {
        List<float> start = new List<float>();
        double first = Ini.GetValue_AsFloat("Map", "Start_Angle", 0), step = Ini.GetValue_AsFloat("Map", "Start_Step", 45);
        for (int i = 0; i < 8; i++)
        {
            double a = (first + i * step) * Math.PI / 180, yaw = Math.Atan2(-Math.Sin(a), -Math.Cos(a));
            start.AddRange(new[] { (float)(50 * Math.Sin(a)), 0f, (float)(50 * Math.Cos(a)), 0f, (float)Math.Sin(yaw / 2), 0f, (float)Math.Cos(yaw / 2) });
        }
        FStart_Points = start.ToArray();

        List<float> items = new List<float>();
        for (int x = -60; x <= 60; x += 30)
            for (int z = -60; z <= 60; z += 30)
                items.AddRange(new float[] { x, 0, z });
        FItem_Count = items.Count / 3;
        foreach (int x in new[] { -45, 45 })
            foreach (int z in new[] { -45, 45 })
                items.AddRange(new float[] { x, 0, z });
        FItem_Points = items.ToArray();
    }

    // The type of a new item at point _i: [Map] Item (a list, point i takes entry i mod its length), -1 at random.
    static int Item_Type(int _i)
    {
        string[] list = Ini.GetValue_AsString("Map", "Item", "-1").Split(',');
        int type = int.Parse(list[_i % list.Length]);
        return type >= 0 ? type : FRandom.Next(7);
    }

    static int Area_Players(int _area)
    {
        return FRooms.Where(r => r.Area == _area).Sum(r => r.Seats.Count(x => x != null));
    }

    static TGame_Client.TCmd_Player_Data Player_Data(Session s)
    {
        return new TGame_Client.TCmd_Player_Data { User_Data = User_Data(s.Acc), Car_Type = s.Car_Type, Level = s.Acc.Level,
            Star = s.Acc.Star, Score = s.Acc.Score, Life = s.Life, Flag = s.Flag, GameOver = s.GameOver };
    }

    static TGame_Client.TCmd_Item[] Room_Items(Room r)
    {
        List<TGame_Client.TCmd_Item> list = new List<TGame_Client.TCmd_Item>();
        for (int i = 0; i < FItem_Count; i++)
            if (r.Items[i] >= 0) list.Add(new TGame_Client.TCmd_Item { Id = i, Type = r.Items[i] });
        if (r.Flag_State == 1) list.Add(new TGame_Client.TCmd_Item { Id = r.Flag_Point, Type = 7 });
        return list.ToArray();
    }

    static Session Find_Player(Room r, int _uid)
    {
        return r.Seats.FirstOrDefault(x => x != null && x.Acc.Id == _uid);
    }

    static void On_Enter_Room(Session s, TGame_Client.TReq_Enter_Room q)
    {
        Leave_Room(s);
        TGame_Client.TRet_Enter_Room ret = new TGame_Client.TRet_Enter_Room {
            Area_Id = q.Area_Id, Update_Data_Time = Ini.GetValue_AsFloat("Game", "Update_Data_Time", 0.2f),
            Start_Point_ary = FStart_Points, Item_Point_ary = FItem_Points,
            Item_ary = new TGame_Client.TCmd_Item[0], Mine_ary = new TGame_Client.TCmd_Mine[0], Splotch_ary = new TGame_Client.TCmd_Splotch[0] };
        if (q.Area_Id < 1 || q.Area_Id > 4)
        {
            ret.Error_Flag = 1;
            Send(s, ret);
            return;
        }

        // the room asked for if it has a seat, else the first with a seat, else a new one while the area has fewer
        // than [Game] Rooms; else it is full
        int seats = Cfg("Game", "Seats", 32);
        Room r = FRooms.Find(x => x.Area == q.Area_Id && x.Id == q.Room_Id && Array.IndexOf(x.Seats, null, 0, seats) >= 0)
              ?? FRooms.Find(x => x.Area == q.Area_Id && Array.IndexOf(x.Seats, null, 0, seats) >= 0);
        if (r == null && FRooms.Count(x => x.Area == q.Area_Id) >= Cfg("Game", "Rooms", 100))
        {
            ret.Error_Flag = 2;
            Send(s, ret);
            return;
        }
        if (r == null)
        {
            r = new Room { Area = q.Area_Id, Start = Now, Items = new int[FItem_Count], Respawn = new double[FItem_Count] };
            for (int i = 1; ; i++)
                if (!FRooms.Any(x => x.Area == q.Area_Id && x.Id == i)) { r.Id = i; break; }
            for (int i = 0; i < FItem_Count; i++) r.Items[i] = Item_Type(i);
            r.Flag_Time = Now + Cfg("Flag", "First", 10);
            FRooms.Add(r);
        }
        s.Seat = Array.IndexOf(r.Seats, null);
        r.Seats[s.Seat] = s;
        s.Room = r;
        s.Life = 1;
        s.GameOver = 0;
        s.Flag = 0;

        ret.Room_Id = r.Id;
        ret.Player_Data_ary = r.Seats.Select(x => x == null ? null : Player_Data(x)).ToArray();
        ret.Time_Tick = r.Tick;
        ret.Disappear_Flag_Time = r.Flag_State == 1 ? (float)(r.Flag_Time - Now) : 0;
        ret.Item_ary = Room_Items(r);
        ret.Mine_ary = r.Mines.Select(x => new TGame_Client.TCmd_Mine { Id = x.Key, Data_ary = x.Value }).ToArray();
        ret.Splotch_ary = r.Splotches.Select(x => new TGame_Client.TCmd_Splotch { Id = x.Key, Data_ary = x.Value }).ToArray();
        Send(s, ret);
        Send_Room(r, new TGame_Client.TEvent_Enter_Room { Index = s.Seat, Player_Data = Player_Data(s) }, null, s);
    }

    // Out of the room (request, new room, new login, dropped link): the others are told; an empty room goes.
    static void Leave_Room(Session s)
    {
        Room r = s.Room;
        if (r == null) return;
        r.Seats[s.Seat] = null;
        s.Room = null;
        if (r.Speaker == s) Close_Voice(r, false);
        if (r.Flag_Holder == s) Del_Flag(r);
        s.Flag = 0;
        Session master = r.Seats.FirstOrDefault(x => x != null);
        Send_Room(r, new TGame_Client.TEvent_Leave_Room { Index = s.Seat, UId = s.Acc.Id, Room_UId = master == null ? 0 : master.Acc.Id });
        if (master == null)
        {
            FRooms.Remove(r);
            Log(string.Format("room {0}-{1} closed", r.Area, r.Id));
        }
    }

    // The score the client reports is kept; levels passed give cars.
    static void Set_Score(Session s, int _score)
    {
        Account a = s.Acc;
        a.Score = _score;
        if (s.Room != null) FArea_HiScore[s.Room.Area - 1] = Math.Max(FArea_HiScore[s.Room.Area - 1], _score);
        int level = 1 + (int)Math.Sqrt(Math.Max(_score, 0) / (double)Cfg("Game", "Level_Score", 10));
        while (a.Level < level)
        {
            a.Level++;
            int car = Array.IndexOf(a.Car_Used, 0);
            if (car >= 0) a.Car_Used[car] = 1;
            TGame_Client.TEvent_Level_Up e = new TGame_Client.TEvent_Level_Up { UId = a.Id, Level = a.Level, Car_No = car >= 0 ? car : s.Car_Type };
            if (s.Room != null) Send_Room(s.Room, e); else Send(s, e);
        }
    }

    // Game requests; false when the command is not one of them.
    static bool On_Game_Cmd(Session s, TBase_Cmd _cmd, byte[] _bin)
    {
        Account a = s.Acc;
        Room r = s.Room;
        switch (_cmd)
        {
            case TGame_Client.TReq_Enter_Room q:
                On_Enter_Room(s, q);
                return true;

            case TGame_Client.TReq_Leave_Room _:
                Leave_Room(s);
                Send(s, new TGame_Client.TRet_Leave_Room());
                return true;

            case TGame_Client.TReq_Update_CarType q:
                bool allowed = Car_Owned(a, q.Car_Type) || s.Trial_Cars.Contains(q.Car_Type);
                if (allowed)
                {
                    s.Car_Type = q.Car_Type;
                    if (Car_Owned(a, q.Car_Type)) a.Car_Type = q.Car_Type;
                }
                else Log(s.Name + " car " + q.Car_Type + " neither owned nor tried, kept " + s.Car_Type);
                Send(s, new TGame_Client.TRet_Update_CarType { Car_Type = s.Car_Type });
                if (allowed && r != null) Send_Room(r, new TGame_Client.TEvent_Update_CarType { UId = a.Id, Car_Type = s.Car_Type }, null, s);
                return true;

            case TGame_Client.TReq_Update_LeaderBoard q:
                if (!a.Ranked || q.Star > a.Rank_Star || (q.Star == a.Rank_Star && q.Score > a.Rank_Score))
                {
                    a.Ranked = true;
                    a.Rank_Star = q.Star;
                    a.Rank_Score = q.Score;
                    a.Rank_DateTime = Now_Text();
                }
                Send(s, new TGame_Client.TRet_Update_LeaderBoard { Rank = Board().IndexOf(a), Level = a.Level, Star = a.Rank_Star, Score = a.Rank_Score, Update_DateTime = a.Rank_DateTime });
                return true;
        }

        if (r == null)
        {
            Log(s.Name + " not in a room, " + _cmd.Job_Id + " ignored");
            return true;
        }
        switch (_cmd)
        {
            case TGame_Client.TReq_Update_Game q:
                Update_Game(s, q, _bin);
                return true;

            case TGame_Client.TReq_Get_Item q:
                Get_Item(s, q.Id);
                return true;

            case TGame_Client.TReq_Add_Mine q:
                Add_Drop(s, r.Mines, ref a.Mine, q.Mine_Id, q.Data_ary, new TGame_Client.TEvent_Add_Mine { Mine_Id = q.Mine_Id, Data_ary = q.Data_ary });
                Send(s, new TGame_Client.TRet_Add_Mine { Mine_Id = q.Mine_Id, Mine = a.Mine });
                return true;

            case TGame_Client.TReq_Del_Mine q:
                Del_Drop(s, r.Mines, q.Mine_Id, new TGame_Client.TEvent_Del_Mine { Mine_Id = q.Mine_Id, State = 1 });
                Send(s, new TGame_Client.TRet_Del_Mine { Mine_Id = q.Mine_Id });
                return true;

            case TGame_Client.TReq_Add_Splotch q:
                Add_Drop(s, r.Splotches, ref a.Splotch, q.Splotch_Id, q.Data_ary, new TGame_Client.TEvent_Add_Splotch { Splotch_Id = q.Splotch_Id, Data_ary = q.Data_ary });
                Send(s, new TGame_Client.TRet_Add_Splotch { Splotch_Id = q.Splotch_Id, Splotch = a.Splotch });
                return true;

            case TGame_Client.TReq_Del_Splotch q:
                Del_Drop(s, r.Splotches, q.Splotch_Id, new TGame_Client.TEvent_Del_Splotch { Splotch_Id = q.Splotch_Id, State = 1 });
                Send(s, new TGame_Client.TRet_Del_Splotch { Splotch_Id = q.Splotch_Id });
                return true;

            case TGame_Client.TReq_Add_Rocket _:
                if (a.Rocket > 0) a.Rocket--;
                else Log(s.Name + " rocket refused");
                Send(s, new TGame_Client.TRet_Add_Rocket { Rocket = a.Rocket });
                return true;

            case TGame_Client.TReq_Open_Voice _:
                int record_time = Cfg("Game", "Record_Time", 10);
                if (r.Speaker == null)
                {
                    r.Speaker = s;
                    r.Speaker_End = Now + record_time + 2;      // closed here if the client does not
                    Send(s, new TGame_Client.TRet_Open_Voice { Mic_UId = a.Id, Record_Time = record_time });
                    Send_Room(r, new TGame_Client.TEvent_Open_Voice { Mic_UId = a.Id, Record_Time = record_time }, null, s);
                }
                else        // one speaker per room: the answer names the one speaking
                    Send(s, new TGame_Client.TRet_Open_Voice { Mic_UId = r.Speaker.Acc.Id, Record_Time = (int)Math.Ceiling(Math.Max(0, r.Speaker_End - 2 - Now)) });
                return true;

            case TGame_Client.TReq_Close_Voice _:
                if (r.Speaker == s) Close_Voice(r, false);
                Send(s, new TGame_Client.TRet_Close_Voice());
                return true;

            case TGame_Client.TReq_Update_Voice _:
                if (r.Speaker == s && _bin != null) Send_Room(r, new TGame_Client.TEvent_Update_Voice { UId = a.Id }, _bin, s);
                else Log(s.Name + " not the speaker, voice dropped");
                return true;
        }
        return false;
    }

    // A mine or splotch dropped (_drops: the room's mines or splotches; _stock: the account's): one from the stock,
    // and the others are told (_event).
    static void Add_Drop(Session s, Dictionary<string, float[]> _drops, ref int _stock, string _id, float[] _data, TBase_Cmd _event)
    {
        if (_stock > 0 && _id != null && _data != null && _data.Length >= 7 && !_drops.ContainsKey(_id))
        {
            _stock--;
            _drops[_id] = _data;
            Send_Room(s.Room, _event, null, s);
        }
        else Log(s.Name + " " + _event.Job_Id + " refused");
    }

    // A mine or splotch set off: gone from the room, and the others are told (_event).
    static void Del_Drop(Session s, Dictionary<string, float[]> _drops, string _id, TBase_Cmd _event)
    {
        if (_id != null && _drops.Remove(_id))
            Send_Room(s.Room, _event, null, s);
    }

    static void Update_Game(Session s, TGame_Client.TReq_Update_Game q, byte[] _bin)
    {
        Room r = s.Room;
        byte[] b = _bin ?? new byte[0];
        switch ((TGameCmd)q.Type)
        {
            case TGameCmd.Car_StartGame:            // Int32 score, Single life
                s.GameOver = 0;
                s.Flag = 0;
                if (b.Length >= 8) { s.Life = BitConverter.ToSingle(b, 4); Set_Score(s, BitConverter.ToInt32(b, 0)); }
                break;
            case TGameCmd.Update_Score:             // Int32 total, Int32 added
                if (b.Length >= 4) Set_Score(s, BitConverter.ToInt32(b, 0));
                break;
            case TGameCmd.Update_Life:              // Single life
                if (b.Length >= 4) s.Life = BitConverter.ToSingle(b, 0);
                break;
            case TGameCmd.Car_OutOfGas:
            case TGameCmd.Car_OutOfLife:
            case TGameCmd.Car_FallInToWater:
            case TGameCmd.Car_Winner:
                s.GameOver = 1;
                s.Life = 0;
                if (r.Flag_Holder == s) Del_Flag(r);
                s.Flag = 0;
                break;
            case TGameCmd.Car_Collider:             // only to the car that was hit (Id)
                Session hit = Find_Player(r, q.Id);
                if (hit != null && hit != s) Send(hit, new TGame_Client.TEvent_Update_Game { Type = q.Type, Id = q.Id, Name_Id = q.Name_Id }, _bin);
                return;
        }
        Send_Room(r, new TGame_Client.TEvent_Update_Game { Type = q.Type, Id = q.Id, Name_Id = q.Name_Id }, _bin, s);
    }

    // Coin, mine, rocket and splotch points add to the stock; the item goes for all and comes back later.
    static void Get_Item(Session s, int _id)
    {
        Room r = s.Room;
        Account a = s.Acc;
        bool flag = false;
        if (_id == r.Flag_Point && r.Flag_State == 1)
        {
            flag = true;
            r.Flag_State = 2;
            r.Flag_Holder = s;
            r.Flag_Time = Now + Cfg("Flag", "Hold", 2);
            s.Flag = Math.Clamp(r.Seats.Count(x => x != null), 1, 5);      // more players, more stars
        }
        else if (_id >= 0 && _id < FItem_Count && r.Items[_id] >= 0)
        {
            switch (r.Items[_id])
            {
                case 0: a.Coin += Cfg("Coin_Item", "Point", 10); break;
                case 1: a.Splotch += Cfg("Splotch_Item", "Point", 1); break;
                case 2: a.Mine += Cfg("Mine_Item", "Point", 1); break;
                case 3: a.Rocket += Cfg("Rocket_Item", "Point", 1); break;
            }
            r.Items[_id] = -1;
            r.Respawn[_id] = Now + Cfg("Game", "Item_Respawn", 15);
        }
        else
        {
            Log(s.Name + " item " + _id + " already gone");
            _id = -1;
        }
        Send(s, new TGame_Client.TRet_Get_Item { Id = _id, Coin = a.Coin, Mine = a.Mine, Rocket = a.Rocket, Splotch = a.Splotch });
        if (_id >= 0) Send_Room(r, new TGame_Client.TEvent_Get_Item { Id = _id }, null, s);
        if (flag) Send_Room(r, new TGame_Client.TEvent_Get_Flag { UId = a.Id, Flag = s.Flag });
    }

    static void Del_Flag(Room r)
    {
        if (r.Flag_Holder != null) r.Flag_Holder.Flag = 0;
        r.Flag_Holder = null;
        r.Flag_State = 0;
        r.Flag_Time = Now + Cfg("Flag", "Wait", 20);
        Send_Room(r, new TGame_Client.TEvent_Del_Flag());
    }

    static void Close_Voice(Room r, bool _tell_speaker)
    {
        Session s = r.Speaker;
        r.Speaker = null;
        if (_tell_speaker) Send(s, new TGame_Client.TRet_Close_Voice());
        Send_Room(r, new TGame_Client.TEvent_Close_Voice { Mic_UId = s.Acc.Id }, null, s);
    }

    // Every quarter second: items back, the flag's life cycle, voice turns that ran out.
    static void Tick_Room(Room r)
    {
        List<TGame_Client.TCmd_Item> back = new List<TGame_Client.TCmd_Item>();
        for (int i = 0; i < FItem_Count; i++)
            if (r.Items[i] < 0 && Now >= r.Respawn[i])
            {
                r.Items[i] = Item_Type(i);
                back.Add(new TGame_Client.TCmd_Item { Id = i, Type = r.Items[i] });
            }
        if (back.Count > 0) Send_Room(r, new TGame_Client.TEvent_Add_Items { Time_Tick = r.Tick, Add_Items_ary = back.ToArray() });

        if (Now >= r.Flag_Time)
            switch (r.Flag_State)
            {
                case 0:             // a new flag
                    int life = Cfg("Flag", "Time", 90);
                    r.Flag_State = 1;
                    int point = Cfg("Flag", "Point", -1);
                    r.Flag_Point = FItem_Count + (point >= 0 ? point : FRandom.Next(FItem_Points.Length / 3 - FItem_Count));
                    r.Flag_Time = Now + life;
                    Send_Room(r, new TGame_Client.TEvent_Add_Items { Time_Tick = r.Tick, Add_Items_ary = new[] { new TGame_Client.TCmd_Item { Id = r.Flag_Point, Type = 7 } } });
                    Send_Room(r, new TGame_Client.TEvent_New_Flag { Disappear_Flag_Time = life });
                    break;
                case 1:             // nobody took it: it goes from the ground too
                    Send_Room(r, new TGame_Client.TEvent_Get_Item { Id = r.Flag_Point });
                    Del_Flag(r);
                    break;
                case 2:             // the holder lasted: stars and score
                    Session h = r.Flag_Holder;
                    int stars = h.Flag, score = stars * Cfg("Flag", "Score", 100);
                    h.Acc.Star += stars;
                    r.Flag_Holder = null;
                    r.Flag_State = 0;
                    r.Flag_Time = Now + Cfg("Flag", "Wait", 20);
                    h.Flag = 0;
                    Send_Room(r, new TGame_Client.TEvent_Flag_Winner { UId = h.Acc.Id, Star = h.Acc.Star, Score = h.Acc.Score + score, Add_Star = stars, Add_Score = score });
                    Set_Score(h, h.Acc.Score + score);
                    break;
            }

        if (r.Speaker != null && Now >= r.Speaker_End) Close_Voice(r, true);
    }
}
