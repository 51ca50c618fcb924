using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Pool of mine objects, reused in the same way as the rocket pool.
/// </summary>
public class TMine_Item_Group : MonoBehaviour
{
    private static TMine_Item_Group FInstance;
    public static TMine_Item_Group Instance
    {
        get { return FInstance; }
    }
    private TMine_Item FMine_Item_prefab;
    private List<TMine_Item> FData_List;
    public List<TMine_Item> Data_List
    {
        get { return FData_List; }
    }
    private void Awake()
    {
        FInstance = this;
        FData_List = new List<TMine_Item>();
        FMine_Item_prefab = Resources.Load<TMine_Item>("Map/Mine_Item");
    }
    /// <summary>
    /// An empty id gets a generated "ownerId:n" (n from 0 to 999) not used by an active mine.
    /// Unlike rockets, the mode does not depend on the id.
    /// </summary>
    public TMine_Item Add(String _id, Vector3 _vec, Quaternion _rot, Boolean _enabled)
    {
        TMine_Item _item = null;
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
            
        }
        // _item is reset inside the loop, so only an inactive item is reused.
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
            _item = Instantiate(FMine_Item_prefab);
            _item.name = _id;
            _item.transform.SetParent(this.gameObject.transform);
            FData_List.Add(_item);
        }
        _item.Show(_id, _vec, _rot, _enabled);
        return _item;
    }
    public void Del(String _id)
    {
        TMine_Item _item = null;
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
    /// <summary>
    /// Replaces all mines with the given list. Each entry needs at least seven floats: position
    /// xyz then rotation xyzw.
    /// </summary>
    public void Decode_Data(TGame_Client.TCmd_Mine[] _ary)
    {
        for (var i = 0; i < FData_List.Count; i++)
        {
            FData_List[i].gameObject.SetActive(false);
        }
        TGame_Client.TCmd_Mine _item;
        for (var i = 0; i < _ary.Length; i++)
        {
            _item = _ary[i];
            Add(_item.Id, new Vector3(_item.Data_ary[0], _item.Data_ary[1], _item.Data_ary[2]), new Quaternion(_item.Data_ary[3], _item.Data_ary[4], _item.Data_ary[5], _item.Data_ary[6]), true);
        }
    }
    /// <summary>
    /// True if any active mine is nearer than _d; an empty pool gives false.
    /// </summary>
    public Boolean Check_In_Range(Vector3 _vec, float _d)
    {
        TMine_Item _item;
        Boolean _result = false;
        for (var i = 0; i < Data_List.Count; i++)
        {
            _item = Data_List[i];
            if (!_item.gameObject.activeSelf)
            {
                continue;
            }
            if (Vector3.Distance(_vec, _item.transform.position) < _d)
            {
                _result = true;
                break;
            }
        }
        return _result;
    }
}
