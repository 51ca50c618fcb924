// Stand-in for the game's server (TClient_Service, TTitle_Service, TGame_Service): a plain console program
// written from the client's calls. It listens on 127.0.0.1:4800 (or the port given as the first argument),
// speaks TSocket's framing, and serves uploaded pictures over HTTP on the next port (4801).
// This file: start, connections, framing, sending, logging, the HTTP side and the timer loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Ionic.Zlib;
using Newtonsoft.Json;

// One client connection.
class Session
{
    public int No;
    public Socket Sock;
    public Account Acc;           // null until logged in (and after being logged out)
    public Room Room;             // null while not in a room
    public int Seat;
    public int Car_Type;          // the car driven now (an owned car or a free try)
    public List<int> Trial_Cars = new List<int>();
    public float Life = 1;
    public int GameOver;
    public int Flag;              // stars of the flag held, 0 when none

    public string Name { get { return Acc == null ? "#" + No : "#" + No + " u" + Acc.Id; } }
}

static partial class Server
{
    // Every request, timer tick and HTTP read runs under this lock, so the state needs no other.
    public static readonly object Lock = new object();
    static readonly Stopwatch FClock = Stopwatch.StartNew();
    public static double Now { get { return FClock.Elapsed.TotalSeconds; } }

    public static int Port = 4800;
    public static string Ini_Text;
    public static IniFile Ini = new IniFile();

    static readonly Dictionary<string, Type> FCmd_Types = new Dictionary<string, Type>();
    static readonly List<Session> FSessions = new List<Session>();
    static int FSession_No;

    static void Main(string[] args)
    {
        if (args.Length > 0) Port = int.Parse(args[0]);
        // the settings file: the second argument, else Game.ini beside the program
        Ini_Text = File.ReadAllText(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "Game.ini"));
        Ini.Load_Text(Ini_Text, false);

        // The game's own command classes, found by service and job id.
        foreach (Type owner in new[] { typeof(TClient), typeof(TTitle_Client), typeof(TGame_Client) })
            foreach (Type t in owner.GetNestedTypes())
                if (t.IsSubclassOf(typeof(TBase_Cmd)))
                {
                    TBase_Cmd c = (TBase_Cmd)Activator.CreateInstance(t);
                    FCmd_Types[c.Cmd_Id + "/" + c.Job_Id] = t;
                }

        Init_Accounts();
        Init_Map();

        TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        new Thread(Serve_Http) { IsBackground = true }.Start();
        new Thread(Timer_Loop) { IsBackground = true }.Start();
        Log(string.Format("game server on 127.0.0.1:{0}, pictures on http://127.0.0.1:{1}/, {2} cars offered", Port, Port + 1, Car_Count));

        while (true)
        {
            Session s = new Session { Sock = listener.AcceptSocket() };
            lock (Lock)
            {
                s.No = ++FSession_No;
                FSessions.Add(s);
                Log(s.Name + " connected from " + s.Sock.RemoteEndPoint);
            }
            new Thread(() => Receive(s)) { IsBackground = true }.Start();
        }
    }

    public static void Log(string _text)
    {
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + _text);
    }

    // JSON for the log: without the ids (the line names the job) and cut short.
    static string Brief(string _json)
    {
        _json = Regex.Replace(_json, ",?\"(Cmd_Id|Job_Id)\":\"[^\"]*\"", "").Replace("{,", "{");
        return _json.Length > 240 ? _json.Substring(0, 240) + "..." : _json;
    }

    #region === Receiving ===

    // Frame: length (4, high bit = zlib; counts payload and binary tail), CRC-32 of the payload alone (4),
    // binary length (4), all little-endian; payload: cmd id length (1), job id length (1), JSON length (4),
    // the three strings; then the binary tail. Frames may come split or joined.
    static void Receive(Session s)
    {
        byte[] buf = new byte[64 * 1024];
        int len = 0;
        try
        {
            while (true)
            {
                if (len == buf.Length) Array.Resize(ref buf, buf.Length * 2);
                int n = s.Sock.Receive(buf, len, buf.Length - len, SocketFlags.None);
                if (n <= 0) break;
                len += n;

                int pos = 0;
                while (len - pos >= 12)
                {
                    uint head = BitConverter.ToUInt32(buf, pos);
                    int total = (int)(head & int.MaxValue);
                    if (len - pos < 12L + total) break;
                    uint crc = BitConverter.ToUInt32(buf, pos + 4);
                    int bin_len = BitConverter.ToInt32(buf, pos + 8);
                    if (bin_len < 0 || bin_len > total)
                    {
                        Log(s.Name + " bad binary length, connection closed");
                        return;
                    }
                    int pay_len = total - bin_len;
                    if (crc != Crc32.Compute(buf, pos + 12, pos + 12 + pay_len))
                        Log(s.Name + " CRC error, frame dropped");
                    else
                    {
                        byte[] data = new byte[pay_len];
                        Array.Copy(buf, pos + 12, data, 0, pay_len);
                        if ((head & 0x80000000u) != 0) data = ZlibStream.UncompressBuffer(data);
                        int json_len = BitConverter.ToInt32(data, 2);
                        string cmd_id = Encoding.UTF8.GetString(data, 6, data[0]);
                        string job_id = Encoding.UTF8.GetString(data, 6 + data[0], data[1]);
                        string json = Encoding.UTF8.GetString(data, 6 + data[0] + data[1], json_len);
                        byte[] bin = null;
                        if (bin_len > 0)
                        {
                            bin = new byte[bin_len];
                            Array.Copy(buf, pos + 12 + pay_len, bin, 0, bin_len);
                        }
                        Handle(s, cmd_id, job_id, json, bin);
                    }
                    pos += 12 + total;
                }
                Array.Copy(buf, pos, buf, 0, len - pos);
                len -= pos;
            }
        }
        catch (Exception ex)
        {
            if (!(ex is SocketException || ex is ObjectDisposedException)) Log(s.Name + " " + ex.Message);
        }
        finally
        {
            lock (Lock) Drop(s);
        }
    }

    static void Handle(Session s, string _cmd_id, string _job_id, string _json, byte[] _bin)
    {
        lock (Lock)
        {
            Log(s.Name + " <- " + _job_id + " " + Brief(_json) + (_bin != null ? " +" + _bin.Length + "b" : ""));
            Type type;
            if (!FCmd_Types.TryGetValue(_cmd_id + "/" + _job_id, out type))
            {
                Log(s.Name + " unknown command " + _cmd_id + "/" + _job_id);
                return;
            }
            try
            {
                TBase_Cmd cmd = (TBase_Cmd)JsonConvert.DeserializeObject(_json, type);
                if (cmd is TClient.TReq_Login) On_Login(s, (TClient.TReq_Login)cmd);
                else if (cmd is TClient.TEvent_Ping) { }            // the client's answer to our ping
                else if (s.Acc == null) Log(s.Name + " not logged in, " + _job_id + " ignored");
                else if (!On_Account_Cmd(s, cmd, _bin) && !On_Game_Cmd(s, cmd, _bin)) Log(s.Name + " " + _job_id + " not served");
            }
            catch (Exception ex)
            {
                Log(s.Name + " " + _job_id + " failed: " + ex.Message);
            }
        }
    }

    // A connection that ended: out of its room, off its account.
    static void Drop(Session s)
    {
        if (!FSessions.Remove(s)) return;
        Leave_Room(s);
        if (s.Acc != null && s.Acc.Session == s) s.Acc.Session = null;
        s.Acc = null;
        try { s.Sock.Close(); } catch { }
        Log("#" + s.No + " disconnected");
    }

    // The older connection of an account that logged in again: told, then closed (we stop sending; the
    // client closes its side and Receive drops the session).
    static void Logout(Session s, string _message)
    {
        Send(s, new TClient.TEvent_Logout { Message = _message });
        Leave_Room(s);
        s.Acc = null;
        try { s.Sock.Shutdown(SocketShutdown.Send); } catch { }
    }

    #endregion

    #region === Sending ===

    // As TSocket.Send_Cmd: public fields as JSON, payload always zlib-compressed.
    static byte[] Frame(TBase_Cmd _cmd, byte[] _bin, out string _json)
    {
        _json = JsonConvert.SerializeObject(_cmd);
        byte[] cmd_id = Encoding.UTF8.GetBytes(_cmd.Cmd_Id);
        byte[] job_id = Encoding.UTF8.GetBytes(_cmd.Job_Id);
        byte[] json = Encoding.UTF8.GetBytes(_json);

        byte[] pkg = new byte[6 + cmd_id.Length + job_id.Length + json.Length];
        pkg[0] = (byte)cmd_id.Length;
        pkg[1] = (byte)job_id.Length;
        BitConverter.GetBytes((uint)json.Length).CopyTo(pkg, 2);
        cmd_id.CopyTo(pkg, 6);
        job_id.CopyTo(pkg, 6 + cmd_id.Length);
        json.CopyTo(pkg, 6 + cmd_id.Length + job_id.Length);
        pkg = ZlibStream.CompressBuffer(pkg);

        int bin_len = _bin == null ? 0 : _bin.Length;
        byte[] frame = new byte[12 + pkg.Length + bin_len];
        BitConverter.GetBytes(((uint)pkg.Length | 0x80000000u) + (uint)bin_len).CopyTo(frame, 0);
        BitConverter.GetBytes(Crc32.Compute(pkg)).CopyTo(frame, 4);
        BitConverter.GetBytes((uint)bin_len).CopyTo(frame, 8);
        pkg.CopyTo(frame, 12);
        if (_bin != null) _bin.CopyTo(frame, 12 + pkg.Length);
        return frame;
    }

    static void Write(Session s, byte[] _frame)
    {
        try { s.Sock.Send(_frame); } catch { }         // a dead link ends in Receive
    }

    public static void Send(Session s, TBase_Cmd _cmd, byte[] _bin = null)
    {
        string json;
        byte[] frame = Frame(_cmd, _bin, out json);
        Log(s.Name + " -> " + _cmd.Job_Id + " " + Brief(json) + (_bin != null ? " +" + _bin.Length + "b" : ""));
        Write(s, frame);
    }

    // To everyone seated in the room but _except; one log line.
    public static void Send_Room(Room r, TBase_Cmd _cmd, byte[] _bin = null, Session _except = null)
    {
        List<Session> to = r.Seats.Where(x => x != null && x != _except).ToList();
        if (to.Count == 0) return;
        string json;
        byte[] frame = Frame(_cmd, _bin, out json);
        Log(string.Join(",", to.Select(x => x.Name)) + " -> " + _cmd.Job_Id + " " + Brief(json) + (_bin != null ? " +" + _bin.Length + "b" : ""));
        foreach (Session x in to) Write(x, frame);
    }

    #endregion

    #region === Timers and HTTP ===

    static void Timer_Loop()
    {
        double next_ping = 30;
        while (true)
        {
            Thread.Sleep(250);
            lock (Lock)
            {
                foreach (Room r in FRooms.ToList()) Tick_Room(r);
                if (Now >= next_ping)
                {
                    next_ping = Now + 30;
                    foreach (Session s in FSessions.Where(x => x.Acc != null).ToList()) Send(s, new TClient.TEvent_Ping());
                }
            }
        }
    }

    // GET /image/<account id>_<version>.<ext>: the account's uploaded picture.
    static void Serve_Http()
    {
        HttpListener http = new HttpListener();
        http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port + 1));
        http.Start();
        while (true)
        {
            HttpListenerContext ctx = http.GetContext();
            byte[] image = null;
            Match m = Regex.Match(ctx.Request.Url.AbsolutePath, @"^/image/(\d+)_\d+\.\w+$");
            lock (Lock)
            {
                if (m.Success)
                {
                    Account a = FAccounts.Find(x => x.Id == int.Parse(m.Groups[1].Value));
                    if (a != null) image = a.Image;
                }
                Log("http " + ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + (image != null ? " 200 " + image.Length + "b" : " 404"));
            }
            try
            {
                if (image == null) ctx.Response.StatusCode = 404;
                else
                {
                    ctx.Response.ContentType = Is_Png(image) ? "image/png" : "image/jpeg";
                    ctx.Response.ContentLength64 = image.Length;
                    ctx.Response.OutputStream.Write(image, 0, image.Length);
                }
                ctx.Response.Close();
            }
            catch { }
        }
    }

    static bool Is_Png(byte[] _data)
    {
        return _data.Length > 4 && _data[0] == 0x89 && _data[1] == (byte)'P' && _data[2] == (byte)'N' && _data[3] == (byte)'G';
    }

    #endregion
}
