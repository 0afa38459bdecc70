/*
 * Shows a list as pages of widgets. Init stores the items and picks the page that holds the
 * selected index. RefreshDisplay creates up to perScreenCount widgets from buttonTemplate in a
 * grid of columnCount columns, and Next and Previous move one page. Widgets report clicks back
 * through Selected, which raises onSelected with the item's index and tells every live widget. The
 * paging buttons hide during a page change and reappear below the last row two frames later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ListController<T, WidgetType> : MonoBehaviour where WidgetType : MonoBehaviour, IWidgetVR<T>
{
	protected List<T> _items;

	public Transform root;

	public int columnCount = 1;

	public WidgetType buttonTemplate;

	public VRButtonBase nextButton;

	public VRButtonBase previousButton;

	public Text tooltip;

	public float verticalSpacing;

	public float horizontalSpacing;

	public float timing = 0.1f;

	public int perScreenCount = 5;

	protected int _pagingIndex;

	protected T _selected;

	private int _tmpIndex;

	private float _itemWidth;

	/// <summary>
	/// Holds the widgets now on screen, which are disposed on each refresh or disable.
	/// </summary>
	private List<WidgetType> _garbage = new List<WidgetType>();

	public T Selected
	{
		get
		{
			return _selected;
		}
		set
		{
			_selected = value;
			if (this.onSelected != null)
			{
				for (int i = 0; i < _items.Count; i++)
				{
					// Items are matched with Equals, so onSelected fires once for every equal item
					// in the list.
					if (_items[i].Equals(_selected))
					{
						this.onSelected(i, _selected);
					}
				}
			}
			for (int j = 0; j < _garbage.Count; j++)
			{
				_garbage[j].OnSelectionChanged(_selected);
			}
		}
	}

	public event Action<int, T> onSelected;

	protected virtual void Awake()
	{
		// Awake requires tooltip and both paging buttons to be assigned.
		tooltip.text = "";
		previousButton.onClick.AddListener(Previous);
		nextButton.onClick.AddListener(Next);
	}

	public void Init(List<T> list, int selectedIndex = 0)
	{
		_items = list;
		// Integer division picks the page. With selectedIndex 7 and perScreenCount 5, the list
		// opens on page 1.
		_pagingIndex = selectedIndex / perScreenCount;
		RefreshDisplay(delegate
		{
			// Selection is applied after the widgets exist, so the new widgets receive it.
			Selected = list[selectedIndex];
		});
	}

	protected virtual void OnEnable()
	{
		RefreshDisplay();
	}

	protected virtual void OnDisable()
	{
		InstantClear();
	}

	private void RefreshDisplay(Action callback = null)
	{
		if (_items == null)
		{
			return;
		}
		InstantClear();
		_tmpIndex = 0;
		// This is the number of widgets on the current page. With 12 items, page 2 and 5 per
		// screen, it is min(12 - 10, 5) = 2.
		for (int i = 0; i < Mathf.Min(_items.Count - _pagingIndex * perScreenCount, perScreenCount); i++)
		{
			int itemIndex = _pagingIndex * perScreenCount + _tmpIndex;
			WidgetType widget = UnityEngine.Object.Instantiate(buttonTemplate);
			Parent(widget.transform, root);
			widget.SetUp(_items[itemIndex], itemIndex);
			widget.onSelected += delegate(T x)
			{
				Selected = x;
			};
			// Grid placement: with 2 columns, _tmpIndex 3 gives column 1 and row 1, so x =
			// horizontalSpacing and y = -verticalSpacing.
			widget.transform.localPosition = new Vector3((float)(_tmpIndex % columnCount) * horizontalSpacing, (float)(-(_tmpIndex / columnCount)) * verticalSpacing);
			// The suffix comes from the live widget count, so widgets on one page get distinct
			// names.
			widget.name += $"_{_garbage.Count}";
			_garbage.Add(widget);
			_tmpIndex++;
			// The last widget's width sets where the next button sits horizontally.
			_itemWidth = widget.GetComponent<RectTransform>().rect.width;
		}
		for (int j = 0; j < _garbage.Count; j++)
		{
			_garbage[j].OnSelectionChanged(_selected);
		}
		StartCoroutine(DelayedPreviousNext());
		callback?.Invoke();
	}

	private IEnumerator DelayedPreviousNext()
	{
		yield return Globals.waitForEndOfFrame;
		yield return Globals.waitForEndOfFrame;
		RefreshPreviousNext();
	}

	private void Parent(Transform tr, Transform root)
	{
		tr.SetParent(root);
		tr.localScale = Vector3.one;
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
	}

	private void InstantClear()
	{
		// Disposal is left to each widget before the list is emptied.
		for (int i = 0; i < _garbage.Count; i++)
		{
			_garbage[i].Dispose();
		}
		_garbage.Clear();
	}

	public void Next()
	{
		_pagingIndex++;
		// The buttons are hidden at once. DelayedPreviousNext restores them after the redraw.
		RefreshPreviousNext(forceHide: true);
		RefreshDisplay();
	}

	public void Previous()
	{
		_pagingIndex--;
		RefreshPreviousNext(forceHide: true);
		RefreshDisplay();
	}

	private void RefreshPreviousNext(bool forceHide = false)
	{
		// The buttons go on the row after the last full row. With 5 items in 2 columns, that is
		// row 2.
		previousButton.transform.localPosition = new Vector3(0f, (float)(-(_tmpIndex / columnCount)) * verticalSpacing);
		nextButton.transform.localPosition = new Vector3(_itemWidth, (float)(-(_tmpIndex / columnCount)) * verticalSpacing);
		previousButton.gameObject.SetActive(!forceHide && _pagingIndex > 0);
		// Next appears only when items remain past this page. On page 1 with 5 per screen and 12
		// items, 10 < 12 shows it.
		nextButton.gameObject.SetActive(!forceHide && _items != null && (_pagingIndex + 1) * perScreenCount < _items.Count);
	}
}
