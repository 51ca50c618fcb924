/*
 * Pools the map items (coins, splotches, mines, rockets, oil, life, enemy and flag points) as
 * children of this object, loading one prefab per kind from Resources. Each item is identified by
 * its object name, set to its id as a decimal string. Add places an item by first reusing an
 * active one with the same id and kind, then an inactive one of that kind, and only then
 * instantiating a new one. Clear deactivates every item so later Add calls recycle them, and
 * Get_Item finds active items by id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TItem_Group : MonoBehaviour {

	private static TItem_Group FInstance;
	public static TItem_Group Instance { get { return FInstance; } }

	private TEnemy_Point FEnemy_Point_prefab;
	private TOil_Point FOil_Point_prefab;
	private TLife_Point FLife_Point_prefab;
	private TCoin_Point FCoin_Point_prefab;
	private TRocket_Point FRocket_Point_prefab;
	private TMine_Point FMine_Point_prefab;
	private TSplotch_Point FSplotch_Point_prefab;
	private TFlag_Point FFlag_Point_prefab;

	private List<Component> FData_List;
	public List<Component> Data_List { get { return FData_List; } }

	public Vector3 Flag_Position;

	void Awake() {
		FInstance = this;

		FData_List = new List<Component>();

		FEnemy_Point_prefab = Resources.Load<TEnemy_Point>("Map/Enemy_Point");
		FOil_Point_prefab = Resources.Load<TOil_Point>("Map/Oil_Point");
		FLife_Point_prefab = Resources.Load<TLife_Point>("Map/Life_Point");
		FCoin_Point_prefab = Resources.Load<TCoin_Point>("Map/Coin_Point");
		FRocket_Point_prefab = Resources.Load<TRocket_Point>("Map/Rocket_Point");
		FMine_Point_prefab = Resources.Load<TMine_Point>("Map/Mine_Point");
		FSplotch_Point_prefab = Resources.Load<TSplotch_Point>("Map/Splotch_Point");
		FFlag_Point_prefab = Resources.Load<TFlag_Point>("Map/Flag_Point");
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Only deactivates; the items stay in FData_List for reuse by Add.
	/// </summary>
	public void Clear() {
		Component sComponent;

		// 숨기기
		for(int i=0; i<FData_List.Count; i++) {
			sComponent = FData_List[i];
			sComponent.gameObject.SetActive(false);
		}
	}

   	public void Add(int _id, int _type, Vector3 _pos) {
		Component sComponent = null;
		// Id 42 becomes the name "42", which is also what Get_Item compares against.
		string sComponent_id = string.Format("{0}",_id);

		// 아이디와 타입이 같은것 찾기
		for(int i=0; i<FData_List.Count; i++) {
			sComponent = FData_List[i];
			if(sComponent.gameObject.activeSelf 
			&& ((UnityEngine.Object)sComponent).name == sComponent_id) {
				if(_type == 0 && sComponent is TCoin_Point) { break; }
				if(_type == 1 && sComponent is TSplotch_Point) { break; }
				if(_type == 2 && sComponent is TMine_Point) { break; }
				if(_type == 3 && sComponent is TRocket_Point) { break; }
				if(_type == 4 && sComponent is TOil_Point) { break; }
				if(_type == 5 && sComponent is TLife_Point) { break; }
				if(_type == 6 && sComponent is TEnemy_Point) { break; }
				if(_type == 7 && sComponent is TFlag_Point) { break; }
			}
			// Reset on every miss, so after the loop sComponent is non-null only if a break found
			// a match.
			sComponent = null;
		}
		if(sComponent == null) {
			// Second pass: any inactive pooled item of the requested kind, whatever its old name.
			for(int i=0; i<FData_List.Count; i++) {
				sComponent = FData_List[i];
				if(!sComponent.gameObject.activeSelf) {
					if(_type == 0 && sComponent is TCoin_Point) { break; }
					if(_type == 1 && sComponent is TSplotch_Point) { break; }
					if(_type == 2 && sComponent is TMine_Point) { break; }
					if(_type == 3 && sComponent is TRocket_Point) { break; }
					if(_type == 4 && sComponent is TOil_Point) { break; }
					if(_type == 5 && sComponent is TLife_Point) { break; }
					if(_type == 6 && sComponent is TEnemy_Point) { break; }
					if(_type == 7 && sComponent is TFlag_Point) { break; }
				}
				sComponent = null;
			}
		}
		// 새로 만들기
		if(sComponent == null) {
			// Type codes 1 to 7 map to the same classes as the checks above; 0 or any other value
			// creates a coin.
			switch(_type) {
				case 1: sComponent = GameObject.Instantiate(FSplotch_Point_prefab); break;
				case 2: sComponent = GameObject.Instantiate(FMine_Point_prefab); break;
				case 3: sComponent = GameObject.Instantiate(FRocket_Point_prefab); break;
				case 4: sComponent = GameObject.Instantiate(FOil_Point_prefab); break;
				case 5: sComponent = GameObject.Instantiate(FLife_Point_prefab); break;
				case 6: sComponent = GameObject.Instantiate(FEnemy_Point_prefab); break;
				case 7: sComponent = GameObject.Instantiate(FFlag_Point_prefab); break;
				default: 
				sComponent = GameObject.Instantiate(FCoin_Point_prefab);
				break;
			}
			sComponent.transform.SetParent(gameObject.transform);
			FData_List.Add(sComponent);
		}
		((UnityEngine.Object)sComponent).name = sComponent_id;

		// Enemy points are positioned and activated through their own Show; all other kinds are
		// moved, then activated.
		if(sComponent is TEnemy_Point) {
			((sComponent as TEnemy_Point)).Show(_pos);
		} else {
			sComponent.transform.position = _pos;
			sComponent.gameObject.SetActive(true);
		}

		if(_type == 7) {
			// Keeps the position of the latest flag added; Clear does not reset it.
			Flag_Position = _pos;
		}
	}
	
	/// <summary>
	/// Returns the first active item with this id, of any kind, or null; after Clear every lookup
	/// returns null.
	/// </summary>
	public Component Get_Item(int _id) {
		string sId = string.Format("{0}", _id);

		Component rComponent = null;
		for(int i=0; i<FData_List.Count; i++) {
			rComponent = FData_List[i];
			if(rComponent.gameObject.activeSelf && ((UnityEngine.Object)rComponent).name == sId) {
				break;
			}
			rComponent = null;
		}
		return rComponent;
	}
}
