/*
 * Shows a flag sprite for a country code, loading each sprite from Resources on first use and
 * caching it in a static dictionary shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TFlag_Image : MonoBehaviour {
    public static Dictionary<string, Sprite> Flags_Sprite_List = new Dictionary<string, Sprite>();
    Image FSelf_Image;
    string FCountry_Code;

    /// <summary>
    /// Codes are stored lowercased, so cache keys and the flags/ path ignore case; null becomes an
    /// empty string.
    /// </summary>
    public string Country_Code {
        get {
            return FCountry_Code;
        }
        set {
            if(value != null) {
                FCountry_Code = value.ToLower ();
            } else {
                FCountry_Code = string.Empty;
            }
            // Before Awake the image is null, so the code is stored but no sprite is set and the
            // object is not shown.
            if(FSelf_Image) {
                Sprite tp_sprite;
                if(Flags_Sprite_List.TryGetValue(FCountry_Code, out tp_sprite)) {
                    FSelf_Image.sprite = tp_sprite;
                } else {
                    tp_sprite = Resources.Load<Sprite>("flags/" + FCountry_Code.ToLower());
                    // When no sprite is found, the previous sprite stays and the object is still
                    // shown.
                    if (tp_sprite != null) {
                        Flags_Sprite_List.Add (FCountry_Code, tp_sprite);
                        FSelf_Image.sprite = tp_sprite;
                    }
                }
                gameObject.SetActive(true);
            }
        }
    }

    void Awake() {
        FSelf_Image = GetComponent<Image>();
    }

    // Use this for initialization
    void Start () {
        
    }
    
    // Update is called once per frame
    void Update () {
    }

    public void Hiden() {
        gameObject.SetActive(false);
    }

}
