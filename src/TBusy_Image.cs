/*
 * Animates twelve child images named Loading_Image0 to Loading_Image11 as a rotating gray
 * gradient, and Show and Hide switch the whole object on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class TBusy_Image : MonoBehaviour {
  private Image[] Loading_Image_ary = new Image[12];

  private void Awake() {
    for (int i = 0; i < 12; ++i) {
      Loading_Image_ary[i] = THelper.GetChild_Component<Image>(gameObject, string.Format("Loading_Image{0}", i), true);
    }
  }

  private void Start() {

  }

  private void Update() {
    // Advances one step every 1/12 second; image (index+11)%12 is the brightest (11/12 gray), so
    // image 11 leads at index 12 and image 0 at index 13.
    int index = (int)(Time.time * 12f);
    for (int i = 0; i < 12; ++i) {
      Loading_Image_ary[(index + i) % 12].color = Color.Lerp(Color.black, Color.white, i / 12f);
    }
  }

  public void Show() {
    gameObject.SetActive(true);
  }

  public void Hide() {
    gameObject.SetActive(false);
  }
}
