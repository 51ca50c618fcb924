/*
 * Once at start, calls TClient.Instance.Discount_Server, then THelper.Exit, in that order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TExitGame_Manger : MonoBehaviour {
    void Start () {
        TClient.Instance.Discount_Server();
        THelper.Exit();
    }
    void Update() {
    }
}
