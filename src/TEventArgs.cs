/*
 * Game events: each carries an IDs value and named parameters, waits in EventQueue and is handed
 * to the OnEventArgs subscribers when Update drains the queue.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

// 遊戲事件 (TClient / TTitle_Client / TGame_Client 收到指令後排入 EventQueue, 主執行緒送出)
public class TEventArgs: System.EventArgs
{
  // 事件類別
  public enum IDs
  {
    Noop,

    // 連線
    Ret_Connected,
    Ret_Discounted,

    // TClient
    Ret_Login,
    Event_Ping,
    Ret_Update_ProFile,
    Event_Update_ProFile,

    // TTitle_Client
    Ret_Title_Data,
    Ret_LeaderBoard_User_Data,
    Ret_Buy_Item,
    Ret_Area_Data,

    // TGame_Client
    Ret_Enter_Room,
    Event_Enter_Room,
    Ret_Leave_Room,
    Event_Leave_Room,
    Ret_Update_Game,
    Event_Update_Game,
    Ret_Update_CarType,
    Event_Update_CarType,
    Ret_Car_Collider,
    Event_Car_Collider,
    Ret_Get_Item,
    Event_Get_Item,
    Event_Add_Items,
    Ret_Add_Mine,
    Event_Add_Mine,
    Ret_Del_Mine,
    Event_Del_Mine,
    Ret_Add_Splotch,
    Event_Add_Splotch,
    Ret_Del_Splotch,
    Event_Del_Splotch,
    Ret_Add_Rocket,
    Event_Level_Up,
    Event_New_Flag,
    Event_Get_Flag,
    Event_Del_Flag,
    Event_Flag_Winner,
    Ret_Update_LeaderBoard,
    Ret_Open_Voice,
    Event_Open_Voice,
    Ret_Close_Voice,
    Event_Close_Voice,
    Ret_Update_Voice,
    Event_Update_Voice,
  };

  // 事件處理
  public delegate void OnEventArgsHandler(TEventArgs e);
  public static event OnEventArgsHandler OnEventArgs;

  // 待送出的事件
  public static Queue<TEventArgs> EventQueue = new Queue<TEventArgs>();

  public readonly IDs ID;
  private Dictionary<string, object> FParams = new Dictionary<string, object>();

  public TEventArgs(IDs _id)
  {
    this.ID = _id;
  }

  public void Add(string key, object data)
  {
    // Dictionary.Add throws on a key the event already holds, so each key is set once per event.
    FParams.Add(key, data);
  }

  public T Get<T>(string key)
  {
    object res = null;
    FParams.TryGetValue(key, out res);
    // A missing key leaves res null: a reference type then comes back null, while a value type
    // such as int throws on the cast, as does a stored value of another type.
    return (T)res;
  }

  // 主執行緒每個 frame 呼叫 (TUpdate_Send_Cmd)
  public static void Update()
  {
    // Count is read on each pass, so an event enqueued by a handler is sent in this same call.
    while (EventQueue.Count != 0)
    {
      TEventArgs _args = EventQueue.Dequeue();
      // With no subscriber the event is still dequeued, so it is dropped.
      if (OnEventArgs != null)
      {
        // As TSocket.Update does for commands: a failing handler does not stop the queue.
        try
        {
          OnEventArgs(_args);
        }
        catch (Exception _ex)
        {
          Debug.Log(_ex);
        }
      }
    }
  }
}
