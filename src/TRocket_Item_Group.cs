/*
 * Pools TRocket_Item objects under one scene-wide instance set in Awake, and reuses inactive ones
 * instead of destroying them. Add makes local rockets with a fresh id in Owner mode, or remote
 * ones with a given id in Player mode. Del and Get_Rocket_Item look a rocket up by name among
 * active items only.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TRocket_Item_Group : MonoBehaviour
{
    private static TRocket_Item_Group FInstance;
    public static TRocket_Item_Group Instance
    {
        get { return FInstance; }
    }
    private TRocket_Item FRocket_Item_prefab;
    private List<TRocket_Item> FData_List;
    public List<TRocket_Item> Data_List
    {
        get { return FData_List; }
    }
    private void Awake()
    {
        FInstance = this;
        FData_List = new List<TRocket_Item>();
        FRocket_Item_prefab = Resources.Load<TRocket_Item>("Map/Rocket_Item");
    }
    private void Start()
    {
        
    }
    private void Update()
    {

    }
    /// <summary>
    /// An empty id means a local rocket. An id such as "7:42" is built from the owner's id and a
    /// random 0-999, and is drawn again while an active rocket already uses it.
    /// </summary>
    public TRocket_Item Add(String _id, Vector3 _vec, Quaternion _rot)
    {
        TRocket_Item.TMode _mode;
        TRocket_Item _item = null;
        if (_id == String.Empty)
        {
            Boolean _flag;
            do
            {
                _flag = false;
                _id = String.Format("{0}:{1}", TUsers.Instance.Owner.Id, UnityEngine.Random.Range(0, 1000));
                for (var i = 0; i < FData_List.Count; i++)
                {
                    _item = FData_List[i];
                    if (_item.gameObject.activeSelf && _item.name == _id)
                    {
                        _flag = true;
                        break;
                    }
                }
            } while (_flag);
            _mode = TRocket_Item.TMode.Owner;
        }
        else {
            _mode = TRocket_Item.TMode.Player;
        }
        // Reuses the first inactive rocket. If there is none, the loop leaves _item null and a new
        // one is instantiated and kept in the list.
        for (var i = 0; i < FData_List.Count; i++)
        {
            _item = FData_List[i];
            if (!_item.gameObject.activeSelf)
            {
                break;
            }
            _item = null;
        }        
        if (_item == null)
        {
            _item = Instantiate(FRocket_Item_prefab);
            _item.name = _id;
            _item.transform.SetParent(this.gameObject.transform);
            FData_List.Add(_item);
        }
        _item.Show(_mode, _id, _vec, _rot);
        return _item;
    }
    /// <summary>
    /// Deactivates only the first active rocket named _id, and does nothing when none matches.
    /// </summary>
    public void Del(String _id)
    {
        TRocket_Item _item = null;
        for (var i = 0; i < FData_List.Count; i++)
        {
            _item = FData_List[i];
            if (_item.gameObject.activeSelf && _item.name == _id)
            {
                _item.gameObject.SetActive(false);
                break;
            }
        }
    }
    public TRocket_Item Get_Rocket_Item(String _name_id)
    {
        TRocket_Item _item = null;
        for (var i = 0; i < FData_List.Count; i++)
        {
            _item = FData_List[i];
            if (_item.gameObject.activeSelf && _item.name == _name_id)
            {
                break;
            }
            _item = null;
        }
        return _item;
    }
}
