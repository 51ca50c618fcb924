/*
 * Keeps one game-server client: it opens the socket connection, sends request commands, and turns
 * the server's replies and pushed messages into TEventArgs entries on the shared
 * TEventArgs.EventQueue. Each message type is a nested TBase_Cmd subclass tagged with Cmd_Id and a
 * Job_Ids string. OnDeserialize rebuilds the typed object from JSON, and OnCmdEvent routes it to a
 * handler by that string. A successful login reply copies the player's account, inventory and
 * price values into public fields here and into TUsers, TGameData and TGame_Ini. Send_Queue_Cmd
 * and Check_Queue_Cmd keep at most one queued command outstanding, and any disconnect empties that
 * queue.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;

public class TClient
{
    /// <summary>
    /// These are the values for Binding_Account; GUESTPLAYER is also what the property returns when
    /// nothing has been stored.
    /// </summary>
    public const string GUESTPLAYER = "GuestPlayer";
    public const string GOOGLEPLAYER = "GooglePlayer";
    public const string APPLEPLAYER = "ApplePlayer";

    private static TClient FInstance = null;

    const bool FDebug_Server = false;
    const string FServer_Dns = "game-server.example";

    /// <summary>
    /// Every command class here is given this tag, and the constructor registers the deserializer
    /// and command handler under it, so messages carrying this tag come back to this client.
    /// </summary>
    public const string Cmd_Id = "TClient_Service";

    /// <summary>
    /// Each job id string equals the name of the class that carries it; OnDeserialize and
    /// OnCmdEvent both switch on these values.
    /// </summary>
    public class Job_Ids
    {
        public const string TReq_Login = "TReq_Login";
        public const string TRet_Login = "TRet_Login";
        public const string TEvent_Logout = "TEvent_Logout";
        public const string TEvent_Ping = "TEvent_Ping";

        public const string TReq_Update_ProFile = "TReq_Update_ProFile";
        public const string TRet_Update_ProFile = "TRet_Update_ProFile";
        public const string TEvent_Update_ProFile = "TEvent_Update_ProFile";
    }


    public class TEvent_Logout : TBase_Cmd
    {
        public string Message;


        public TEvent_Logout() : base(TClient.Cmd_Id, Job_Ids.TEvent_Logout)
        {
        }
    }

    public class TEvent_Ping : TBase_Cmd
    {
        public TEvent_Ping() : base(TClient.Cmd_Id, Job_Ids.TEvent_Ping)
        {
        }
    }


    /// <summary>
    /// Req_Login fills the Binding_ fields from this client's properties.
    /// </summary>
    public class TReq_Login : TBase_Cmd
    {
        public string Device_Id;
        public string Binding_Account;
        public string Binding_UID;
        public string Binding_NickName;
        public string Binding_Image_Url;

        public TReq_Login() : base(TClient.Cmd_Id, Job_Ids.TReq_Login)
        {
        }
    }

    public class TCmd_User_Data
    {
        public int Id;
        public string NickName;
        public string Image_Url;
        public string Country;
        public string Login_DateTime;
        public int Like_Count;
        public int DisLike_Count;
    }

    /// <summary>
    /// When Error is false, OnTRet_Login copies these values into TClient, TUsers, THelper and
    /// TGame_Ini; on an error only Error and Error_Message are used.
    /// </summary>
    public class TRet_Login : TBase_Cmd
    {
        public bool Error;
        public string Error_Message;
        public TCmd_User_Data User_Data;
        public long UnixTimeNow;


        public int Admin_Flag;
        public int Remove_AD_Day;
        public int Remove_AD_Flag;
        public long Remove_AD_Time;

        /// <summary>
        /// There is one entry per car, and a nonzero value marks that car as used (see
        /// Is_Car_Used).
        /// </summary>
        public int[] Car_Used_ary;

        public int Coin;
        public int Mine;
        public int Rocket;
        public int Splotch;
        public int Oil;

        public int Buy_Mine_Coin;
        public int Buy_Rocket_Coin;
        public int Buy_Splotch_Coin;
        public int Buy_Oil_Coin;

        public int Buy_Mine_Count;
        public int Buy_Rocket_Count;
        public int Buy_Splotch_Count;

        public int Car_Type;

        /// <summary>
        /// This text is handed to TGame_Ini.Init, which parses it as ini content.
        /// </summary>
        public string Game_Ini;

        public TRet_Login() : base(TClient.Cmd_Id, Job_Ids.TRet_Login)
        {
        }
    }


    public class TReq_Update_ProFile : TBase_Cmd
    {
        public string NickName;
        public int Image_Type;

        public TReq_Update_ProFile() : base(TClient.Cmd_Id, Job_Ids.TReq_Update_ProFile)
        {
        }
    }

    public class TRet_Update_ProFile : TBase_Cmd
    {
        public TCmd_User_Data User_Data;
 
        public TRet_Update_ProFile() : base(TClient.Cmd_Id, Job_Ids.TRet_Update_ProFile)
        {
        }
    }

    public class TEvent_Update_ProFile : TBase_Cmd
    {
        public TCmd_User_Data User_Data;

        public TEvent_Update_ProFile() : base(TClient.Cmd_Id, Job_Ids.TEvent_Update_ProFile)
        {
        }
    }


    /// <summary>
    /// Builds the concrete command type for a job id from its JSON text, and returns null for an
    /// unknown job id. The constructor registers it with TBase_Cmd.Add_Deserialize.
    /// </summary>
    public TBase_Cmd OnDeserialize(string _job_id, string _str)
    {
        TBase_Cmd _cmd = null;
        switch (_job_id)
        {
            case Job_Ids.TReq_Login:
                _cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Login>(_str);
                break;
            case Job_Ids.TRet_Login:
                _cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Login>(_str);
                break;
            case Job_Ids.TEvent_Logout:
                _cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Logout>(_str);
                break;
            case Job_Ids.TEvent_Ping:
                _cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Ping>(_str);
                break;
            case Job_Ids.TReq_Update_ProFile:
                _cmd = SimpleJson.SimpleJson.DeserializeObject<TReq_Update_ProFile>(_str);
                break;
            case Job_Ids.TRet_Update_ProFile:
                _cmd = SimpleJson.SimpleJson.DeserializeObject<TRet_Update_ProFile>(_str);
                break;
            case Job_Ids.TEvent_Update_ProFile:
                _cmd = SimpleJson.SimpleJson.DeserializeObject<TEvent_Update_ProFile>(_str);
                break;
        }
        return _cmd;
    }

    /// <summary>
    /// The single client is created lazily; the first read runs the constructor and all of its
    /// registrations.
    /// </summary>
    public static TClient Instance
    {
        get
        {
            if (FInstance == null)
                FInstance = new TClient();
            return FInstance;
        }
    }


    private TSocket FSocket;
    /// <summary>
    /// The field is static, so only one Send_Cmd GameObject is created even if several TClient
    /// objects are built.
    /// </summary>
    private static GameObject FSend_Cmd_GameObject;
    /// <summary>
    /// Counts queued commands that were sent but not yet confirmed by Check_Queue_Cmd;
    /// Send_Queue_Cmd sends directly only while it is 0.
    /// </summary>
    private int FSend_Queue_Cmd_Flag;
    private string FServerIP = string.Empty;

    /// <summary>
    /// The account name is kept in PlayerPrefs. An empty backing field means it has not been read
    /// yet, so the first get loads the stored value, or GUESTPLAYER when none is stored.
    /// </summary>
    public string Binding_Account
    {
        get
        {
            if (FBinding_Account == string.Empty)
                FBinding_Account = PlayerPrefs.GetString("Binding_Account", GUESTPLAYER);
            return FBinding_Account;
        }
        set
        {
            // Setting an empty string also stores it, so later reads load that empty value again
            // instead of GUESTPLAYER.
            FBinding_Account = value;
            PlayerPrefs.SetString("Binding_Account", FBinding_Account);
        }
    }

    private string FBinding_Account = string.Empty;
    public string Binding_Image_Url = string.Empty;
    public string Binding_UID = string.Empty;
    public string Binding_NickName = string.Empty;

    /// <summary>
    /// This is local Unix time minus the server's time at login; for example, local 1000 and server
    /// 990 give 10.
    /// </summary>
    public long UnixTime_Adjust;
    public int Car_Type;


    public int Free_Life;
    public int Coin;
    public int Rocket;
    public int Splotch;
    public int Mine;
    public int Oil;

    public int Buy_Mine_Coin;
    public int Buy_Rocket_Coin;
    public int Buy_Splotch_Coin;
    public int Buy_Oil_Coin;

    public int Buy_Mine_Count;
    public int Buy_Rocket_Count;
    public int Buy_Splotch_Count;



    public TSocket Socket
    { get { return FSocket; } }


    /// <summary>
    /// Commands wait here in Send_Queue_Cmd until the one in flight is confirmed; the queue is
    /// cleared on any disconnect.
    /// </summary>
    private Queue<TBase_Cmd> FReq_Cmd_Queue = new Queue<TBase_Cmd>();
    public List<int> Car_Used_List = new List<int>();
    /// <summary>
    /// A logout event's Message sets this; while it is not empty and the socket is down,
    /// Connect_Srevr refuses to connect.
    /// </summary>
    public string Error_Messag = string.Empty;




    /// <summary>
    /// Wires this client into TSocket and TBase_Cmd: socket state changes go to OnSocketEvent, and
    /// commands tagged Cmd_Id are deserialized by OnDeserialize and handled by OnCmdEvent.
    /// </summary>
    public TClient()
    {

        FSocket = new TSocket();
        FSocket.OnSocketEvent += OnSocketEvent;

        TSocket.Add_CmdEvent(Cmd_Id, OnCmdEvent);

        TBase_Cmd.Add_Deserialize(Cmd_Id, OnDeserialize);


        // The Send_Cmd GameObject with its TUpdate_Send_Cmd component is created once and shared
        // by all instances through the static field.
        if (FSend_Cmd_GameObject == null)
        {
            FSend_Cmd_GameObject = new GameObject();
            FSend_Cmd_GameObject.name = "Send_Cmd";
            FSend_Cmd_GameObject.AddComponent<TUpdate_Send_Cmd>();
        }
    }

    public void Init()
    {

    }


    /// <summary>
    /// Turns socket state changes into events: a connect posts Ret_Connected, and each of the three
    /// disconnect cases posts Ret_Discounted with the socket's Message.
    /// </summary>
    private void OnSocketEvent(TSocket Sender, TSocketEventArgs e)
    {
        TEventArgs ev = null;
        switch (e.ID)
        {
            case TSocketEventArgs.EventID.OnConnected:
                ev = new TEventArgs(TEventArgs.IDs.Ret_Connected);
                break;
            case TSocketEventArgs.EventID.OnDisconnected:
            case TSocketEventArgs.EventID.OnConnect_Err:
            case TSocketEventArgs.EventID.OnConnect_Lost:
                // Queued commands are dropped and the in-flight count is reset, so Send_Queue_Cmd
                // sends straight away again after reconnecting.
                FReq_Cmd_Queue.Clear();
                FSend_Queue_Cmd_Flag = 0;
                ev = new TEventArgs(TEventArgs.IDs.Ret_Discounted);
                ev.Add("Message", e.Get<string>("Message"));
                break;


        }
        if (ev != null)
            TEventArgs.EventQueue.Enqueue(ev);
    }


    /// <summary>
    /// Job ids without a case here produce no event.
    /// </summary>
    private void OnCmdEvent(TBase_Cmd _cmd, byte[] _bin_data = null)
    {
        // Each handler below builds the event that is posted for its job id.
        TEventArgs ev = null;
        switch (_cmd.Job_Id)
        {
        case Job_Ids.TRet_Login:
            ev = OnTRet_Login(_cmd);
            break;

        case Job_Ids.TEvent_Logout:
            ev = OnEvent_Logout(_cmd);
            break;

        case Job_Ids.TEvent_Ping:
            ev = OnEvent_Ping(_cmd);
            break;

        case Job_Ids.TRet_Update_ProFile:
            ev = OnRet_Update_ProFile(_cmd);
            break;

        case Job_Ids.TEvent_Update_ProFile:
            ev = OnEvent_Update_ProFile(_cmd);
            break;

        }
        if (ev != null)
            TEventArgs.EventQueue.Enqueue(ev);
    }


    public void Discount_Server()
    {
        FSocket.Discount();
    }


    /// <summary>
    /// Returns -1 without connecting when the socket is down and a logout message is stored;
    /// otherwise it returns the result of FSocket.Connect.
    /// </summary>
    public int Connect_Srevr()
    {
        if (IsConnected() == false)
            if (Error_Messag != string.Empty)
                return -1;
        Debug.Log(System.Environment.MachineName);

        string dns = "localhost";


        if (Application.isEditor == true)
            dns = FServer_Dns;
        else
            dns = FServer_Dns;

        // When the GAME_SERVER environment variable is set, it replaces the built-in server name.
        FServerIP = System.Environment.GetEnvironmentVariable("GAME_SERVER") ?? dns;

        return FSocket.Connect(FServerIP, 4800);
    }



    /// <summary>
    /// Does nothing while disconnected; otherwise _bin is passed on to FSocket.Send_Cmd along with
    /// the command.
    /// </summary>
    public void Send_Cmd(TBase_Cmd _cmd, byte[] _bin = null)
    {
        if (FSocket.IsConnected() == false)
            return;
        FSocket.Send_Cmd(_cmd, _bin);

    }

    /// <summary>
    /// Sends at once when no queued command is outstanding, and otherwise waits in FReq_Cmd_Queue.
    /// Check_Queue_Cmd must be called once for each queued command that completes before the next
    /// one goes out.
    /// </summary>
    public void Send_Queue_Cmd(TBase_Cmd _cmd)
    {
        if (FSend_Queue_Cmd_Flag > 0)
            FReq_Cmd_Queue.Enqueue(_cmd);
        else
        {
            FSend_Queue_Cmd_Flag++;
            Send_Cmd(_cmd);
        }
    }


    /// <summary>
    /// Example: sending A sets the count to 1 and B is queued. Check_Queue_Cmd drops the count to
    /// 0, dequeues B, raises the count to 1 again and sends B. A second call with an empty queue
    /// leaves the count at 0.
    /// </summary>
    public void Check_Queue_Cmd()
    {
        FSend_Queue_Cmd_Flag--;
        if (FSend_Queue_Cmd_Flag == 0)
        {
            if (FReq_Cmd_Queue.Count > 0)
            {
                FSend_Queue_Cmd_Flag++;
                TBase_Cmd _cmd = FReq_Cmd_Queue.Dequeue();
                Send_Cmd(_cmd);
            }
        }



    }

    /// <summary>
    /// Sends the login request with this device's id and the stored binding values; the reply
    /// arrives through OnCmdEvent as TRet_Login.
    /// </summary>
    public void Req_Login()
    {

        TReq_Login _cmd = new TReq_Login();
        _cmd.Device_Id = THelper.Get_Device_ID();
        _cmd.Binding_Account = this.Binding_Account;
        _cmd.Binding_UID = this.Binding_UID;
        _cmd.Binding_NickName = Binding_NickName;
        _cmd.Binding_Image_Url = Binding_Image_Url;

        Send_Cmd(_cmd);
    }


    /// <summary>
    /// An index outside Car_Used_List gives false; for example, with the list [0, 1], car 1 is used
    /// while cars 0 and 2 are not.
    /// </summary>
    public bool Is_Car_Used(int _no)
    {
        if (_no < 0 || _no >= Car_Used_List.Count)
            return false;
        return (Car_Used_List[_no] != 0);
    }



    /// <summary>
    /// The returned event always carries Error and Error_Message, but client state changes only
    /// when the login succeeded.
    /// </summary>
    private TEventArgs OnTRet_Login(TBase_Cmd _cmd)
    {
        TRet_Login _login = _cmd as TRet_Login;
        if (_login.Error == false)
        {
            // Owner must be set before TGameData.Load runs, because Load reads the saved data
            // under a key built from Owner.Id.
            TUsers.Instance.Clear();
            TUsers.Instance.Owner = TUsers.Instance.Decode_Data(_login.User_Data);
            TGameData.Instance.Load();


            UnixTime_Adjust = THelper.UnixTimeNow() - _login.UnixTimeNow;

            TUsers.Instance.Admin_Flag = (_login.Admin_Flag != 0);

            THelper.Remove_AD_Flag0 = (_login.Remove_AD_Flag != 0);
            THelper.Remove_AD_Time = _login.Remove_AD_Time;
            THelper.Remove_AD_Day = _login.Remove_AD_Day;

            // The list is rebuilt from scratch, so no entry from an earlier login survives; a null
            // array leaves it empty.
            Car_Used_List.Clear();
            if (_login.Car_Used_ary != null)
                for (int i = 0; i < _login.Car_Used_ary.Length; i++)
                    Car_Used_List.Add(_login.Car_Used_ary[i]);


            Car_Type = _login.Car_Type;
            Coin = _login.Coin;
            Mine = _login.Mine;
            Rocket = _login.Rocket;
            Splotch = _login.Splotch;
            Oil = _login.Oil;

            Buy_Mine_Count = _login.Buy_Mine_Count;
            Buy_Rocket_Count = _login.Buy_Rocket_Count;
            Buy_Splotch_Count = _login.Buy_Splotch_Count;

            Buy_Mine_Coin = _login.Buy_Mine_Coin;
            Buy_Rocket_Coin = _login.Buy_Rocket_Coin;
            Buy_Splotch_Coin = _login.Buy_Splotch_Coin;
            Buy_Oil_Coin = _login.Buy_Oil_Coin;
            
            // Replaces the ini values that TGame_Ini's car and item getters read.
            TGame_Ini.Instance.Init(_login.Game_Ini);
        }

        TEventArgs e = new TEventArgs(TEventArgs.IDs.Ret_Login);
        e.Add("Error", _login.Error);
        e.Add("Error_Message", _login.Error_Message);
        return e;
    }

    /// <summary>
    /// _image_bytes travels as the command's binary payload, next to the nickname and the image
    /// type.
    /// </summary>
    public void Req_Update_ProFile(string _nickname, int _image_type, byte[] _image_bytes)
    {
        TReq_Update_ProFile ups = new TReq_Update_ProFile();
        ups.NickName = _nickname;
        ups.Image_Type = _image_type;
        Send_Cmd(ups, _image_bytes);
    }

    /// <summary>
    /// Handles the reply to this client's profile update and posts Ret_Update_ProFile with the
    /// decoded user's Id under "UId".
    /// </summary>
    private TEventArgs OnRet_Update_ProFile(TBase_Cmd _cmd)
    {
        TRet_Update_ProFile ups = _cmd as TRet_Update_ProFile;
        TUser _user = TUsers.Instance.Decode_Data(ups.User_Data);

        TEventArgs e = new TEventArgs(TEventArgs.IDs.Ret_Update_ProFile);
        e.Add("UId", _user.Id);
        return e;
    }

    /// <summary>
    /// Decodes the user the same way as OnRet_Update_ProFile, but posts Event_Update_ProFile, so
    /// listeners can tell this message apart from the reply.
    /// </summary>
    private TEventArgs OnEvent_Update_ProFile(TBase_Cmd _cmd)
    {
        TEvent_Update_ProFile ups = _cmd as TEvent_Update_ProFile;
        TUser _user = TUsers.Instance.Decode_Data(ups.User_Data);

        TEventArgs e = new TEventArgs(TEventArgs.IDs.Event_Update_ProFile);
        e.Add("UId", _user.Id);
        return e;
    }

    public bool IsConnected()
    {
        return FSocket.IsConnected();
    }

    /// <summary>
    /// A logout is reported as a failed login (Ret_Login with Error true). The message is kept in
    /// Error_Messag, which then blocks Connect_Srevr while the socket is down.
    /// </summary>
    private TEventArgs OnEvent_Logout(TBase_Cmd _cmd)
    {
        TEvent_Logout _e = _cmd as TEvent_Logout;

        Error_Messag = _e.Message;

        TEventArgs e = new TEventArgs(TEventArgs.IDs.Ret_Login);
        e.Add("Error", true);
        return e;
    }


    /// <summary>
    /// Answers each ping by sending a new TEvent_Ping back, logs the received command, then posts
    /// Event_Ping.
    /// </summary>
    private TEventArgs OnEvent_Ping(TBase_Cmd _cmd)
    {
        TEvent_Ping _e = new TEvent_Ping();

        Send_Cmd(_e);
        Debug.Log(_cmd);
        TEventArgs e = new TEventArgs(TEventArgs.IDs.Event_Ping);
        return e;
    }


    /// <summary>
    /// Prefixes _key with a fixed text and an underscore; for example, "Score" becomes
    /// "GuestPlaye_Score".
    /// </summary>
    public string Player_Key(string _key)
    {
        return String.Format("{0}_{1}", "GuestPlaye", _key);
    }


}
