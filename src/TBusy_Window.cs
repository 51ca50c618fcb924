/*
 * Provides one full-screen busy overlay that uses the same rotating twelve-image gradient as the
 * busy image. Instance creates it on first use from the Window/Busy_Window resource and places it
 * under the Canvas object. Awake and OnDestroy keep the static reference in step with the live
 * object, while Is_Active and Off never create it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TBusy_Window : MonoBehaviour {
  private static TBusy_Window FInstance;

  private Image[] Loading_Image_ary = new Image[12];

  public static TBusy_Window Instance {
    get {
      if (FInstance == null) {
        GameObject _canvas_go = THelper.Get_GameObject("Canvas", true);

        TBusy_Window _origin = Resources.Load<TBusy_Window>("Window/Busy_Window");
        FInstance = GameObject.Instantiate(_origin);

        FInstance.gameObject.transform.SetParent(_canvas_go.transform);
        // SetParent keeps the world scale by default, which can change localScale, so it is reset
        // to one after parenting.
        FInstance.gameObject.transform.localScale = Vector3.one;
        FInstance.name = "Busy_Window";
      }
      return FInstance;
    }
  }

  public static bool Is_Active {
    get {
      if (FInstance == null) return false;
      return FInstance.gameObject.activeSelf;
    }
  }

  public static void Off() {
    if (FInstance == null) return;
    FInstance.gameObject.SetActive(false);
  }

  private void Awake() {
    FInstance = this;

    for (int i = 0; i < 12; ++i) {
      Loading_Image_ary[i] = THelper.GetChild_Component<Image>(gameObject, string.Format("Loading_Image{0}", i), true);
    }
  }

  private void OnDestroy() {
    FInstance = null;
  }

  private void Start() {

  }

  private void Update() {
    int index = (int)(Time.time * 12f);
    for (int i = 0; i < 12; ++i) {
      Loading_Image_ary[(index + i) % 12].color = Color.Lerp(Color.black, Color.white, i / 12f);
    }
  }


  public void Show() {
    // Anchors from 0 to 1 with zero offsets stretch the overlay over its whole parent, and moving
    // it to the last sibling draws it above the other children.
    RectTransform _rt = gameObject.GetComponent<RectTransform>();
    _rt.anchorMax = new Vector2(1, 1);
    _rt.anchorMin = new Vector2(0, 0);
    _rt.offsetMax = new Vector2(0, 0);
    _rt.offsetMin = new Vector2(0, 0);
    _rt.anchoredPosition = Vector2.zero;

    gameObject.SetActive(true);
    gameObject.transform.SetAsLastSibling();
  }

  public void Hide() {
    gameObject.SetActive(false);
  }
}
