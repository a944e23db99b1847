/*
 * Carries a selection change to event handlers: the chosen item, its index and an optional view.
 */
using System;

namespace NorviTix;

public class SelectedChangedEventArgs : EventArgs {
	// * 면적 선택 이벤트 인자
	public SelectedChangedEventArgs(object? selectedItem, int selectedItemIndex, IView? v) {
		this.SelectedItem = selectedItem;
		this.SelectedItemIndex = selectedItemIndex;
		this.TriView = v;
	}

	// * 다음 부분은 프로퍼티 선언.
	public object? SelectedItem { get; private set; }
	/// <summary>
	/// Stored as given, with no range check.
	/// </summary>
	public int SelectedItemIndex { get; private set; }
	public IView? TriView { get; private set; }
}
