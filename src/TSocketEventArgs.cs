/*
 * Carries one connection event kind plus named values, such as "Message" for error text.
 */
using System;
using System.Collections.Generic;

// 網路事件狀態
public class TSocketEventArgs: System.EventArgs
{
  // 事件類別
  public enum EventID
  {
    OnConnected      = 0x00,
    OnDisconnected   = 0x01,
    OnConnect_Err    = 0x02,
    OnConnect_Lost   = 0x03,
  };

  public readonly EventID ID;
  public Dictionary<string, object> Params = new Dictionary<string, object>();

  public TSocketEventArgs(EventID _id)
  {
    this.ID = _id;
  }

  public void Add(string key, object data)
  {
    Params.Add(key, data);
  }

  public object Get(string key)
  {
    object res = null;
    Params.TryGetValue(key, out res);
    return res;
  }

  public T Get<T>(string key)
  {
    object res = null;
    Params.TryGetValue(key, out res);
    // A missing key gives null for reference types; for a value type the cast throws.
    return (T)res;
  }
}
