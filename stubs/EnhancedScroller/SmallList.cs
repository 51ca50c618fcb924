// Stand-in for EnhancedScroller's list type (EnhancedUI.SmallList<T>): a replacement written from the game's
// calls, over a List<T>.
using System.Collections.Generic;

namespace EnhancedUI
{
	public class SmallList<T>
	{
		List<T> FData = new List<T>();

		public int Count { get { return FData.Count; } }

		public T this[int index] { get { return FData[index]; } }

		public void Add(T item) { FData.Add(item); }
	}
}
