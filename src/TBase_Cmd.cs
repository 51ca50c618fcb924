using System;
using System.Collections.Generic;

// 網路指令基底 (Cmd_Id 服務, Job_Id 工作)
public class TBase_Cmd
{
  // 解開指令處理
  public class TDeserialize_Data
  {
    // 依 Job_Id 把 JSON 轉成指令
    public delegate TBase_Cmd Deserialize(string _job_id, string _str);

    public string Cmd_Id;
    public Deserialize Func;
  }

  // 每個服務 (Cmd_Id) 註冊的解開函式
  static List<TDeserialize_Data> FDeserialize_List = new List<TDeserialize_Data>();

  // Read as _cmd.Cmd_Id through THelper's extension property. A member named Cmd_Id here would
  // hide TTitle_Client.Cmd_Id in its command classes' base(Cmd_Id, ...) calls.
  internal string FCmd_Id;
  public string Job_Id;

  // 建構
  public TBase_Cmd(string _cmd_id, string _job_id)
  {
    FCmd_Id = _cmd_id;
    Job_Id = _job_id;
  }

  // 增加解開處理 (同一 Cmd_Id 以第一個為準)
  public static void Add_Deserialize(string _cmd_id, TDeserialize_Data.Deserialize Func)
  {
    // The receive thread reads the list while a client may register on the main thread.
    lock (FDeserialize_List)
    {
      foreach (TDeserialize_Data Data in FDeserialize_List)
      {
        if (Data.Cmd_Id == _cmd_id)
        {
          return;
        }
      }

      TDeserialize_Data _data = new TDeserialize_Data();
      _data.Cmd_Id = _cmd_id;
      _data.Func = Func;
      FDeserialize_List.Add(_data);
    }
  }

  // 解開指令 (找不到處理時回傳 null)
  public static TBase_Cmd Deserialize(string _cmd_id, string _job_id, string _json)
  {
    TDeserialize_Data _data = null;
    lock (FDeserialize_List)
    {
      foreach (TDeserialize_Data Data in FDeserialize_List)
      {
        if (Data.Cmd_Id == _cmd_id)
        {
          _data = Data;
          break;
        }
      }
    }

    if (_data == null)
    {
      return null;
    }
    return _data.Func(_job_id, _json);
  }
}
