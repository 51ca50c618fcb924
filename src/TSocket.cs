/*
 * Runs a TCP client whose network work happens on background threads. Connect resolves the host
 * and starts a thread that retries the connection. Once it connects, a receive thread splits the
 * stream into frames, checks each CRC, inflates zlib data and queues a TBase_Cmd with any trailing
 * binary data. Connection changes are queued as TSocketEventArgs. Update, called on the main
 * thread, raises OnSocketEvent for each queued event and passes each command to the handler
 * registered for its Cmd_Id through Add_CmdEvent. It then returns the wrapper to a pool the
 * receive thread reuses. Send_Cmd builds the same frame format and writes it synchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using UnityEngine;

using SimpleJson;
using Ionic.Zlib;

// 處理Socket 網路相關控制
public class TSocket
{
  // 網路事件處理
  public delegate void OnSocketEventHandler(TSocket Sender, TSocketEventArgs e);

  // 網路送收存處理類別
  public class TPack_Cmd
  {
    /// <summary>
    /// Cmd is cleared once a handler has run; Bin_Data holds the bytes that followed the packed
    /// part of the frame, or null.
    /// </summary>
    public TBase_Cmd Cmd;
    public byte[] Bin_Data;
  }

  // 事件處理
  public class TCmdEvent_Data
  {
    // 回傳處理
    public delegate void TCmdEvent(TBase_Cmd _cmd, byte[] _bin_data = null);

    /// <summary>
    /// Matched by exact string equality against the Cmd_Id of each received command.
    /// </summary>
    public string Cmd_Id;
    public TCmdEvent Func;
  }

  // 當收到指令時呼叫註冊的函式
  static List<TCmdEvent_Data> FCmdEvent_List = new List<TCmdEvent_Data>();

#region === 以下為建立Socket 相關控制 ===

  const int Const_SendTimeout = 3;
  const int Const_RevTimeout = 3;

  // Socket
  private Socket FSocket;
  private string FAddress;
	private int FPort;

  // 接收資料Buffer
  private int FData_Len;
  private byte[] FRcv_Buffer = new Byte[64*1024];
  /// <summary>
  /// Holds unparsed stream bytes from index 0 to FData_Len; a new, larger array replaces it when a
  /// read would not fit, and it is never made smaller.
  /// </summary>
  private byte[] FData_Buffer = new byte[640*1024];

  // 建立iphost
  private IPEndPoint FIPEndPoint;

  // 網路事件狀態
  private Queue<TSocketEventArgs> FEventQueue = new Queue<TSocketEventArgs>();

#endregion

#region === 以下為指令處理 ===

  // 收到指令列隊
  private Queue<TPack_Cmd> FCmdQueue = new Queue<TPack_Cmd>();

  // 池存
  private Queue<TPack_Cmd> FPool_CmdQueue = new Queue<TPack_Cmd>();

  // TEMP 處理
  private Queue<TPack_Cmd> FTemp_CmdQueue = new Queue<TPack_Cmd>();

  // 網路事件狀態
  public event OnSocketEventHandler OnSocketEvent;

#endregion

  // 建構
  public TSocket()
  {
  }

#region === 以下為連線/斷線相關 ===

  // 檢查連線
  public bool IsConnected()
  {
    // False before the first Connect, after Discount, and once the socket reports it is no longer
    // connected.
    return FSocket != null && FSocket.Connected;
  }

  // 中斷連線
  public void Discount ()
  {
    // 先檢查有沒有連線
    if (IsConnected())
    {           
      // 清除收送資料
      FSocket.Shutdown(SocketShutdown.Both);
      // Setting FSocket to null makes IsConnected false and lets Connect build a new socket.
      FSocket.Close();
      FSocket = null;
    }
  }

  // 開始連線 
  public int Connect(string address, int port)
  {
    // 連線Err
    int Err_Code = 0;

    // 先檢查有沒有連線
    if (IsConnected())
    {
      // 1 means already connected, 0 means the connect thread was started, and -1 means DNS or
      // socket creation failed and OnConnect_Err was queued.
      return 1;
    }

    // 設定位址/PORT
    FAddress = address;
    FPort = port;
    // Bytes left from a link that dropped mid-frame are not part of the new stream.
    FData_Len = 0;
        
    IPAddress [] ipAddresses = null;      
    try
    {
      // 自動抓最佳位址
      ipAddresses = Dns.GetHostAddresses(FAddress);
    }
    catch (Exception _ex)
    {
      TSocketEventArgs args = new TSocketEventArgs(TSocketEventArgs.EventID.OnConnect_Err);
      args.Params.Add("Message", _ex.Message);
      FEventQueue.Enqueue(args);
      return -1;
    }

    // 檢查網路 IP
    foreach (IPAddress address_i in ipAddresses)
    {
      try
      {
        // Only the first resolved address is used, whatever its family; both branches break out of
        // the loop.
        if (address_i.AddressFamily == AddressFamily.InterNetworkV6)
        {
          Debug.Log("Connect InterNetworkV6");

          FSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
          FIPEndPoint = new IPEndPoint(address_i, FPort);
          break;
        }
        else
        {
          Debug.Log("Connect InterNetwork");

          FSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
          FIPEndPoint = new IPEndPoint(address_i, FPort);
          break;
        }
      }
      catch(Exception _ex)
      {
        TSocketEventArgs args = new TSocketEventArgs(TSocketEventArgs.EventID.OnConnect_Err);
        args.Params.Add("Message", _ex.Message);
        FEventQueue.Enqueue(args);
        return -1;
      }
    }
   
   // 啟動thread連接網路
   Thread startThread = new Thread(new ThreadStart(ConnectToServer));
   // Returns before the connection exists; the result arrives later as an OnConnected or
   // OnConnect_Err event.
   startThread.Start();
   return Err_Code;
  }

  // 連接到Server
  private void ConnectToServer()
  {

    // Waits one second after each failed attempt; after the fifth failure Time_Cnt reaches 5000,
    // so at most five attempts are made.
    float Time_Cnt = 0;
    bool Time_Out = false;
    while(true)
    {
      try
      {
        FSocket.Connect(FIPEndPoint);
        break;
      }
      catch(Exception _ex)
      {
        Debug.Log(_ex.Message);
      }

      Thread.Sleep(1000);
      Time_Cnt = Time_Cnt + (1000);
      if (Time_Cnt >= 5000)
      {
        Time_Out = true;
        break;
      }
    }

    if (Time_Out)
    {
      FSocket.Close();
      lock (FEventQueue)
      {
        TSocketEventArgs args = new TSocketEventArgs(TSocketEventArgs.EventID.OnConnect_Err);
        args.Params.Add("Message", SocketError.ConnectionRefused.ToString());
        FEventQueue.Enqueue(args);
      }
    }
    else
    {
      lock (FEventQueue)
      {
        TSocketEventArgs args = new TSocketEventArgs(TSocketEventArgs.EventID.OnConnected);
        FEventQueue.Enqueue(args);
      }

      // 啟動 Thread 接收資料
      Thread rcvThread = new Thread(new ThreadStart(ReceiveMessage));
      // Reading starts only after OnConnected is queued, so that event is always queued before any
      // command or loss event.
      rcvThread.Start();
    }
  }
#endregion

#region === 以下為送收處理 ===

  // 檢查封包內的字串長度是否在資料範圍內
  private static bool Check_Data_Len(byte[] _data)
  {
    if (_data == null || _data.Length < 6) return false;
    // Payload header: byte 0 is the command id length, byte 1 the job id length, bytes 2 to 5 the
    // little-endian JSON length.
    uint json_len = ((uint)_data[5] << 24) + ((uint)_data[4] << 16) + ((uint)_data[3] << 8) + _data[2];
    // The long literal keeps the sum from wrapping; with lengths 5, 0 and 20 at least 31 bytes are
    // required.
    return 6L + _data[0] + _data[1] + json_len <= _data.Length;
  }

  // 收 ====
  private void ReceiveMessage()
  {
    while (true)
    {
      try
      {
        int rcv_len;
        rcv_len = FSocket.Receive(FRcv_Buffer);
        // A zero-byte read means the peer closed the link; the thread ends after queueing
        // OnConnect_Lost.
        if(rcv_len <= 0)
        {
          Disconnect(0);
          TSocketEventArgs args = new TSocketEventArgs(TSocketEventArgs.EventID.OnConnect_Lost);
          args.Params.Add("Message", "連線中斷。");
          // Update reads the queue on the main thread.
          lock (FEventQueue)
          {
            FEventQueue.Enqueue(args);
          }
          return;
        }

        // 加入收送Buffer
        if (FData_Buffer.Length < (FData_Len + rcv_len))
        {
          byte[] temp = FData_Buffer;
          FData_Buffer = new byte[FData_Len + rcv_len];
          Array.Copy(temp, 0, FData_Buffer, 0, FData_Len);
        }

        Array.Copy(FRcv_Buffer, 0, FData_Buffer, FData_Len, rcv_len);
        FData_Len = FData_Len + rcv_len;

        // The loop needs the four length bytes; the 12-byte check inside still waits for the full
        // header.
        if (FData_Len >= 4)
        {
          while(true)
          {
            // The whole frame's length once its header is read, so a frame that throws is skipped.
            int Frame_Len = 0;
            try
            {
              // Frame header, little-endian: length (4), CRC32 (4), binary length (4), then the
              // packed part and the binary data.
              int Pkg_Len = (FData_Buffer[3] << 24) + (FData_Buffer[2] << 16) + (FData_Buffer[1] << 8) + FData_Buffer[0];
              bool Zip_Flag = (Pkg_Len & 0xF0000000) != 0;
              // The top bit is the compression flag. Masking it off gives the byte count after the
              // header; for example, 0x80000064 marks a compressed 100-byte frame, 112 bytes in
              // all.
              Pkg_Len = Pkg_Len & Int32.MaxValue;
              if (FData_Len < 12 || FData_Len < ((long)Pkg_Len + 12))
              {
                // An incomplete frame stays in the buffer until more bytes arrive.
                break;
              }
              Frame_Len = Pkg_Len + 12;

              uint Crc32_Old = ((uint)FData_Buffer[7] << 24) + ((uint)FData_Buffer[6] << 16) + ((uint)FData_Buffer[5] << 8) + FData_Buffer[4];
              int Bin_Len = (FData_Buffer[11] << 24) + (FData_Buffer[10] << 16) + (FData_Buffer[9] << 8) + FData_Buffer[8];
              // A binary length outside 0 to the frame length means framing is lost, so every
              // buffered byte is dropped.
              if (Bin_Len < 0 || Bin_Len > Pkg_Len)
              {
                Debug.Log("Packet Length Error!!!");
                FData_Len = 0;
                break;
              }
              Pkg_Len -= Bin_Len;
              // The CRC covers only the packed part, which may still be compressed; the binary
              // tail is not checked.
              if (Crc32_Old == Crc32.Compute(FData_Buffer, 12, 12 + Pkg_Len))
              {

                // 拷貝資料
                byte[] Data = new byte[Pkg_Len];
                Array.Copy(FData_Buffer, 12, Data, 0, Pkg_Len);
                if (Zip_Flag)
                {
                  Data = ZlibStream.UncompressBuffer(Data);
                }

                // Frames whose inner lengths overrun the data are skipped, and parsing moves on to
                // the next frame.
                if (!Check_Data_Len(Data))
                {
                  Debug.Log("Data Length Error!!!");
                }
                else
                {
                  // 解開資料
                  byte Cmd_Id_Len = Data[0];
                  byte Job_Id_Len = Data[1];
                  uint Json_Len = ((uint)Data[5] << 24) + ((uint)Data[4] << 16) + ((uint)Data[3] << 8) + Data[2];

                  // 解開字串
                  String Cmd_Id = System.Text.Encoding.UTF8.GetString(Data, 6, Cmd_Id_Len);
                  String Job_Id = System.Text.Encoding.UTF8.GetString(Data, 6 + Cmd_Id_Len, Job_Id_Len);
                  String Json = System.Text.Encoding.UTF8.GetString(Data, 6 + Cmd_Id_Len + Job_Id_Len, (Int32)Json_Len);

                  // 送出解開來資料 (TBase.Deserialize 為呼叫相對應的 Class 處理)
                  // 避免每次封包新建立 TBase_Cmd & TPack_Cmd, 指令從Pool 中取出
                  TPack_Cmd Pack_Cmd = null;
                  lock (FPool_CmdQueue)
                  {
                    if (FPool_CmdQueue.Count > 0)
                    {
                      Pack_Cmd = FPool_CmdQueue.Dequeue();
                    }
                  }

                  if (Pack_Cmd == null)
                  {
                    Pack_Cmd = new TPack_Cmd();
                  }

                  // A pooled TPack_Cmd may still hold Bin_Data from an earlier unmatched command.
                  Pack_Cmd.Cmd = TBase_Cmd.Deserialize(Cmd_Id, Job_Id, Json);
                  Pack_Cmd.Bin_Data = null;

                  // Unknown commands are logged and their wrapper is not queued or returned to the
                  // pool.
                  if (Pack_Cmd.Cmd != null)
                  {
                    // 二進位
                    if (Bin_Len > 0)
                    {
                      Pack_Cmd.Bin_Data = new byte[Bin_Len];
                      Array.Copy(FData_Buffer, (12 + Pkg_Len), Pack_Cmd.Bin_Data, 0, Bin_Len);
                    }

                    lock (FCmdQueue)
                    {
                      FCmdQueue.Enqueue(Pack_Cmd);
                    }
                  }
                  else
                  {
                    Debug.Log("TBase_Cmd:==null");
                    Debug.Log(Json);
                  }
                }

              }
              else
              {
                Debug.Log("Crc32 Error!!!");
              }

              // Rebuilds the full frame size: the packed part plus the 12-byte header plus the
              // binary tail.
              Pkg_Len = Pkg_Len + (12 + Bin_Len);
              if(FData_Len > Pkg_Len)
              {
                // The remaining bytes move to the start so the next frame is again read at index
                // 0.
                Array.Copy(FData_Buffer, Pkg_Len, FData_Buffer, 0, FData_Len - Pkg_Len);
                FData_Len = FData_Len - Pkg_Len;
              }
              else
              {
                FData_Len = 0;
                break;
              }
            }
            catch(Exception Ex)
            {
              Debug.Log("Error!!!" + Ex.Message);
              // The frame is dropped and the bytes after it are kept for the next pass.
              FData_Len -= Frame_Len;
              Array.Copy(FData_Buffer, Frame_Len, FData_Buffer, 0, FData_Len);
              // With no frame size known, nothing can be skipped, so the loop stops instead of
              // retrying the same bytes.
              if (Frame_Len == 0 || FData_Len == 0)
              {
                break;
              }
            }
          }
        }
      }
      catch (Exception Ex)
      {
        // Any error while reading ends the receive thread after closing the socket.
        Disconnect(0);
        TSocketEventArgs args = new TSocketEventArgs(TSocketEventArgs.EventID.OnConnect_Lost);
        args.Params.Add("Message", "ReceiveData" + Ex.Message);
        lock (FEventQueue)
        {
          FEventQueue.Enqueue(args);
        }
        return;
      }
    }
  }

  // 送 ====
  // 先包成 **字串長度(1)+字串長度(1)+JSON長度(4)+字串(x)+字串(x)+JSON(y)
  // 用zip 壓縮 -> 壓縮後長度(Int32 4 byte) + Crc32(4 byte) 壓縮後封包
  // ***壓縮後長度(4) | CRC(4) | (字串長度(1)+字串長度(1)+JSON長度(4)+字串(x)+字串(x)+JSON(y))(z)
  public void Send_Cmd(TBase_Cmd _cmd, byte[] _bin = null)
  {
    // 沒有連不上就離開
    if(!IsConnected())
    {
      // FSocket is null before the first connect and after Discount.
      if (FSocket != null)
      {
        // Closes a socket that still exists but is no longer connected; the command is dropped
        // either way.
        FSocket.Close();
      }
      return;
    }

    int idx = 0;
    // 檢查送出資料方式
    string _cmd_id = _cmd.Cmd_Id;
    string _job_id = _cmd.Job_Id;
    string _json = SimpleJson.SimpleJson.SerializeObject(_cmd);

    byte[] cmd_id_ary = Encoding.UTF8.GetBytes(_cmd_id);
    byte[] job_id_ary = Encoding.UTF8.GetBytes(_job_id);
    byte[] json_ary = Encoding.UTF8.GetBytes(_json);

    // Only the first byte of each two-byte id length is copied below, giving the one-byte fields
    // the receiver reads.
    byte[] cmd_id_len_ary = BitConverter.GetBytes((Char)cmd_id_ary.Length);
    byte[] job_id_len_ary = BitConverter.GetBytes((Char)job_id_ary.Length);
    byte[] json_len_ary = BitConverter.GetBytes((UInt32)json_ary.Length);

    // 紀錄二進位資料
    int bin_len = (_bin == null ? 0 : _bin.Length);
    byte[] bin_len_ary = BitConverter.GetBytes((UInt32)bin_len);

    // Both id length fields are counted as two bytes but written as one, so the array ends with
    // two unused zero bytes that the receiver's length check allows.
    UInt32 pkg_len = (UInt32)(cmd_id_len_ary.Length + job_id_len_ary.Length + json_len_ary.Length + cmd_id_ary.Length + job_id_ary.Length + json_ary.Length);
    byte[] pkg_ary = new byte[pkg_len];

    // 處理是否壓縮 (目前一律壓縮)
    bool zlib_flag = (pkg_len > 128 ? true : false) || true;
    idx = 0;
    Array.Copy(cmd_id_len_ary, 0, pkg_ary, idx, 1);
    idx++;
    Array.Copy(job_id_len_ary, 0, pkg_ary, idx, 1);
    idx++;
    Array.Copy(json_len_ary, 0, pkg_ary, idx, 4);
    idx = idx + 4;

    Array.Copy(cmd_id_ary, 0, pkg_ary, idx, cmd_id_ary.Length);
    idx = idx + cmd_id_ary.Length;

    Array.Copy(job_id_ary, 0, pkg_ary, idx, job_id_ary.Length);
    idx = idx + job_id_ary.Length;

    Array.Copy(json_ary, 0, pkg_ary, idx, json_ary.Length);
    idx = idx + json_ary.Length;

    // 壓縮+crc32
    if (zlib_flag)
    {
      pkg_ary = ZlibStream.CompressBuffer(pkg_ary);
      pkg_len = (UInt32)(pkg_ary.Length);
    }

    // Room for the 12-byte header, the compressed packed part and the binary data.
    byte[] send_buf = new byte[12 + pkg_len + bin_len];

    // 壓縮(pkg_len 是最高位元啟動)
    if(zlib_flag)
    {
      pkg_len |= 0x80000000u;
    }

    // 包入二進位長度
    pkg_len += (uint)bin_len;
    byte[] packLength_ary = BitConverter.GetBytes(pkg_len);
    // Computed over the compressed bytes, matching what the receiver checks before inflating.
    uint crc32_val = Crc32.Compute(pkg_ary);
    byte[] Crc32_ary = BitConverter.GetBytes(crc32_val);

    idx = 0;
    Array.Copy(packLength_ary, 0, send_buf, idx, packLength_ary.Length);
    idx = idx + packLength_ary.Length;
    Array.Copy(Crc32_ary, 0, send_buf, idx, Crc32_ary.Length);
    idx = idx + Crc32_ary.Length;
    Array.Copy(bin_len_ary, 0, send_buf, idx, bin_len_ary.Length);
    idx = idx + bin_len_ary.Length;

    Array.Copy(pkg_ary, 0, send_buf, idx, pkg_ary.Length);
    idx += pkg_ary.Length;

    // 二進位
    if (_bin != null)
    {
      Array.Copy(_bin, 0, send_buf, idx, _bin.Length);
    }

    try
    {
      // Send blocks the calling thread until the whole buffer is handed to the socket.
      FSocket.Send(send_buf);
      send_buf = null;
    }
    catch
    {
      Debug.Log("send message error");
      // Closing the socket ends the receive thread, which reports the lost link (OnConnect_Lost).
      Disconnect(0);
    }
  }

  // 接收資料/傳送資料 CallBack
  private void sendCallback(IAsyncResult ar)
  {
    // Ends an asynchronous write and closes that stream; a failure is reported as a lost
    // connection.
    NetworkStream netStream = (NetworkStream)ar.AsyncState;
    try
    {
      netStream.EndWrite(ar);
      netStream.Flush(); //將緩存中的內容強制寫入
      netStream.Close(); //關閉NetworkStream資料流
    }
    catch (Exception ex)
    {
      Disconnect(0);
      TSocketEventArgs args = new TSocketEventArgs(TSocketEventArgs.EventID.OnConnect_Lost);
      args.Params.Add("Message", "sendCallback" + ex.Message);
      lock (FEventQueue)
      {
        FEventQueue.Enqueue(args);
      }
    }
  }

  // 關閉連線
  public void Disconnect(int timeout = 0)
  {
    // ReceiveMessage calls this on its own error path, also after Discount has cleared FSocket.
    if (FSocket == null) return;
    // Shutting down only the receive side makes the receive thread's blocking read return.
    if (FSocket.Connected)
    {
      FSocket.Shutdown(SocketShutdown.Receive);
      FSocket.Close(timeout);
    }
    else
    {
      FSocket.Close();
    }
  }

#endregion

#region === 以下為Main Thread 取出來處理區 ===

  // 增加收到指令處理 (_cmd_id 指令ID)
  public static void Add_CmdEvent(string _cmd_id, TCmdEvent_Data.TCmdEvent Func)
  {
    // 檢查是否新增
    TCmdEvent_Data _cmd_event = null;
    // The first registration for a command id wins; later calls with the same id are ignored.
    foreach (TCmdEvent_Data CmdEvent in FCmdEvent_List)
    {
      if (CmdEvent.Cmd_Id == _cmd_id)
      {
        _cmd_event = CmdEvent;
        break;
      }
    }

    // 新增指令處理
    if (_cmd_event == null)
    {
      _cmd_event = new TCmdEvent_Data();
      _cmd_event.Cmd_Id = _cmd_id;
      _cmd_event.Func = Func;
      FCmdEvent_List.Add(_cmd_event);
    }
  }

  // 處理遊戲收到的指令
  public void Update()
  {
    // 連線事件處理
    lock (FEventQueue)
    {
      // Handlers run while FEventQueue is locked, so a handler that waits for the network threads
      // could stall them.
      while (FEventQueue.Count != 0)
      {
        TSocketEventArgs _args = FEventQueue.Dequeue();
        if(OnSocketEvent != null)
        {
          OnSocketEvent(this, _args);
        }
      }
    }

    // 先複製出來處理, 防止資料被鎖
    FTemp_CmdQueue.Clear();
    // Commands are moved out under a short lock so handlers run without blocking the receive
    // thread.
    lock (FCmdQueue)
    {
      while(FCmdQueue.Count != 0)
      {
        TPack_Cmd _pack_cmd = FCmdQueue.Dequeue();
        FTemp_CmdQueue.Enqueue(_pack_cmd);
      }
    }

    // 完成指令處理
    while (FTemp_CmdQueue.Count != 0)
    {
      TPack_Cmd pack_cmd = FTemp_CmdQueue.Dequeue();
      foreach (TCmdEvent_Data CmdEvent in FCmdEvent_List)
      {
        // Only the first handler with a matching id runs; a throwing handler is logged and the
        // loop goes on.
        if (CmdEvent.Cmd_Id == pack_cmd.Cmd.Cmd_Id)
        {
          try
          {
            CmdEvent.Func(pack_cmd.Cmd, pack_cmd.Bin_Data);
          }
          catch (Exception Ex)
          {
            Debug.Log(Ex);
          }

          // 清除 Data 二進位資料
          pack_cmd.Cmd = null;
          if(pack_cmd.Bin_Data != null)
          {
            pack_cmd.Bin_Data = null;
          }

          break;
        }
      }

      // pack_cmd 池存利用
      lock (FPool_CmdQueue)
      {
        // Every dispatched wrapper, handled or not, goes back to the pool for the receive thread.
        FPool_CmdQueue.Enqueue(pack_cmd);
      }
    }
  }

#endregion

} // TSocket
