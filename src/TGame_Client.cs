/*
 * Client-side handler for one game-service channel of a networked car game. It builds outgoing
 * request commands, turns incoming JSON text into typed command objects, and converts server
 * replies and broadcasts into TEventArgs placed on TEventArgs.EventQueue. The singleton's
 * constructor registers OnDeserialize with TBase_Cmd and OnCmdEvent with TSocket under Cmd_Id.
 * OnDeserialize maps a job id plus JSON text to the matching nested class, and OnCmdEvent
 * dispatches a typed command to its per-job handler. Handlers update shared state before returning
 * their event args: the 32-slot Room_Player_ary, Time_Tick and Disappear_Flag_Time here, static
 * fields on TGame_Manger, and counters on TClient.Instance. The Req_ methods fill the matching
 * request class and pass it, sometimes with a binary payload, to TClient.Instance.Send_Cmd.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// Reached through the lazily created Instance. The per-room state in its fields lives as long as
/// that single object does.
/// </summary>
public class TGame_Client
{
    /// <summary>
    /// Backing field for Instance. It stays null until the first read of Instance.
    /// </summary>
    private static TGame_Client FInstance;
    /// <summary>
    /// Service key used for both callback registrations and passed to the base constructor of every
    /// command class below, so all of this class's requests, replies and events travel under one
    /// key.
    /// </summary>
    public const string Cmd_Id = "TGame_Service";

    /// <summary>
    /// Server tick value, taken from the enter-room reply and overwritten by every
    /// TEvent_Add_Items.
    /// </summary>
    public float Time_Tick;
    /// <summary>
    /// Time value for the next flag, set by the enter-room reply and by TEvent_New_Flag. It is
    /// reset to 0 when a flag is taken (TEvent_Get_Flag) or a winner is announced
    /// (TEvent_Flag_Winner).
    /// </summary>
    public float Disappear_Flag_Time;
    /// <summary>
    /// Fixed 32 slots indexed by the server's slot number; a null slot is empty. The enter-room
    /// reply clears and refills every slot, a join event fills one slot, and a leave event empties
    /// the slot whose user id matches. Reply entries past index 31 are never stored.
    /// </summary>
    public TPlayer_Data[] Room_Player_ary = new TPlayer_Data[32];

    /// <summary>
    /// The registrations happen only here. Because Instance builds the object on first read, no
    /// message for Cmd_Id reaches this class until something has read Instance.
    /// </summary>
    public TGame_Client()
    {
        TSocket.Add_CmdEvent(Cmd_Id, new TSocket.TCmdEvent_Data.TCmdEvent(this.OnCmdEvent));
        TBase_Cmd.Add_Deserialize(Cmd_Id, new TBase_Cmd.TDeserialize_Data.Deserialize(this.OnDeserialize));
    }

    public static TGame_Client Instance
    {
        get
        {
            // The first read constructs the client, and the callback registration runs as part of
            // that construction.
            if (FInstance == null)
                FInstance = new TGame_Client();
            return FInstance;
        }
    }

    /// <summary>
    /// Picks the concrete class SimpleJson should build from the job id, so the returned TBase_Cmd
    /// can later be cast back with "as" by the handlers. Every Job_Ids constant has a case,
    /// requests included. Any other job id leaves cmd null, and null is returned.
    /// </summary>
    public TBase_Cmd OnDeserialize(string _job_id, string _str)
    {
        TBase_Cmd cmd = null;
        switch (_job_id)
        {
            case Job_Ids.TReq_Enter_Room: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Enter_Room>(_str); break;
            case Job_Ids.TRet_Enter_Room: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Enter_Room>(_str); break;
            case Job_Ids.TEvent_Enter_Room: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Enter_Room>(_str); break;
            case Job_Ids.TReq_Leave_Room: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Leave_Room>(_str); break;
            case Job_Ids.TRet_Leave_Room: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Leave_Room>(_str); break;
            case Job_Ids.TEvent_Leave_Room: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Leave_Room>(_str); break;
            case Job_Ids.TReq_Update_Game: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Update_Game>(_str); break;
            case Job_Ids.TRet_Update_Game: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Update_Game>(_str); break;
            case Job_Ids.TEvent_Update_Game: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Update_Game>(_str); break;
            case Job_Ids.TReq_Update_CarType: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Update_CarType>(_str); break;
            case Job_Ids.TRet_Update_CarType: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Update_CarType>(_str); break;
            case Job_Ids.TEvent_Update_CarType: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Update_CarType>(_str); break;
            case Job_Ids.TReq_Car_Collider: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Car_Collider>(_str); break;
            case Job_Ids.TRet_Car_Collider: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Car_Collider>(_str); break;
            case Job_Ids.TEvent_Car_Collider: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Car_Collider>(_str); break;
            case Job_Ids.TReq_Get_Item: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Get_Item>(_str); break;
            case Job_Ids.TRet_Get_Item: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Get_Item>(_str); break;
            case Job_Ids.TEvent_Get_Item: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Get_Item>(_str); break;
            case Job_Ids.TEvent_Add_Items: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Add_Items>(_str); break;
            case Job_Ids.TReq_Add_Mine: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Add_Mine>(_str); break;
            case Job_Ids.TRet_Add_Mine: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Add_Mine>(_str); break;
            case Job_Ids.TEvent_Add_Mine: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Add_Mine>(_str); break;
            case Job_Ids.TReq_Del_Mine: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Del_Mine>(_str); break;
            case Job_Ids.TRet_Del_Mine: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Del_Mine>(_str); break;
            case Job_Ids.TEvent_Del_Mine: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Del_Mine>(_str); break;
            case Job_Ids.TReq_Add_Splotch: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Add_Splotch>(_str); break;
            case Job_Ids.TRet_Add_Splotch: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Add_Splotch>(_str); break;
            case Job_Ids.TEvent_Add_Splotch: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Add_Splotch>(_str); break;
            case Job_Ids.TReq_Del_Splotch: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Del_Splotch>(_str); break;
            case Job_Ids.TRet_Del_Splotch: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Del_Splotch>(_str); break;
            case Job_Ids.TEvent_Del_Splotch: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Del_Splotch>(_str); break;
            case Job_Ids.TReq_Add_Rocket: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Add_Rocket>(_str); break;
            case Job_Ids.TRet_Add_Rocket: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Add_Rocket>(_str); break;
            case Job_Ids.TEvent_Level_Up: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Level_Up>(_str); break;
            case Job_Ids.TEvent_New_Flag: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_New_Flag>(_str); break;
            case Job_Ids.TEvent_Del_Flag: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Del_Flag>(_str); break;
            case Job_Ids.TEvent_Get_Flag: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Get_Flag>(_str); break;
            case Job_Ids.TEvent_Flag_Winner: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Flag_Winner>(_str); break;
            case Job_Ids.TReq_Update_LeaderBoard: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Update_LeaderBoard>(_str); break;
            case Job_Ids.TRet_Update_LeaderBoard: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Update_LeaderBoard>(_str); break;
            case Job_Ids.TReq_Open_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Open_Voice>(_str); break;
            case Job_Ids.TRet_Open_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Open_Voice>(_str); break;
            case Job_Ids.TEvent_Open_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Open_Voice>(_str); break;
            case Job_Ids.TReq_Close_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Close_Voice>(_str); break;
            case Job_Ids.TRet_Close_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Close_Voice>(_str); break;
            case Job_Ids.TEvent_Close_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Close_Voice>(_str); break;
            case Job_Ids.TReq_Update_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Update_Voice>(_str); break;
            case Job_Ids.TRet_Update_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Update_Voice>(_str); break;
            case Job_Ids.TEvent_Update_Voice: cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Update_Voice>(_str); break;
        }
        return cmd;
    }

    /// <summary>
    /// Routes a typed command to its handler by Job_Id. Every Ret and Event job id has a case,
    /// while Req ids and unknown ids fall through with args left null. The binary payload is
    /// forwarded only for Update_Game, Update_CarType and Update_Voice events.
    /// </summary>
    public void OnCmdEvent(TBase_Cmd _cmd, byte[] _bin_data = null)
    {
        TEventArgs args = null;
        switch (_cmd.Job_Id)
        {
            case Job_Ids.TRet_Enter_Room: args = OnTRet_Enter_Room(_cmd); break;
            case Job_Ids.TEvent_Enter_Room: args = OnTEvent_Enter_Room(_cmd); break;
            case Job_Ids.TRet_Leave_Room: args = OnTRet_Leave_Room(_cmd); break;
            case Job_Ids.TEvent_Leave_Room: args = OnTEvent_Leave_Room(_cmd); break;
            case Job_Ids.TRet_Update_Game: args = OnTRet_Update_Game(_cmd); break;
            case Job_Ids.TEvent_Update_Game: args = OnTEvent_Update_Game(_cmd, _bin_data); break;
            case Job_Ids.TRet_Update_CarType: args = OnTRet_Update_CarType(_cmd); break;
            case Job_Ids.TEvent_Update_CarType: args = OnTEvent_Update_CarType(_cmd, _bin_data); break;
            case Job_Ids.TRet_Car_Collider: args = OnTRet_Car_Collider(_cmd); break;
            case Job_Ids.TEvent_Car_Collider: args = OnTEvent_Car_Collider(_cmd); break;
            case Job_Ids.TRet_Update_LeaderBoard: args = OnTRet_Update_LeaderBoard(_cmd); break;
            case Job_Ids.TRet_Open_Voice: args = OnTRet_Open_Voice(_cmd); break;
            case Job_Ids.TEvent_Open_Voice: args = OnTEvent_Open_Voice(_cmd); break;
            case Job_Ids.TRet_Update_Voice: args = OnTRet_Update_Voice(_cmd); break;
            case Job_Ids.TEvent_Update_Voice: args = OnTEvent_Update_Voice(_cmd, _bin_data); break;
            case Job_Ids.TRet_Close_Voice: args = OnTRet_Close_Voice(_cmd); break;
            case Job_Ids.TEvent_Close_Voice: args = OnTEvent_Close_Voice(_cmd); break;
            case Job_Ids.TRet_Get_Item: args = OnTRet_Get_Item(_cmd); break;
            case Job_Ids.TEvent_Get_Item: args = OnTEvent_Get_Item(_cmd); break;
            case Job_Ids.TEvent_Add_Items: args = OnTEvent_Add_Items(_cmd); break;
            case Job_Ids.TRet_Add_Mine: args = OnTRet_Add_Mine(_cmd); break;
            case Job_Ids.TEvent_Add_Mine: args = OnTEvent_Add_Mine(_cmd); break;
            case Job_Ids.TRet_Del_Mine: args = OnTRet_Del_Mine(_cmd); break;
            case Job_Ids.TEvent_Del_Mine: args = OnTEvent_Del_Mine(_cmd); break;
            case Job_Ids.TRet_Add_Splotch: args = OnTRet_Add_Splotch(_cmd); break;
            case Job_Ids.TEvent_Add_Splotch: args = OnTEvent_Add_Splotch(_cmd); break;
            case Job_Ids.TRet_Del_Splotch: args = OnTRet_Del_Splotch(_cmd); break;
            case Job_Ids.TEvent_Del_Splotch: args = OnTEvent_Del_Splotch(_cmd); break;
            case Job_Ids.TRet_Add_Rocket: args = OnTRet_Add_Rocket(_cmd); break;
            case Job_Ids.TEvent_Level_Up: args = OnTEvent_Level_Up(_cmd); break;
            case Job_Ids.TEvent_New_Flag: args = OnTEvent_New_Flag(_cmd); break;
            case Job_Ids.TEvent_Del_Flag: args = OnTEvent_Del_Flag(_cmd); break;
            case Job_Ids.TEvent_Get_Flag: args = OnTEvent_Get_Flag(_cmd); break;
            case Job_Ids.TEvent_Flag_Winner: args = OnTEvent_Flag_Winner(_cmd); break;
        }
        // Handlers that decide to ignore a message return a Noop TEventArgs rather than null, so
        // those are still queued. Only job ids without a case skip the queue.
        if (args != null)
            TEventArgs.EventQueue.Enqueue(args);
    }

    /// <summary>
    /// The reply handler reports an error unless TGame_Manger.Area_Id already equals the reply's
    /// Area_Id. This method sends the ids but does not set TGame_Manger.Area_Id itself.
    /// </summary>
    public void Req_Enter_Room(int _area_id, int _room_id)
    {
        TReq_Enter_Room req = new TReq_Enter_Room();
        req.Area_Id = _area_id;
        req.Room_Id = _room_id;
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// Counts slots holding a player with decoded user data. Empty slots and players whose
    /// User_Data is null are both left out.
    /// </summary>
    public int Get_Player_Count()
    {
        int count = 0;
        for (int i = 0; i < Room_Player_ary.Length; i++)
        {
            if (Room_Player_ary[i] != null && Room_Player_ary[i].User_Data != null)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Linear scan over all 32 slots that returns the first player whose user id matches. It
    /// returns null when no slot matches.
    /// </summary>
    public TPlayer_Data Get_Player_Data(int _uid)
    {
        // A uid of 0 is shorthand for the local owner. For example, OnTRet_Update_LeaderBoard
        // passes 0 to reach its own record.
        if (_uid == 0)
            _uid = TUsers.Instance.Owner.Id;
        for (int i = 0; i < Room_Player_ary.Length; i++)
        {
            if (Room_Player_ary[i] == null)
                continue;
            if (Room_Player_ary[i].User_Data.Id == _uid)
                return Room_Player_ary[i];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the whole room view from the server reply: player slots, area and room ids, timers,
    /// start points, item positions and items, mines and splotches. It then reports Error_Flag to
    /// listeners.
    /// </summary>
    public TEventArgs OnTRet_Enter_Room(TBase_Cmd _cmd)
    {
        TRet_Enter_Room ret = _cmd as TRet_Enter_Room;
        // Stored before any validation, so the value is applied even when the reply is later
        // flagged as an error.
        TUserCar.Record_Time = ret.Update_Data_Time;

        // Every slot is emptied first. After a failed entry the room list is therefore left empty
        // rather than holding players from the previous room.
        for (int i = 0; i < Room_Player_ary.Length; i++)
            Room_Player_ary[i] = null;

        // An area mismatch gives 1 and takes precedence even when the player list is also missing;
        // a matching area with a null list gives 2. For example, local area 3 with reply area 4
        // gives 1, and local 3 with reply 3 and no list gives 2. Otherwise the server's own
        // Error_Flag is kept unchanged.
        if (ret.Player_Data_ary == null || TGame_Manger.Area_Id != ret.Area_Id)
            ret.Error_Flag = (TGame_Manger.Area_Id != ret.Area_Id) ? 1 : 2;

        if (ret.Error_Flag == 0)
        {
            // Area and room ids are written only when the reply passed the checks above.
            TGame_Manger.Area_Id = ret.Area_Id;
            TGame_Manger.Room_Id = ret.Room_Id;
            // Reply index i fills slot i. When the reply has fewer than 32 entries the remaining
            // slots stay null from the clearing loop, and entries beyond 32 are never read.
            for (int i = 0; i < Room_Player_ary.Length; i++)
            {
                if (i >= ret.Player_Data_ary.Length)
                    continue;

                TCmd_Player_Data cmd_data = ret.Player_Data_ary[i];
                if (cmd_data != null)
                {
                    TPlayer_Data player = new TPlayer_Data();
                    player.User_Data = TUsers.Instance.Decode_Data(cmd_data.User_Data);
                    player.Car_Type = cmd_data.Car_Type;
                    player.Level = cmd_data.Level;
                    player.Star = cmd_data.Star;
                    player.Score = cmd_data.Score;
                    player.Life = cmd_data.Life;
                    player.Flag = cmd_data.Flag;
                    player.GameOver = cmd_data.GameOver;
                    Room_Player_ary[i] = player;
                    // Keeps TClient's car type in step with the owner's own record in the room.
                    if (player.User_Data.Id == TUsers.Instance.Owner.Id)
                        TClient.Instance.Car_Type = player.Car_Type;
                }
                else
                {
                    Room_Player_ary[i] = null;
                }
            }
        }

        // From here on the reply is applied whether or not Error_Flag is 0.
        Time_Tick = ret.Time_Tick;
        Disappear_Flag_Time = ret.Disappear_Flag_Time;

        // Array Clone is shallow. The TGame_Manger arrays are new arrays, but the TCmd_Item,
        // TCmd_Mine and TCmd_Splotch objects inside them are the same objects as in the reply.
        TGame_Manger.Start_Point_ary = (float[])ret.Start_Point_ary.Clone();
        TGame_Manger.Item_Point_ary = (float[])ret.Item_Point_ary.Clone();
        TGame_Manger.Item_ary = (TCmd_Item[])ret.Item_ary.Clone();
        TGame_Manger.Mine_ary = (TCmd_Mine[])ret.Mine_ary.Clone();
        TGame_Manger.Splotch_ary = (TCmd_Splotch[])ret.Splotch_ary.Clone();

        // Start points are handed to TStart_Point_Group as the raw float array; their layout is
        // left to that group.
        TStart_Point_Group.Instance.Decode_Data(TGame_Manger.Start_Point_ary);

        // Item_Point_ary is read as flat x, y, z triples, and integer division drops any trailing
        // one or two floats. For example, 7 floats give 2 positions and the seventh value is
        // ignored. Position i comes from floats 3i, 3i+1 and 3i+2, so position 1 uses indices 3, 4
        // and 5.
        TGame_Manger.Item_Pos_ary = new Vector3[TGame_Manger.Item_Point_ary.Length / 3];
        for (int i = 0; i < TGame_Manger.Item_Pos_ary.Length; i++)
        {
            TGame_Manger.Item_Pos_ary[i] = new Vector3(TGame_Manger.Item_Point_ary[i * 3],
                                                      TGame_Manger.Item_Point_ary[i * 3 + 1],
                                                      TGame_Manger.Item_Point_ary[i * 3 + 2]);
        }

        // The group is cleared before refilling, so items from a previous room are not kept.
        TItem_Group.Instance.Clear();
        foreach (TCmd_Item item in TGame_Manger.Item_ary)
        {
            // An item's Id indexes Item_Pos_ary. Ids outside that range are skipped with no log
            // and are not added to the group.
            if (item.Id < 0 || item.Id >= TGame_Manger.Item_Pos_ary.Length)
                continue;

            RaycastHit hit;
            Vector3 pos = TGame_Manger.Item_Pos_ary[item.Id];
            // Casts from one unit above the stored point straight down for one unit, and on a hit
            // snaps the item to the ground. For a stored point (2, 0.5, 4), the cast runs from (2,
            // 1.5, 4) down to (2, 0.5, 4).
            if (Physics.Raycast(pos + Vector3.up, Vector3.down, out hit, 1f))
            {
                pos = hit.point;
            }
            else
            {
                // On a miss the item keeps its stored, unsnapped position. The debug draw and log
                // only report the miss.
                Debug.DrawRay(pos + Vector3.up * 5f, Vector3.down);
                Debug.Log("No Hit!!!" + (pos + Vector3.up * 5f) + ":" + item.Id);
            }
            TItem_Group.Instance.Add(item.Id, item.Type, pos);
        }

        // Mines and splotches are decoded by their own groups from the cloned arrays.
        TMine_Item_Group.Instance.Decode_Data(TGame_Manger.Mine_ary);
        TSplotch_Item_Group.Instance.Decode_Data(TGame_Manger.Splotch_ary);

        // Error_Flag is the only value listeners receive; everything else was written to shared
        // state above.
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Enter_Room);
        args.Add("Error_Flag", ret.Error_Flag);
        return args;
    }

    /// <summary>
    /// Builds a fresh TPlayer_Data from the broadcast and stores it in the slot given by Index.
    /// Listeners receive the same object that sits in the array, so later updates to that slot's
    /// fields are visible through it. An Index outside 0 to 31 produces a queued Noop and changes
    /// nothing.
    /// </summary>
    public TEventArgs OnTEvent_Enter_Room(TBase_Cmd _cmd)
    {
        TEvent_Enter_Room evt = _cmd as TEvent_Enter_Room;
        TEventArgs args;
        if (evt.Index >= 0 && evt.Index < Room_Player_ary.Length)
        {
            TPlayer_Data player = new TPlayer_Data();
            player.User_Data = TUsers.Instance.Decode_Data(evt.Player_Data.User_Data);
            player.Car_Type = evt.Player_Data.Car_Type;
            player.Star = evt.Player_Data.Star;
            player.Score = evt.Player_Data.Score;
            player.Life = evt.Player_Data.Life;
            player.GameOver = evt.Player_Data.GameOver;
            player.Level = evt.Player_Data.Level;
            // Joining players are placed at the exact slot the server gives, replacing whatever
            // was there. Flag is not copied here: a joining player holds no flag.
            Room_Player_ary[evt.Index] = player;
            args = new TEventArgs(TEventArgs.IDs.Event_Enter_Room);
            args.Add("Player_Data", player);
        }
        else
        {
            args = new TEventArgs(TEventArgs.IDs.Noop);
        }
        return args;
    }

    /// <summary>
    /// Sends an empty leave request; the request carries no room or user ids.
    /// </summary>
    public void Req_Leave_Room()
    {
        TReq_Leave_Room req = new TReq_Leave_Room();
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// Changes no local state. Slots are emptied only by OnTEvent_Leave_Room.
    /// </summary>
    public TEventArgs OnTRet_Leave_Room(TBase_Cmd _cmd)
    {
        return new TEventArgs(TEventArgs.IDs.Ret_Leave_Room);
    }

    /// <summary>
    /// Finds the first occupied slot whose user id equals the event's UId, empties it, and stops.
    /// Slots are matched by UId; the event's Index is not used.
    /// </summary>
    public TEventArgs OnTEvent_Leave_Room(TBase_Cmd _cmd)
    {
        TEvent_Leave_Room evt = _cmd as TEvent_Leave_Room;
        TPlayer_Data player = null;
        for (int i = 0; i < Room_Player_ary.Length; i++)
        {
            if (Room_Player_ary[i] != null && Room_Player_ary[i].User_Data.Id == evt.UId)
            {
                player = Room_Player_ary[i];
                Room_Player_ary[i] = null;
                break;
            }
        }

        TEventArgs args;
        if (player != null)
        {
            // LeaveGame is set on the detached object, which is then handed to listeners so they
            // can still read the player's data after the slot is empty.
            player.LeaveGame = 1;
            args = new TEventArgs(TEventArgs.IDs.Event_Leave_Room);
            args.Add("Player_Data", player);
        }
        else
        {
            args = new TEventArgs(TEventArgs.IDs.Noop);
        }
        return args;
    }

    /// <summary>
    /// An id of 0 means the local owner. If no owner is set yet, the request is dropped silently
    /// and nothing is sent.
    /// </summary>
    public void Req_Update_Game(TGameCmd _type, int _id, string _name_id, byte[] _bin)
    {
        if (_id == 0)
        {
            if (TUsers.Instance.Owner == null)
                return;
            _id = TUsers.Instance.Owner.Id;
        }
        TReq_Update_Game req = new TReq_Update_Game();
        req.Type = (int)_type;
        req.Id = _id;
        req.Name_Id = _name_id;
        // The binary payload travels beside the JSON command and comes back to other clients as
        // the Data entry of OnTEvent_Update_Game.
        TClient.Instance.Send_Cmd(req, _bin);
    }

    public TEventArgs OnTRet_Update_Game(TBase_Cmd _cmd)
    {
        return new TEventArgs(TEventArgs.IDs.Ret_Update_Game);
    }

    /// <summary>
    /// Casts the wire int back to TGameCmd; a number with no enum member keeps its numeric value.
    /// The binary payload is passed on untouched, and it may be null.
    /// </summary>
    public TEventArgs OnTEvent_Update_Game(TBase_Cmd _cmd, byte[] _bin)
    {
        TEvent_Update_Game evt = _cmd as TEvent_Update_Game;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Update_Game);
        args.Add("Type", (TGameCmd)evt.Type);
        args.Add("Id", evt.Id);
        args.Add("Name_Id", evt.Name_Id);
        args.Add("Data", _bin);
        return args;
    }

    /// <summary>
    /// The result arrives in OnTRet_Update_CarType, which updates the local record from the value
    /// the server returns.
    /// </summary>
    public void Req_Update_CarType(int _car_type)
    {
        TReq_Update_CarType req = new TReq_Update_CarType();
        req.Car_Type = _car_type;
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// Applies the server's car type to the owner's slot if there is one, and to TClient.Instance
    /// in every case. Listeners receive the owner's id as UId.
    /// </summary>
    public TEventArgs OnTRet_Update_CarType(TBase_Cmd _cmd)
    {
        TRet_Update_CarType ret = _cmd as TRet_Update_CarType;
        TPlayer_Data player = Get_Player_Data(TUsers.Instance.Owner.Id);
        if (player != null)
            player.Car_Type = ret.Car_Type;
        TClient.Instance.Car_Type = ret.Car_Type;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Update_CarType);
        args.Add("UId", TUsers.Instance.Owner.Id);
        return args;
    }

    /// <summary>
    /// Updates another player's car type by user id. An unknown UId gives a queued Noop.
    /// </summary>
    public TEventArgs OnTEvent_Update_CarType(TBase_Cmd _cmd, byte[] _bin)
    {
        TEvent_Update_CarType evt = _cmd as TEvent_Update_CarType;
        TPlayer_Data player = Get_Player_Data(evt.UId);
        TEventArgs args;
        if (player == null)
        {
            args = new TEventArgs(TEventArgs.IDs.Noop);
        }
        else
        {
            player.Car_Type = evt.Car_Type;
            args = new TEventArgs(TEventArgs.IDs.Event_Update_CarType);
            args.Add("UId", player.User_Data.Id);
            args.Add("CarType", player.Car_Type);
        }
        return args;
    }

    /// <summary>
    /// Data_ary is already three floats long from the TReq_Car_Collider constructor, so indices 0
    /// to 2 can be written directly. It carries the force position's x, y and z in that order.
    /// </summary>
    public void Req_Car_Collider(int _uid, Vector3 _force_position)
    {
        TReq_Car_Collider req = new TReq_Car_Collider();
        req.UId = _uid;
        req.Data_ary[0] = _force_position.x;
        req.Data_ary[1] = _force_position.y;
        req.Data_ary[2] = _force_position.z;
        TClient.Instance.Send_Cmd(req, null);
    }

    public TEventArgs OnTRet_Car_Collider(TBase_Cmd _cmd)
    {
        return new TEventArgs(TEventArgs.IDs.Ret_Car_Collider);
    }

    /// <summary>
    /// Rebuilds the force position from Data_ary indices 0 to 2, the same order Req_Car_Collider
    /// writes them.
    /// </summary>
    public TEventArgs OnTEvent_Car_Collider(TBase_Cmd _cmd)
    {
        TEvent_Car_Collider evt = _cmd as TEvent_Car_Collider;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Car_Collider);
        args.Add("Force_Position", new Vector3(evt.Data_ary[0], evt.Data_ary[1], evt.Data_ary[2]));
        return args;
    }

    /// <summary>
    /// The id sent is the same item Id that OnTRet_Enter_Room uses to index Item_Pos_ary.
    /// </summary>
    public void Req_Get_Item(int _id)
    {
        TReq_Get_Item req = new TReq_Get_Item();
        req.Id = _id;
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// The four counters are overwritten with the server's totals rather than added to.
    /// </summary>
    public TEventArgs OnTRet_Get_Item(TBase_Cmd _cmd)
    {
        TRet_Get_Item ret = _cmd as TRet_Get_Item;
        TClient.Instance.Coin = ret.Coin;
        TClient.Instance.Mine = ret.Mine;
        TClient.Instance.Rocket = ret.Rocket;
        TClient.Instance.Splotch = ret.Splotch;
        return new TEventArgs(TEventArgs.IDs.Ret_Get_Item);
    }

    /// <summary>
    /// Only the item Id is forwarded; local item state is not changed here.
    /// </summary>
    public TEventArgs OnTEvent_Get_Item(TBase_Cmd _cmd)
    {
        TEvent_Get_Item evt = _cmd as TEvent_Get_Item;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Get_Item);
        args.Add("Id", evt.Id);
        return args;
    }

    /// <summary>
    /// Refreshes Time_Tick and gives listeners a shallow copy of the new item array.
    /// </summary>
    private TEventArgs OnTEvent_Add_Items(TBase_Cmd _cmd)
    {
        TEvent_Add_Items evt = _cmd as TEvent_Add_Items;
        Time_Tick = evt.Time_Tick;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Add_Items);
        args.Add("Add_Items_ary", (TCmd_Item[])evt.Add_Items_ary.Clone());
        return args;
    }

    /// <summary>
    /// Data_ary layout is position x, y, z at indices 0 to 2, then rotation x, y, z, w at indices 3
    /// to 6. OnTEvent_Add_Mine reads the same seven indices back.
    /// </summary>
    public void Req_Add_Mine(string _id, Vector3 _pos, Quaternion _rot)
    {
        TReq_Add_Mine req = new TReq_Add_Mine();
        req.Mine_Id = _id;
        req.Data_ary = new float[7];
        req.Data_ary[0] = _pos.x;
        req.Data_ary[1] = _pos.y;
        req.Data_ary[2] = _pos.z;
        req.Data_ary[3] = _rot.x;
        req.Data_ary[4] = _rot.y;
        req.Data_ary[5] = _rot.z;
        req.Data_ary[6] = _rot.w;
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// The owner's mine count is replaced with the server's value, and the confirmed Mine_Id is
    /// passed on.
    /// </summary>
    public TEventArgs OnTRet_Add_Mine(TBase_Cmd _cmd)
    {
        TRet_Add_Mine ret = _cmd as TRet_Add_Mine;
        TClient.Instance.Mine = ret.Mine;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Add_Mine);
        args.Add("Mine_Id", ret.Mine_Id);
        return args;
    }

    /// <summary>
    /// Rebuilds a Vector3 from indices 0 to 2 and a Quaternion from indices 3 to 6 of the
    /// seven-float layout written by Req_Add_Mine.
    /// </summary>
    public TEventArgs OnTEvent_Add_Mine(TBase_Cmd _cmd)
    {
        TEvent_Add_Mine evt = _cmd as TEvent_Add_Mine;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Add_Mine);
        args.Add("Mine_Id", evt.Mine_Id);
        args.Add("Position", new Vector3(evt.Data_ary[0], evt.Data_ary[1], evt.Data_ary[2]));
        args.Add("Rotation", new Quaternion(evt.Data_ary[3], evt.Data_ary[4], evt.Data_ary[5], evt.Data_ary[6]));
        return args;
    }

    /// <summary>
    /// Sends only the mine's string id; no position is included.
    /// </summary>
    public void Req_Del_Mine(string _mine_id)
    {
        TReq_Del_Mine req = new TReq_Del_Mine();
        req.Mine_Id = _mine_id;
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// Forwards the confirmed Mine_Id without changing local counters.
    /// </summary>
    public TEventArgs OnTRet_Del_Mine(TBase_Cmd _cmd)
    {
        TRet_Del_Mine ret = _cmd as TRet_Del_Mine;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Del_Mine);
        args.Add("Mine_Id", ret.Mine_Id);
        return args;
    }

    /// <summary>
    /// Forwards only Mine_Id to listeners.
    /// </summary>
    public TEventArgs OnTEvent_Del_Mine(TBase_Cmd _cmd)
    {
        Debug.Log("OnTEvent_Del_Mine");
        TEvent_Del_Mine evt = _cmd as TEvent_Del_Mine;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Del_Mine);
        args.Add("Mine_Id", evt.Mine_Id);
        return args;
    }

    /// <summary>
    /// Uses the same seven-float layout as Req_Add_Mine: position at indices 0 to 2, rotation x, y,
    /// z, w at indices 3 to 6.
    /// </summary>
    public void Req_Add_Splotch(string _id, Vector3 _pos, Quaternion _rot)
    {
        TReq_Add_Splotch req = new TReq_Add_Splotch();
        req.Splotch_Id = _id;
        req.Data_ary = new float[7];
        req.Data_ary[0] = _pos.x;
        req.Data_ary[1] = _pos.y;
        req.Data_ary[2] = _pos.z;
        req.Data_ary[3] = _rot.x;
        req.Data_ary[4] = _rot.y;
        req.Data_ary[5] = _rot.z;
        req.Data_ary[6] = _rot.w;
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// The owner's splotch count is replaced with the server's value before the event is built.
    /// </summary>
    public TEventArgs OnTRet_Add_Splotch(TBase_Cmd _cmd)
    {
        TRet_Add_Splotch ret = _cmd as TRet_Add_Splotch;
        TClient.Instance.Splotch = ret.Splotch;
        Debug.Log(TClient.Instance.Splotch);
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Add_Splotch);
        args.Add("Splotch_Id", ret.Splotch_Id);
        return args;
    }

    /// <summary>
    /// Reads the seven-float layout written by Req_Add_Splotch back into a Vector3 and a
    /// Quaternion.
    /// </summary>
    public TEventArgs OnTEvent_Add_Splotch(TBase_Cmd _cmd)
    {
        TEvent_Add_Splotch evt = _cmd as TEvent_Add_Splotch;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Add_Splotch);
        args.Add("Splotch_Id", evt.Splotch_Id);
        args.Add("Position", new Vector3(evt.Data_ary[0], evt.Data_ary[1], evt.Data_ary[2]));
        args.Add("Rotation", new Quaternion(evt.Data_ary[3], evt.Data_ary[4], evt.Data_ary[5], evt.Data_ary[6]));
        return args;
    }

    /// <summary>
    /// The parameter is sent as Splotch_Id.
    /// </summary>
    public void Req_Del_Splotch(string _mine_id)
    {
        TReq_Del_Splotch req = new TReq_Del_Splotch();
        req.Splotch_Id = _mine_id;
        TClient.Instance.Send_Cmd(req, null);
    }

    public TEventArgs OnTRet_Del_Splotch(TBase_Cmd _cmd)
    {
        TRet_Del_Splotch ret = _cmd as TRet_Del_Splotch;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Del_Splotch);
        args.Add("Splotch_Id", ret.Splotch_Id);
        return args;
    }

    public TEventArgs OnTEvent_Del_Splotch(TBase_Cmd _cmd)
    {
        TEvent_Del_Splotch evt = _cmd as TEvent_Del_Splotch;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Del_Splotch);
        args.Add("Splotch_Id", evt.Splotch_Id);
        return args;
    }

    /// <summary>
    /// The request has no fields. The server's reply carries the new rocket count.
    /// </summary>
    public void Req_Add_Rocket()
    {
        TReq_Add_Rocket req = new TReq_Add_Rocket();
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// The owner's rocket count is replaced with the server's value.
    /// </summary>
    public TEventArgs OnTRet_Add_Rocket(TBase_Cmd _cmd)
    {
        TRet_Add_Rocket ret = _cmd as TRet_Add_Rocket;
        TClient.Instance.Rocket = ret.Rocket;
        return new TEventArgs(TEventArgs.IDs.Ret_Add_Rocket);
    }

    /// <summary>
    /// Sets the player's new level. For the owner, the bounds check keeps Car_No a valid index:
    /// with four entries in Car_Used_List, Car_No 2 marks entry 2, while Car_No 4 or -1 is skipped.
    /// </summary>
    public TEventArgs OnTEvent_Level_Up(TBase_Cmd _cmd)
    {
        TEvent_Level_Up evt = _cmd as TEvent_Level_Up;
        TPlayer_Data player = Get_Player_Data(evt.UId);
        if (player != null)
        {
            player.Level = evt.Level;
            // Car_Used_List holds a flag per car number: the owner's new car is marked as used.
            // The event is queued whether or not the player is found.
            if (evt.UId == TUsers.Instance.Owner.Id && evt.Car_No >= 0 && evt.Car_No < TClient.Instance.Car_Used_List.Count)
                TClient.Instance.Car_Used_List[evt.Car_No] = 1;
        }
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Level_Up);
        args.Add("UId", evt.UId);
        args.Add("Level", evt.Level);
        args.Add("Car_No", evt.Car_No);
        return args;
    }

    /// <summary>
    /// Only the next-flag time is stored; no player state changes.
    /// </summary>
    public TEventArgs OnTEvent_New_Flag(TBase_Cmd _cmd)
    {
        TEvent_New_Flag evt = _cmd as TEvent_New_Flag;
        Disappear_Flag_Time = evt.Disappear_Flag_Time;
        return new TEventArgs(TEventArgs.IDs.Event_New_Flag);
    }

    /// <summary>
    /// Sets the flag value on the taker's record and zeroes Disappear_Flag_Time. Other players'
    /// Flag values are not touched here; they are cleared only by OnTEvent_Flag_Winner.
    /// </summary>
    public TEventArgs OnTEvent_Get_Flag(TBase_Cmd _cmd)
    {
        TEvent_Get_Flag evt = _cmd as TEvent_Get_Flag;
        TPlayer_Data player = Get_Player_Data(evt.UId);
        if (player != null)
            player.Flag = evt.Flag;
        Disappear_Flag_Time = 0f;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Get_Flag);
        args.Add("UId", evt.UId);
        return args;
    }

    /// <summary>
    /// Carries no data and changes no state; it only signals listeners.
    /// </summary>
    public TEventArgs OnTEvent_Del_Flag(TBase_Cmd _cmd)
    {
        return new TEventArgs(TEventArgs.IDs.Event_Del_Flag);
    }

    /// <summary>
    /// The winner's totals (Star, Score) and deltas (Add_Star, Add_Score) are copied from the
    /// event. Then every occupied slot's Flag is reset to 0, including the winner's, and the flag
    /// timer is zeroed.
    /// </summary>
    public TEventArgs OnTEvent_Flag_Winner(TBase_Cmd _cmd)
    {
        TEvent_Flag_Winner evt = _cmd as TEvent_Flag_Winner;
        TPlayer_Data player = Get_Player_Data(evt.UId);
        if (player != null)
        {
            player.Star = evt.Star;
            player.Score = evt.Score;
            player.Add_Star = evt.Add_Star;
            player.Add_Score = evt.Add_Score;
        }
        for (int i = 0; i < Room_Player_ary.Length; i++)
        {
            if (Room_Player_ary[i] != null)
                Room_Player_ary[i].Flag = 0;
        }
        Disappear_Flag_Time = 0f;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Flag_Winner);
        args.Add("UId", evt.UId);
        return args;
    }

    /// <summary>
    /// Parameters come in score, star order and are assigned to the Star and Score fields by name,
    /// so the field order in the class does not matter.
    /// </summary>
    public void Req_Update_LeaderBoard(int _score, int _star)
    {
        TReq_Update_LeaderBoard req = new TReq_Update_LeaderBoard();
        req.Star = _star;
        req.Score = _score;
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// Get_Player_Data(0) resolves to the owner. Rank, level, score and star are applied only if
    /// the owner has a slot in the room.
    /// </summary>
    public TEventArgs OnTRet_Update_LeaderBoard(TBase_Cmd _cmd)
    {
        TRet_Update_LeaderBoard ret = _cmd as TRet_Update_LeaderBoard;
        TPlayer_Data player = Get_Player_Data(0);
        if (player != null)
        {
            player.Rank = ret.Rank;
            player.Level = ret.Level;
            player.Score = ret.Score;
            player.Star = ret.Star;
        }
        return new TEventArgs(TEventArgs.IDs.Ret_Update_LeaderBoard);
    }

    /// <summary>
    /// A zero-length buffer is not sent. Otherwise an empty command goes out with the audio bytes
    /// as its binary payload.
    /// </summary>
    public void Req_Update_Voice(byte[] _bin)
    {
        if (_bin.Length == 0)
            return;
        TReq_Update_Voice req = new TReq_Update_Voice();
        TClient.Instance.Send_Cmd(req, _bin);
    }

    /// <summary>
    /// Changes no state; it only signals listeners.
    /// </summary>
    private TEventArgs OnTRet_Update_Voice(TBase_Cmd _cmd)
    {
        return new TEventArgs(TEventArgs.IDs.Ret_Update_Voice);
    }

    /// <summary>
    /// Passes the sender's UId and the received bytes to listeners unchanged.
    /// </summary>
    private TEventArgs OnTEvent_Update_Voice(TBase_Cmd _cmd, byte[] _bin_data)
    {
        TEvent_Update_Voice evt = _cmd as TEvent_Update_Voice;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Update_Voice);
        args.Add("UId", evt.UId);
        args.Add("Bin_Data", _bin_data);
        return args;
    }

    /// <summary>
    /// The server answers with the microphone holder's id and a record time, handled in
    /// OnTRet_Open_Voice.
    /// </summary>
    public void Req_Open_Voice()
    {
        TReq_Open_Voice req = new TReq_Open_Voice();
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// Stores the server-chosen microphone holder in TGame_Manger and passes it on together with
    /// Record_Time.
    /// </summary>
    private TEventArgs OnTRet_Open_Voice(TBase_Cmd _cmd)
    {
        TRet_Open_Voice ret = _cmd as TRet_Open_Voice;
        TGame_Manger.Mic_UId = ret.Mic_UId;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Open_Voice);
        args.Add("Mic_UId", ret.Mic_UId);
        args.Add("Record_Time", ret.Record_Time);
        return args;
    }

    /// <summary>
    /// Applies the same state change as OnTRet_Open_Voice for a broadcast from another client.
    /// </summary>
    private TEventArgs OnTEvent_Open_Voice(TBase_Cmd _cmd)
    {
        TEvent_Open_Voice evt = _cmd as TEvent_Open_Voice;
        TGame_Manger.Mic_UId = evt.Mic_UId;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Open_Voice);
        args.Add("Mic_UId", evt.Mic_UId);
        args.Add("Record_Time", evt.Record_Time);
        return args;
    }

    /// <summary>
    /// The reply clears the microphone holder locally.
    /// </summary>
    public void Req_Close_Voice()
    {
        TReq_Close_Voice req = new TReq_Close_Voice();
        TClient.Instance.Send_Cmd(req, null);
    }

    /// <summary>
    /// The reply carries no id, so the microphone holder is cleared to 0 and listeners are given
    /// the owner's id.
    /// </summary>
    private TEventArgs OnTRet_Close_Voice(TBase_Cmd _cmd)
    {
        TGame_Manger.Mic_UId = 0;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Ret_Close_Voice);
        args.Add("Mic_UId", TUsers.Instance.Owner.Id);
        return args;
    }

    /// <summary>
    /// Clears the microphone holder to 0 whatever id the event names. The event's Mic_UId is only
    /// forwarded.
    /// </summary>
    private TEventArgs OnTEvent_Close_Voice(TBase_Cmd _cmd)
    {
        TEvent_Close_Voice evt = _cmd as TEvent_Close_Voice;
        TGame_Manger.Mic_UId = 0;
        TEventArgs args = new TEventArgs(TEventArgs.IDs.Event_Close_Voice);
        args.Add("Mic_UId", evt.Mic_UId);
        return args;
    }

    /// <summary>
    /// Each constant's value equals its own name and the nested class of the same name. A new
    /// command needs a constant here, a case in OnDeserialize, a case in OnCmdEvent if it is a Ret
    /// or Event, and a class that passes the constant to TBase_Cmd.
    /// </summary>
    public class Job_Ids
    {
        public const string TReq_Enter_Room = "TReq_Enter_Room";
        public const string TRet_Enter_Room = "TRet_Enter_Room";
        public const string TEvent_Enter_Room = "TEvent_Enter_Room";        

        public const string TReq_Leave_Room = "TReq_Leave_Room";
        public const string TRet_Leave_Room = "TRet_Leave_Room";
        public const string TEvent_Leave_Room = "TEvent_Leave_Room";

        public const string TReq_Update_Game = "TReq_Update_Game";
        public const string TRet_Update_Game = "TRet_Update_Game";
        public const string TEvent_Update_Game = "TEvent_Update_Game";

        public const string TReq_Update_CarType = "TReq_Update_CarType";
        public const string TRet_Update_CarType = "TRet_Update_CarType";
        public const string TEvent_Update_CarType = "TEvent_Update_CarType";

        public const string TReq_Car_Collider = "TReq_Car_Collider";
        public const string TRet_Car_Collider = "TRet_Car_Collider";
        public const string TEvent_Car_Collider = "TEvent_Car_Collider";

        public const string TReq_Get_Item = "TReq_Get_Item";
        public const string TRet_Get_Item = "TRet_Get_Item";
        public const string TEvent_Get_Item = "TEvent_Get_Item";

        public const string TEvent_Add_Items = "TEvent_Add_Items";

        public const string TReq_Add_Mine = "TReq_Add_Mine";
        public const string TRet_Add_Mine = "TRet_Add_Mine";
        public const string TEvent_Add_Mine = "TEvent_Add_Mine";

        public const string TReq_Del_Mine = "TReq_Del_Mine";
        public const string TRet_Del_Mine = "TRet_Del_Mine";
        public const string TEvent_Del_Mine = "TEvent_Del_Mine";
        
        public const string TReq_Add_Splotch = "TReq_Add_Splotch";
        public const string TRet_Add_Splotch = "TRet_Add_Splotch";
        public const string TEvent_Add_Splotch = "TEvent_Add_Splotch";

        public const string TReq_Del_Splotch = "TReq_Del_Splotch";
        public const string TRet_Del_Splotch = "TRet_Del_Splotch";
        public const string TEvent_Del_Splotch = "TEvent_Del_Splotch";

        public const string TReq_Add_Rocket = "TReq_Add_Rocket";
        public const string TRet_Add_Rocket = "TRet_Add_Rocket";        

        public const string TEvent_Level_Up = "TEvent_Level_Up";

        public const string TEvent_New_Flag = "TEvent_New_Flag";
        public const string TEvent_Get_Flag = "TEvent_Get_Flag";
        public const string TEvent_Del_Flag = "TEvent_Del_Flag";
        public const string TEvent_Flag_Winner = "TEvent_Flag_Winner";

        public const string TReq_Update_LeaderBoard = "TReq_Update_LeaderBoard";
        public const string TRet_Update_LeaderBoard = "TRet_Update_LeaderBoard";

        public const string TReq_Open_Voice = "TReq_Open_Voice";
        public const string TRet_Open_Voice = "TRet_Open_Voice";
        public const string TEvent_Open_Voice = "TEvent_Open_Voice";

        public const string TReq_Close_Voice = "TReq_Close_Voice";
        public const string TRet_Close_Voice = "TRet_Close_Voice";
        public const string TEvent_Close_Voice = "TEvent_Close_Voice";  

        public const string TReq_Update_Voice = "TReq_Update_Voice";
        public const string TRet_Update_Voice = "TRet_Update_Voice";
        public const string TEvent_Update_Voice = "TEvent_Update_Voice";        
    }

    /// <summary>
    /// Wire form of one player. User_Data is turned into a TUser by TUsers.Decode_Data when a
    /// TPlayer_Data is built.
    /// </summary>
    public class TCmd_Player_Data
    {
        public TClient.TCmd_User_Data User_Data;
        public int Car_Type;
        public int Level;
        public int Star;
        public int Score;
        public float Life;
        public int Flag;
        public int GameOver;
    }

    #region Enter_Room
    /// <summary>
    /// Sent by Req_Enter_Room with the area and room to join.
    /// </summary>
    public class TReq_Enter_Room : TBase_Cmd
    {
        public int Area_Id;
        public int Room_Id;

        public TReq_Enter_Room()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Enter_Room)
        {
        }
    }
    /// <summary>
    /// Id indexes the item positions built from Item_Point_ary; Type is passed to TItem_Group.Add.
    /// </summary>
    public class TCmd_Item
    {
        public int Id;
        public int Type;               
    }
    /// <summary>
    /// Data_ary is handed to TMine_Item_Group.Decode_Data as part of the whole mine array.
    /// </summary>
    public class TCmd_Mine
    {
        public string Id;
        public float[] Data_ary;
    }
    public class TCmd_Splotch
    {
        public string Id;
        public float[] Data_ary;
    }
    /// <summary>
    /// Error_Flag is 0 on success. The client may overwrite it with 1 for an area mismatch or 2 for
    /// a missing player list.
    /// </summary>
    public class TRet_Enter_Room : TBase_Cmd
    {
        public int Error_Flag;
        public int Area_Id;
        public int Room_Id;

        public float Update_Data_Time; // 更新汽車屬性時間        
        public TCmd_Player_Data[] Player_Data_ary;

        public float Time_Tick;
        public float Disappear_Flag_Time; //旗子下次出現時間

        public float[] Start_Point_ary; //出發點
        public float[] Item_Point_ary; //道具點
        public TCmd_Item[] Item_ary; //道具集合
        public TCmd_Mine[] Mine_ary; //地雷集合
        public TCmd_Splotch[] Splotch_ary; //油污集合

        public TRet_Enter_Room()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Enter_Room)
        {
        }
    }
    /// <summary>
    /// Index is the Room_Player_ary slot for the joining player; values outside 0 to 31 are
    /// ignored.
    /// </summary>
    public class TEvent_Enter_Room : TBase_Cmd
    {
        public int Index;
        public TCmd_Player_Data Player_Data;

        public TEvent_Enter_Room()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Enter_Room)
        {
        }
    }

    /// <summary>
    /// Client-side record of one player in the room, built from TCmd_Player_Data and later updated
    /// in place by the event handlers.
    /// </summary>
    public class TPlayer_Data
    {
        public TUser User_Data;
        public int Car_Type;
        public int Add_Life;
        public int Add_Star;
        public int Add_Score;
        public int Flag; //旗子可以拿到的星星數
        public int Rank; // 個人排行榜文名次
        public int Level;
        public int Star;
        public int Score;        
        public float Life;        
        public float Life_fillAmount;        
        public float Display_Time;
        public int GameOver;
        public int LeaveGame;        
        public string State = string.Empty;//狀態

        public System.Collections.Generic.Queue<byte[]> Data_Queue; // 播放訊號        

        /// <summary>
        /// The queue is created here, so every player record has a non-null Data_Queue.
        /// </summary>
        public TPlayer_Data()
        {
            this.Data_Queue = new System.Collections.Generic.Queue<byte[]>();
        }

        /// <summary>
        /// Stored per user in TGameData under the key "BlockVoice_" plus the user id, so user 42
        /// uses "BlockVoice_42". The getter defaults to false. The setter saves at once, so the
        /// value persists without a separate save call. Both accessors read User_Data.Id, so
        /// User_Data must already be set.
        /// </summary>
        public bool BlockVoice_Flag
        {
            set
            {
                TGameData.Instance.SetBool(string.Format("BlockVoice_{0}", this.User_Data.Id), value);
                TGameData.Instance.Save();
            }
            get
            {
                return TGameData.Instance.GetBool(string.Format("BlockVoice_{0}", this.User_Data.Id), false);
            }
        }
    }
    #endregion    

    #region Leave_Room
    /// <summary>
    /// Has no fields; the server identifies the leaving client itself.
    /// </summary>
    public class TReq_Leave_Room : TBase_Cmd
    {
        public TReq_Leave_Room()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Leave_Room)
        {
        }
    }
    public class TRet_Leave_Room : TBase_Cmd
    {
        public TRet_Leave_Room()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Leave_Room)
        {
        }
    }
    /// <summary>
    /// The handler matches the leaving player by UId, not by Index.
    /// </summary>
    public class TEvent_Leave_Room : TBase_Cmd
    {
        public int Index;
        public int UId;
        public int Room_UId; // 房主UID

        public TEvent_Leave_Room()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Leave_Room)
        {
        }
    }
    #endregion

    #region Update_Game    
    /// <summary>
    /// Type carries a TGameCmd value as an int. Id is the target user, filled with the owner's id
    /// when 0 is passed to Req_Update_Game.
    /// </summary>
    public class TReq_Update_Game : TBase_Cmd
    {
        public int Type;
        public int Id;
        public string Name_Id;
        public TReq_Update_Game()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Update_Game)
        {
        }
    }
    public class TRet_Update_Game : TBase_Cmd
    {
        public int Type;        
        public TRet_Update_Game()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Update_Game)
        {
        }
    }
    public class TEvent_Update_Game : TBase_Cmd
    {
        public int Type;
        public int Id;
        public string Name_Id;        
        public TEvent_Update_Game()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Update_Game)
        {
        }
    }
    #endregion   

    #region Update_CarType    
    public class TReq_Update_CarType : TBase_Cmd
    {
        public int Car_Type;

        public TReq_Update_CarType()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Update_CarType)
        {
        }
    }
    public class TRet_Update_CarType : TBase_Cmd
    {
        public int Car_Type;
        public TRet_Update_CarType()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Update_CarType)
        {
        }
    }
    public class TEvent_Update_CarType : TBase_Cmd
    {
        public int UId;
        public int Car_Type;
        public TEvent_Update_CarType()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Update_CarType)
        {
        }
    }
    #endregion

    #region Car_Collider
    /// <summary>
    /// Unlike the other request classes, Data_ary is allocated here with length 3 so
    /// Req_Car_Collider can write its indices directly.
    /// </summary>
    public class TReq_Car_Collider : TBase_Cmd
    {
        public int UId;
        public float[] Data_ary;

        public TReq_Car_Collider()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Car_Collider)
        {
            this.Data_ary = new float[3];
        }
    }
    public class TRet_Car_Collider : TBase_Cmd
    {
        public TRet_Car_Collider()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Car_Collider)
        {
        }
    }
    /// <summary>
    /// Data_ary holds the force position, read at indices 0 to 2.
    /// </summary>
    public class TEvent_Car_Collider : TBase_Cmd
    {
        public float[] Data_ary;
        public TEvent_Car_Collider()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Car_Collider)
        {
        }
    }
    #endregion

    #region Get_Item
    public class TReq_Get_Item : TBase_Cmd
    {
        public int Id;
        public TReq_Get_Item()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Get_Item)
        {
        }
    }

    public class TRet_Get_Item : TBase_Cmd
    {
        public int Id;        
        public int Coin;
        public int Mine;
        public int Rocket;
        public int Splotch;
        public TRet_Get_Item()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Get_Item)
        {
        }
    }

    public class TEvent_Get_Item : TBase_Cmd
    {
        public int Id; // 道具Id
        public TEvent_Get_Item()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Get_Item)
        {
        }
    }
        
    /// <summary>
    /// Time_Tick replaces TGame_Client.Time_Tick; Add_Items_ary is passed on as a shallow copy.
    /// </summary>
    public class TEvent_Add_Items : TBase_Cmd
    {       
        public float Time_Tick;
        public TCmd_Item[] Add_Items_ary;
        
        public TEvent_Add_Items()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Add_Items)
        {
        }
    }
    #endregion

    #region 埋地雷
    /// <summary>
    /// Data_ary is left null here and allocated with seven floats by Req_Add_Mine.
    /// </summary>
    public class TReq_Add_Mine : TBase_Cmd
    {
        public string Mine_Id;
        public float[] Data_ary;
        public TReq_Add_Mine()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Add_Mine)
        {
        }
    }

    public class TRet_Add_Mine : TBase_Cmd
    {
        public string Mine_Id;
        public int Mine;
        public TRet_Add_Mine()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Add_Mine)
        {
        }
    }

    public class TEvent_Add_Mine : TBase_Cmd
    {        
        public string Mine_Id;
        public float[] Data_ary;
        public TEvent_Add_Mine()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Add_Mine)
        {
        }
    }
    #endregion    

    #region 地雷引爆
    public class TReq_Del_Mine : TBase_Cmd
    {       
        public string Mine_Id;
        public TReq_Del_Mine()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Del_Mine)
        {
        }
    }

    public class TRet_Del_Mine : TBase_Cmd
    {
        public string Mine_Id;
        public TRet_Del_Mine()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Del_Mine)
        {
        }
    }

    public class TEvent_Del_Mine : TBase_Cmd
    {        
        public string Mine_Id;
        public int State; //爆炸狀態 1
        public TEvent_Del_Mine()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Del_Mine)
        {
        }
    }
    #endregion    


    #region 撒油
    /// <summary>
    /// Data_ary is left null here and allocated with seven floats by Req_Add_Splotch.
    /// </summary>
    public class TReq_Add_Splotch : TBase_Cmd
    {
        public string Splotch_Id;
        public float[] Data_ary;
        public TReq_Add_Splotch()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Add_Splotch)
        {
        }
    }

    public class TRet_Add_Splotch : TBase_Cmd
    {
        public string Splotch_Id;        
        public int Splotch;
        public TRet_Add_Splotch()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Add_Splotch)
        {
        }
    }

    public class TEvent_Add_Splotch : TBase_Cmd
    {
        public string Splotch_Id;
        public float[] Data_ary;
        public TEvent_Add_Splotch()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Add_Splotch)
        {
        }
    }
    #endregion

    #region 油污刪除
    public class TReq_Del_Splotch : TBase_Cmd
    {
        public string Splotch_Id;
        public TReq_Del_Splotch()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Del_Splotch)
        {
        }
    }

    public class TRet_Del_Splotch : TBase_Cmd
    {
        public string Splotch_Id;
        public TRet_Del_Splotch()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Del_Splotch)
        {
        }
    }

    public class TEvent_Del_Splotch : TBase_Cmd
    {
        public string Splotch_Id;
        public int State; //踩到油污狀態 1
        public TEvent_Del_Splotch()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Del_Splotch)
        {
        }
    }
    #endregion

    #region 火箭炮
    public class TReq_Add_Rocket : TBase_Cmd
    {
        public TReq_Add_Rocket()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Add_Rocket)
        {
        }
    }

    public class TRet_Add_Rocket : TBase_Cmd
    {
        public int Rocket;
        public TRet_Add_Rocket()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Add_Rocket)
        {
        }
    }
    #endregion

    #region 玩家升級
    /// <summary>
    /// Car_No is used as an index into TClient.Instance.Car_Used_List for the owner, after a bounds
    /// check.
    /// </summary>
    public class TEvent_Level_Up : TBase_Cmd
    {
        public int UId;
        public int Level;
        public int Car_No;
        public TEvent_Level_Up()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Level_Up)
        {
        }
    }
    #endregion

    #region 旗子
    public class TEvent_New_Flag : TBase_Cmd
    {
        public float Disappear_Flag_Time;
        public TEvent_New_Flag()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_New_Flag)
        {
        }
    }    
    public class TEvent_Get_Flag : TBase_Cmd
    {
        public int UId;
        public int Flag;//可以獲得的星星數量
        public TEvent_Get_Flag()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Get_Flag)
        {
        }
    }
    public class TEvent_Del_Flag : TBase_Cmd
    {
        public TEvent_Del_Flag()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Del_Flag)
        {
        }
    }
    /// <summary>
    /// Star and Score are the winner's totals; Add_Star and Add_Score are the amounts gained. All
    /// four are copied to the winner's record.
    /// </summary>
    public class TEvent_Flag_Winner : TBase_Cmd
    {
        public int UId;
        public int Star;
        public int Score;
        public int Add_Star;
        public int Add_Score;
        public TEvent_Flag_Winner()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Flag_Winner)
        {
        }
    }
    #endregion

    #region 更新排行榜
    public class TReq_Update_LeaderBoard : TBase_Cmd
    {
        public int Star;
        public int Score;
        public TReq_Update_LeaderBoard()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Update_LeaderBoard)
        {
        }
    }

    /// <summary>
    /// The handler copies Rank, Level, Star and Score into the owner's record; Update_DateTime is
    /// not read there.
    /// </summary>
    public class TRet_Update_LeaderBoard : TBase_Cmd
    {
        public int Rank;
        public int Level;
        public int Star;
        public int Score;
        public string Update_DateTime;
        public TRet_Update_LeaderBoard()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Update_LeaderBoard)
        {
        }
    }
    #endregion

    #region 開啟語音
    public class TReq_Open_Voice : TBase_Cmd
    {
        public TReq_Open_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Open_Voice)
        {
        }
    }

    /// <summary>
    /// Mic_UId is the user who now holds the microphone; it is written to TGame_Manger.Mic_UId.
    /// </summary>
    public class TRet_Open_Voice : TBase_Cmd
    {        
        public int Mic_UId;       
        public int Record_Time;
        public TRet_Open_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Open_Voice)
        {
        }
    }

    public class TEvent_Open_Voice : TBase_Cmd
    {        
        public int Mic_UId;
        public int Record_Time;
        public TEvent_Open_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Open_Voice)
        {
        }
    }
    #endregion

    #region 關閉語音
    public class TReq_Close_Voice : TBase_Cmd
    {
        public TReq_Close_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Close_Voice)
        {
        }
    }

    public class TRet_Close_Voice : TBase_Cmd
    {
        public TRet_Close_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Close_Voice)
        {
        }
    }

    public class TEvent_Close_Voice : TBase_Cmd
    {
        public int Mic_UId;
        public TEvent_Close_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Close_Voice)
        {
        }
    }
    #endregion

    #region 更新語音
    public class TReq_Update_Voice : TBase_Cmd
    {
        public TReq_Update_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TReq_Update_Voice)
        {
        }
    }

    public class TRet_Update_Voice : TBase_Cmd
    {
        public TRet_Update_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TRet_Update_Voice)
        {
        }
    }

    public class TEvent_Update_Voice : TBase_Cmd
    {       
        public int UId;
        public TEvent_Update_Voice()
            : base(TGame_Client.Cmd_Id, Job_Ids.TEvent_Update_Voice)
        {
        }
    }
    #endregion 

    /// <summary>
    /// These numbers travel as TReq_Update_Game.Type and are cast back in OnTEvent_Update_Game, so
    /// renumbering a member changes what is sent and how incoming values are read.
    /// </summary>
    public enum TGameCmd
    {
        Noop = 0,
        Car_Move = 1,
        Update_Score = 2,
        Update_Life = 3,
        Car_Collider = 4,
        Car_FallInToWater = 5,
        Car_OutOfGas = 6,
        Car_OutOfLife = 7,
        Car_StartGame = 8,        
        Rock_Move = 9,
        Rock_Disappear = 10,
        Car_Winner = 11
    }

    public enum TPlayerState
    {
        StartGame = 0,
        JoinGame = 1,
        LeaveGame = 2,      
        Update_Score = 3,
        Add_Life = 4,
        OutOfLife = 5,
        OutOfGas = 6,
        FallInToWater = 7,
        Level_Up = 8,
        Winner = 9
    }
}
