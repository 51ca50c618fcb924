/*
 * Holds the remove-ad title and price text, both "Read..." at first.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class TShop_Data0
{
    public string RemoveAD_LocalizedTitle = "Read...";
    public string RemoveAD_localizedPriceString = "Read...";
}
