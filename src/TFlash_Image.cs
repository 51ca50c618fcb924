using UnityEngine;
using UnityEngine.UI;

public class TFlash_Image : MonoBehaviour
{
    #region Unity Element
    Image Self_Image;
    public Color color { get { return Self_Image.color; } }
    
    #endregion Unity Element

    #region Unity Element

    void Awake()
    {
        Self_Image = this.GetComponent<Image>();
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Counts down from 100 to 1 once per 2 seconds. Below 20, the last 0.4 s, alpha fades: at 1.9 s, 95
        // gives 5, alpha 0.25.
        int rCount = 100 - (int)(Time.time * 50) % 100;

        if (rCount < 20)
        {
            // Keeps the RGB and changes only alpha. It snaps back to 1 when the cycle restarts.
            Self_Image.color = new Color(Self_Image.color.r, Self_Image.color.g, Self_Image.color.b, ((float)rCount) / 20);
        }
        else
        {
            Self_Image.color = new Color(Self_Image.color.r, Self_Image.color.g, Self_Image.color.b, 1);
        }
    }
    #endregion

    #region Function

    public void Show()
    {
        this.gameObject.SetActive(true);
    }
    public void Hiden()
    {
        this.gameObject.SetActive(false);
    }
    #endregion
}
