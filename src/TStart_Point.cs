using UnityEngine;

public class TStart_Point : MonoBehaviour {


	
	static TStart_Point FInstance;
	
	public static TStart_Point Instance
	{
		get
		{
			return FInstance;
		}
	}

	void Awake()
	{
		// The last instance to wake becomes the shared one.
		FInstance = this;
	}
	
	// Use this for initialization
	void Start () {
	
	}

	void OnDestroy()
	{
		// Clears the static reference so it never points at a destroyed object.
		FInstance = null;
	}

	// Update is called once per frame
	void Update () {
	
	}
}
