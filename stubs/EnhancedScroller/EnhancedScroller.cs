// Stand-in for the EnhancedScroller list view (EnhancedUI.EnhancedScroller: EnhancedScroller,
// EnhancedScrollerCellView, IEnhancedScrollerDelegate): a replacement written from the game's calls. A
// vertical list whose delegate gives the cell count, sizes and views; only the cells that lie in the
// scroller's height are live (active children, top to bottom), the others wait inactive for reuse.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public interface IEnhancedScrollerDelegate
	{
		int GetNumberOfCells(EnhancedScroller scroller);
		float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
		EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
	}

	public class EnhancedScrollerCellView : MonoBehaviour
	{
		// Cells with the same identifier are reused for one another.
		public string cellIdentifier;

		public virtual void RefreshCellView() { }
	}

	public class EnhancedScroller : MonoBehaviour
	{
		IEnhancedScrollerDelegate FDelegate;
		bool FReload_Flag;
		List<float> FOffsets = new List<float>();		// start of each cell, then the total length
		float FScrollPosition;
		List<EnhancedScrollerCellView> FActive = new List<EnhancedScrollerCellView>();
		List<EnhancedScrollerCellView> FRecycled = new List<EnhancedScrollerCellView>();

		// Setting it reloads the list on the scroller's next Update.
		public IEnhancedScrollerDelegate Delegate
		{
			get { return FDelegate; }
			set { FDelegate = value; FReload_Flag = true; }
		}

		float ViewSize { get { return GetComponent<RectTransform>().rect.height; } }

		float MaxScroll { get { return Mathf.Max(0f, FOffsets[FOffsets.Count - 1] - ViewSize); } }

		// Asks the delegate again for the count and sizes, scrolls to the factor (0 top, 1 bottom) and
		// rebuilds the live cells. Without a delegate yet (a window's Show before its Start) it does nothing.
		public void ReloadData(float scrollPositionFactor = 0f)
		{
			if (FDelegate == null) return;
			FReload_Flag = false;
			FOffsets.Clear();
			float pos = 0f;
			int count = FDelegate.GetNumberOfCells(this);
			for (int i = 0; i < count; i++)
			{
				FOffsets.Add(pos);
				pos += FDelegate.GetCellViewSize(this, i);
			}
			FOffsets.Add(pos);
			FScrollPosition = scrollPositionFactor * MaxScroll;
			Layout();
		}

		public void RefreshActiveCellViews()
		{
			foreach (var cell in FActive) cell.RefreshCellView();
		}

		// A recycled cell with the prefab's identifier, or a new copy of the prefab.
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			var cell = FRecycled.Find(c => c.cellIdentifier == cellPrefab.cellIdentifier);
			if (cell != null)
			{
				FRecycled.Remove(cell);
				return cell;
			}
			cell = Instantiate(cellPrefab);
			cell.transform.SetParent(transform, false);
			return cell;
		}

		// For the host's scroll command: scrolls so that the cell of dataIndex is the first live one (as far as the list reaches).
		public void JumpToDataIndex(int dataIndex)
		{
			FScrollPosition = Mathf.Clamp(FOffsets[dataIndex], 0f, MaxScroll);
			Layout();
		}

		void Layout()
		{
			foreach (var cell in FActive)
			{
				cell.gameObject.SetActive(false);
				FRecycled.Add(cell);
			}
			FActive.Clear();
			float end = FScrollPosition + ViewSize;
			for (int i = 0; i < FOffsets.Count - 1; i++)
			{
				if (FOffsets[i + 1] <= FScrollPosition || FOffsets[i] >= end) continue;
				var cell = FDelegate.GetCellView(this, i, i);
				cell.transform.SetAsLastSibling();
				cell.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, FScrollPosition - FOffsets[i]);
				cell.gameObject.SetActive(true);
				FActive.Add(cell);
			}
		}

		void Update()
		{
			if (FReload_Flag) ReloadData();
		}
	}
}
