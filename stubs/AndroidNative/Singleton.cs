// Stand-in for the Android Native plug-in's singleton base (SA.Common.Pattern.Singleton<T>): plain, written
// from the game's calls. Instance makes one hidden object that survives scene loads.
using UnityEngine;

namespace SA.Common.Pattern
{
	public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T FInstance;

		public static T Instance
		{
			get
			{
				if (FInstance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					FInstance = go.AddComponent<T>();
				}
				return FInstance;
			}
		}

		// Plug-in answers arrive on the main thread a frame later, as from the device.
		System.Action FPending;

		protected void Later(System.Action action) { FPending += action; }

		void Update()
		{
			System.Action a = FPending;
			FPending = null;
			if (a != null) a();
		}
	}
}
