/*
 * Makes a UI Text blink: every Flash_Time seconds its alpha dips to near 0 in roughly the last
 * fifth of the cycle, then returns to 1. Show and Hiden toggle the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class TFlash_Text : MonoBehaviour
{
    #region Unity Element
    Text Self_Text;
    public Color color { get { return Self_Text.color; } }
    public float Flash_Time;
    #endregion Unity Element

    #region Unity Element

    void Awake()
    {
        Self_Text = this.GetComponent<Text>();
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // A zero or negative period is replaced by 1 second before it is used as a divisor.
        if (Flash_Time <= 0)
        {
            Flash_Time = 1;
        }
        // Counts from 100 down to 1 each period; with Flash_Time 1 at 0.875 s, 87 gives 13, so
        // alpha 0.65.
        int rCount = 100 - (int)(Time.time * 1 / Flash_Time * 100) % 100;

        if (rCount < 20)
        {
            Self_Text.color = new Color(Self_Text.color.r, Self_Text.color.g, Self_Text.color.b, ((float)rCount) / 20);
        }
        else
        {
            Self_Text.color = new Color(Self_Text.color.r, Self_Text.color.g, Self_Text.color.b, 1);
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
