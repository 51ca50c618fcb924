/*
 * Keeps itself across scene loads and pumps socket and event queues every frame.
 */
using UnityEngine;

public class TUpdate_Send_Cmd : MonoBehaviour
{
  public TUpdate_Send_Cmd()
  {
  }

  void Awake()
  {
    DontDestroyOnLoad(this);
  }

  void Start()
  {

  }

  void Update()
  {
    TClient.Instance.Socket.Update();
    TEventArgs.Update();
  }
}
