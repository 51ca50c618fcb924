/*
 * Shows a country flag on this object's SpriteRenderer, sharing loaded sprites through the
 * TFlag_Image.Flags_Sprite_List cache.
 */
using System;
using UnityEngine;

public class TFlag_Sprite : MonoBehaviour
{

    private SpriteRenderer FSpriteRenderer;
    private string FCountry_Code;

    public string Country_Code
    {
        get
        {
            return FCountry_Code;
        }
        // Codes are lowercased and null becomes empty. The sprite comes from the cache, or is
        // loaded from Resources under "flags/" and cached only when found. The object is activated
        // even when no sprite is found, but only once Awake has found the renderer.
        set
        {
            if (value != null)
                FCountry_Code = value.ToLower();
            else
                FCountry_Code = string.Empty;

            if (FSpriteRenderer)
            {
                Sprite _sprite;
                if (TFlag_Image.Flags_Sprite_List.TryGetValue(FCountry_Code, out _sprite) == true)
                {
                    FSpriteRenderer.sprite = _sprite;
                }
                else
                {
                    _sprite = Resources.Load<Sprite>("flags/" + FCountry_Code.ToLower());
                    if (_sprite != null)
                    {
                        TFlag_Image.Flags_Sprite_List.Add(FCountry_Code, _sprite);
                        FSpriteRenderer.sprite = _sprite;
                    }
                }

                this.gameObject.SetActive(true);
            }
        }
    }

	// Use this for initialization
	void Awake () {
        FSpriteRenderer = this.GetComponent<SpriteRenderer>();
    }
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Hiden()
    {
        this.gameObject.SetActive(false);
    }
}
