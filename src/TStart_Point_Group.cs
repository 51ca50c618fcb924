/*
 * Collects the child TStart_Point objects into a singleton list and hides them at start. It
 * converts that list to and from flat float arrays of seven values per point: position x, y, z,
 * then rotation x, y, z, w. Decoding reuses existing points, creates extra ones from the
 * "Map/Start_Point" resource and destroys surplus ones. The same list serves random spawn picks
 * and distance tests.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TStart_Point_Group : MonoBehaviour {


	static TStart_Point_Group FInstance;
	
	public static TStart_Point_Group Instance
	{
		get
		{
			return FInstance;
		}
	}

	TStart_Point FStart_Point_prefab;

	[HideInInspector]
	public List<TStart_Point> Data_List;

	void Awake()
	{
		FInstance = this;

		Data_List = new List<TStart_Point>();
		foreach(TStart_Point lb in  gameObject.GetComponentsInChildren<TStart_Point>())
		{
			Data_List.Add(lb);
		}

		// This prefab is used only when a decoded array holds more points than the list.
		FStart_Point_prefab = Resources.Load<TStart_Point>("Map/Start_Point");

	}
	
	// Use this for initialization
	void Start () {

		TStart_Point lb;
		for(int i=0;i<Data_List.Count;i++)
		{
			lb = Data_List[i];
			lb.gameObject.SetActive(false);
		}
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public float[] Encode_Data()
	{
		
		TStart_Point lb;
		// For example, point 1's rotation w is stored at index 1*7+6 = 13.
		float[] lvec_ary = new float[Data_List.Count * 7];
		for(int i=0;i<Data_List.Count;i++)
		{
			lb = Data_List[i];

			lvec_ary[i * 7 + 0] = lb.transform.position.x;
			lvec_ary[i * 7 + 1] = lb.transform.position.y;
			lvec_ary[i * 7 + 2] = lb.transform.position.z;

			lvec_ary[i * 7 + 3] = lb.transform.rotation.x;
			lvec_ary[i * 7 + 4] = lb.transform.rotation.y;
			lvec_ary[i * 7 + 5] = lb.transform.rotation.z;
			lvec_ary[i * 7 + 6] = lb.transform.rotation.w;
		}
		
		return lvec_ary;
	}

	public void Decode_Data(float[] _vec_ary)
	{
		
		TStart_Point lb;
		for(int i=0;i<Data_List.Count;i++)
		{
			lb = Data_List[i];
			lb.gameObject.SetActive(false);
		}
		
		// Integer division drops an incomplete trailing record; a length of 15 gives 2 points.
		Int32 li_cnt = _vec_ary.Length / 7;
		for(int i=0;i<li_cnt;i++)
		{
			// Reuses existing points first and creates new ones only for extra entries.
			if(i < Data_List.Count)
			{
				lb = Data_List[i];
			}
			else
			{
				lb = GameObject.Instantiate(FStart_Point_prefab);
				lb.name = "Start_Point";
				lb.transform.SetParent(gameObject.transform);
				Data_List.Add(lb);
			}
			
			lb.transform.position = new Vector3(_vec_ary[i * 7 + 0],_vec_ary[i * 7 + 1],_vec_ary[i * 7 + 2]);
			lb.transform.rotation = new Quaternion(_vec_ary[i * 7 + 3],_vec_ary[i * 7 + 4],_vec_ary[i * 7 + 5],_vec_ary[i * 7 + 6]);
			// Decoded points stay inactive, like in Start; only their transforms are used.
			lb.gameObject.SetActive(false);
		}
		// Surplus old points are dropped, so a random pick finds only this list's points.
		for(int i=Data_List.Count - 1;i>=li_cnt;i--)
		{
			Destroy(Data_List[i].gameObject);
			Data_List.RemoveAt(i);
		}
	}

	public Transform Get_Rand_Transform()
	{
		// The integer Range excludes its maximum, so the index is always valid; the list must not
		// be empty.
		int li_rand = UnityEngine.Random.Range(0, Data_List.Count);
		return Data_List[li_rand].transform;

	}

	public bool Check_In_Range(Vector3 _vec,float _d)
	{
		TStart_Point lb;
		bool lb_ret = false;
		for(int i=0;i<Data_List.Count;i++)
		{
			lb = Data_List[i];
			// The comparison is strict: a point exactly _d away does not count, and an empty list
			// gives false.
			if(Vector3.Distance(_vec,lb.transform.position) < _d)
			{
				lb_ret = true;
				break;
			}
		}

		return lb_ret;

	}
}
