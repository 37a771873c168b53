using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Syncfusion.Maui.RadialMenu
{
	/// <summary>
	/// The items of a radial menu or of an item's sub menu.
	/// </summary>
	public class RadialMenuItemsCollection : ObservableCollection<SfRadialMenuItem>
	{
	}

	/// <summary>
	/// How the items fill the ring: all of them evenly (Default), or VisibleSegmentsCount segments
	/// with items placed by their SegmentIndex (Custom).
	/// </summary>
	public enum LayoutType
	{
		Default,
		Custom
	}

	/// <summary>
	/// Where the center button sits in the control.
	/// </summary>
	internal enum CenterButtonPlacement
	{
		Center
	}

	/// <summary>
	/// Raised before the ring opens; Cancel keeps it closed.
	/// </summary>
	public class OpeningEventArgs : CancelEventArgs
	{
	}

	public class OpenedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Raised before the ring closes; Cancel keeps it open.
	/// </summary>
	public class ClosingEventArgs : CancelEventArgs
	{
	}

	public class ClosedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Raised before the ring moves into or out of a sub menu; Cancel stays where it is.
	/// </summary>
	public class NavigatingEventArgs : CancelEventArgs
	{
	}

	public class NavigatedEventArgs : EventArgs
	{
	}

	public class CenterButtonBackTappedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Raised when a drag of the center button begins; Handled cancels the drag.
	/// </summary>
	public class DragBeginEventArgs : EventArgs
	{
		public Point Position { get; set; }
		public bool Handled { get; set; }
	}

	/// <summary>
	/// Raised when a drag of the center button ends; Handled puts the button back where it began.
	/// </summary>
	public class DragEndEventArgs : EventArgs
	{
		public Point OldValue { get; set; }
		public Point NewValue { get; set; }
		public bool Handled { get; set; }
	}

	/// <summary>
	/// Raised by an item when it is tapped; the sender is the item.
	/// </summary>
	public class ItemTappedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A touch going down on or coming up from an item.
	/// </summary>
	public class RadialMenuItemEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The radial menu's theme resources, merged into the control's resources.
	/// </summary>
	public class SfRadialMenuStyle : ResourceDictionary
	{
		public SfRadialMenuStyle()
		{
			this["SfRadialMenuRearViewHoveredColor"] = Color.FromRgba(0.28, 0.27, 0.31, 0.08);
			this["SfRadialMenuRearViewPressedColor"] = Color.FromRgba(0.28, 0.27, 0.31, 0.12);
		}
	}
}
