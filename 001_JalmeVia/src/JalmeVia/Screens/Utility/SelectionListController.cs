/*
 * Builds a list of toggle items from data and tracks which one is selected. LoadSelectionItemGrid
 * destroys earlier items, creates one per data element under the viewport content, and lets the
 * caller fill it. It joins each item to the content's ToggleGroup, preselects the item with the
 * given id and scrolls to it. Toggle changes go through OnItemSelectionChanged, which updates
 * SelectedItem and raises SelectedItemChanged with the id or -1.
 */
using System;
using System.Collections.Generic;
using JalmeVia.Screens.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GarraRel.Utility.Unity.Extensions;

namespace JalmeVia.Screens.Utility {
	public class SelectionListController {
		private readonly List<SelectionItem>      mItems = new List<SelectionItem>();
		private readonly RectTransform            mViewportContent;
		private readonly SelectionItem            mSelectionItemPrefab;
		public readonly  SelectedItemEvent        SelectedItemChanged = new SelectedItemEvent();
		public           SelectionItem SelectedItem    { get { return this.mSelectedItem; } }
		private          bool mIsLoaded;

		public SelectionListController(SelectionItem aSelectionItemPrefab, RectTransform aViewportContent) {
			mSelectionItemPrefab = aSelectionItemPrefab;
			mViewportContent     = aViewportContent;
		}

		private SelectionItem mSelectedItem;

		/// <summary>
		/// -1 means no selection, the same value the event sends on deselection.
		/// </summary>
		public int SelectedId {
			get {
				return this.mSelectedItem != null ? this.mSelectedItem.Id : -1;
			}
		}

		public bool IsLoaded { get { return this.mIsLoaded; } }

		public void LoadSelectionItemGrid<T>(IList<T> aItemsData, Action<SelectionItem,T> aItemSetter, int aSelectedId) {
			// The items and the selection of a previous load go before the new ones come.
			this.mItems.ForEach(aItem => GameObject.Destroy(aItem.gameObject));
			this.mItems.Clear();
			this.mSelectedItem = null;

			var toggleGroup = this.mViewportContent.GetComponent<ToggleGroup>();
			for (int i = 0; i < aItemsData.Count; i++) {
				SelectionItem item = GameObject.Instantiate(this.mSelectionItemPrefab, this.mViewportContent);
				// The setter runs before the id comparison below, so it must assign the item's Id.
				aItemSetter(item, aItemsData[i]);
				item.onSelectedChanged.AddListener(isOn => {
					this.OnItemSelectionChanged(isOn, item);
				});
				item.Toggle.group = toggleGroup;

				// OnItemSelectionChanged is also called directly, so SelectedItemChanged fires for
				// the preselected item during loading; with duplicate ids the last match is the
				// last one passed to it.
				if (item.Id == aSelectedId) {
					item.Toggle.isOn = true;
					this.OnItemSelectionChanged(true, item);
				}

				this.mItems.Add(item);
			}

			// Snapping only happens when an item is selected and needs a ScrollRect among the
			// content's parents.
			if (this.mSelectedItem != null) {
				var scrollRect = this.mViewportContent.GetComponentInParent<ScrollRect>();
				scrollRect.SnapToItemPosition(this.mSelectedItem.transform as RectTransform, this.mViewportContent);
			}

			this.mIsLoaded = true;
		}

		private void OnItemSelectionChanged(bool aIsOn, SelectionItem aItem) {
			if (aIsOn) {
				this.mSelectedItem = aItem;
				this.SelectedItemChanged.Invoke(aItem.Id);
			} else {
				this.mSelectedItem = null;
				this.SelectedItemChanged.Invoke(-1);
			}
		}

		/// <summary>
		/// Only listeners and list entries are removed; the item objects, mSelectedItem and
		/// mIsLoaded are left as they are.
		/// </summary>
		public void Dispose() {
			for (var i = this.mItems.Count - 1; i >= 0; i--) {
				var item = this.mItems[i];
				item.onSelectedChanged.RemoveAllListeners();
				this.mItems.RemoveAt(i);
			}
		}

		#region Helper classes

		public class SelectedItemEvent : UnityEvent<int> {
		}

		#endregion
	}
}
