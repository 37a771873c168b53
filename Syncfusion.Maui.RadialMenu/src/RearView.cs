using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.RadialMenu
{
    internal class RearView : SfView, ITouchListener
    {

        #region Fields

        #region Internal Fields

        /// <summary>
        ///Initial Radial View instance.
        /// </summary>
        internal SfRadialMenu sfRadialMenu;

        /// <summary>
        /// Defines the round button
        /// </summary>
        internal RoundButtonView initialRoundView;

        internal int drillDownLevel;

        /// <summary>
        /// Radial Items Collection
        /// </summary>
        internal ObservableCollection<SfRadialMenuItem> radialItemsViews = new ObservableCollection<SfRadialMenuItem>();

        /// <summary>
        /// Radial Navigated Items
        /// </summary>
        internal ObservableCollection<SfRadialMenuItem> radialSubItemViews = new ObservableCollection<SfRadialMenuItem>();

        /// <summary>
        /// Collections of radial items
        /// </summary>
        internal ObservableCollection<ObservableCollection<SfRadialMenuItem>> TotalItems = new ObservableCollection<ObservableCollection<SfRadialMenuItem>>();

        /// <summary>
        /// Previously Added Items Collection
        /// </summary>
        private ObservableCollection<SfRadialMenuItem> previousCollection = new ObservableCollection<SfRadialMenuItem>();

        /// <summary>
        /// Defines the TextDrawingHelper.
        /// </summary>
        internal TextDrawingHelper textDrawingHelper;

        /// <summary>
        /// Radial Template Items Collection
        /// </summary>
        internal ObservableCollection<View> itemTemplateViews = new ObservableCollection<View>();

        #endregion

        #region Private Fields


        /// <summary>
        /// The sector values list
        /// </summary>
         IList<double> sectorValues = new List<double>();

        /// <summary>
        /// The sector start values list
        /// </summary>
        IList<double> sectorStartValues = new List<double>();

        /// <summary>
        /// The sector end values list
        /// </summary>
        IList<double> sectorEndValues = new List<double>();

        /// <summary>
        /// Defines the endAngle.
        /// </summary>
        double endAngle, sectorAngle, total, sectorDataPoint, sectorEndAngle, sectorStartAngle, drawStartAngle, drawEndAngle, centerX, centerY;

        ///<summary>
        /// Angle of the initial touch point
        /// </summary>
        double initialAngle;

        /// <summary>
        /// Defines the radius.
        /// </summary>
        public float radius;

        /// <summary>
        /// Defines the result by two.
        /// </summary>
        const int resultByTwo = 2;

        /// <summary>
        /// Defines the pressed coordinate
        /// </summary>
        Point itemPoint, lastMousePosition;

        /// <summary>
        /// Defines the movement threshold
        /// </summary>
        const int movementThreshold = 10;

        /// <summary>
        /// Defines the index
        /// </summary>
        int selectedIndex = -1, itemsCount;

        /// <summary>
        /// Defines the isSelected
        /// </summary>
        bool isPressed, isMoved, isSelected, isTouchedOutBounds, isMatchingCount;

        /// <summary>
        /// Define the SfRadialMenuItem
        /// </summary>
        SfRadialMenuItem selectedItem, navigatedMenuItem;

        /// <summary>
        /// Defines the RadialMenuItems
        /// </summary>
        List<object> radialMenuItemsObject = new List<object>();

        #endregion

        #endregion

        #region Implicit Variables

        /// <summary>
        /// Identifies the <see cref="HoveredColorProperty"/> bindable property.
        /// </summary>
        internal static readonly BindableProperty HoveredColorProperty =
            BindableProperty.Create(
                nameof(HoveredColor),
                typeof(Color),
                typeof(RearView),
                Color.FromRgba(0.28, 0.27, 0.31, 0.08),
                BindingMode.TwoWay);

        /// <summary>
        /// Identifies the <see cref="PressedColorProperty"/> bindable property.
        /// </summary>
        internal static readonly BindableProperty PressedColorProperty =
            BindableProperty.Create(
                nameof(PressedColor),
                typeof(Color),
                typeof(RearView),
                Color.FromRgba(0.28, 0.27, 0.31, 0.12),
                BindingMode.TwoWay);

        #endregion

        #region Constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="RearView"/> class.
        /// </summary>
        public RearView()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RearView"/> class.
        /// </summary>
        /// <param name="radialMenu">Radial menu that contains this item.</param>
        /// <param name="roundButtonView">Center Button Round View</param>
        public RearView(SfRadialMenu radialMenu, RoundButtonView roundButtonView) : base()
        {
            this.sfRadialMenu = radialMenu;
            this.initialRoundView = roundButtonView;
            this.InitializeElements();
            this.SetDynamicResource(HoveredColorProperty, "SfRadialMenuRearViewHoveredColor");
            this.SetDynamicResource(PressedColorProperty, "SfRadialMenuRearViewPressedColor");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value that indicates the interior color of the radial item when the mouse is hovered.
        /// </summary>
        /// <value>
        /// A <see cref="Color"/> represents the hovered color of the radial item. Default value is <see cref="Color.FromRgba" />.
        /// </value>
        /// <autogeneratedoc/>
        internal Color HoveredColor
        {
            get
            {
                return (Color)GetValue(HoveredColorProperty);
            }

            set
            {
                SetValue(HoveredColorProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the value that indicates the interior color of the radial item when mouse is pressed.
        /// </summary>
        /// <value>
        /// A <see cref="Color"/> represents the pressed color of the radial item. Default value is <see cref="Color.FromRgba"/>.
        /// </value>
        /// <autogeneratedoc/>
        internal Color PressedColor
        {
            get
            {
                return (Color)GetValue(PressedColorProperty);
            }

            set
            {
                SetValue(PressedColorProperty, value);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// This will invalidate the layout for the RearView.
        /// </summary>
        /// <autogeneratedoc/>
        internal void InvalidateLayout()
        {
            InvalidateMeasure();
        }

        /// <summary>
        /// This will invalidate the drawing for RearView.
        /// </summary>
        /// <autogeneratedoc/>
        internal void InvalidateDraw()
        {
            InvalidateDrawable();
        }

        /// <summary>
        /// This will call to invalidate 
        /// </summary>
        internal void Invalidate()
        {
            InvalidateMeasure();
            InvalidateDrawable();
        }

        /// <summary>
        /// This will update the mouse index value.
        /// </summary>
        /// <param name="IsMousePressedOver"></param>
        internal void UpdateMouseIndex(bool IsMousePressedOver)
        {
            this.ChangeVisualStateFunction(IsMousePressedOver);
            if (IsMousePressedOver)
                InvalidateDrawable();
            else
            {
                this.selectedIndex = -1;
                InvalidateDrawable();
            }
        }

        /// <summary>
        /// This will call to create the radial menu items.
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="index"></param>
        internal void InitializeRadialMenuItems(SfRadialMenuItem menuItem, int index)
        {
            if (menuItem == null)
            {
                return;
            }

            if (this.radialItemsViews == null)
            {
                this.radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
            }

            //for new item addition while Adding in Children without this condition item added twice when ItemTemplate
            if (!this.radialItemsViews.Contains(menuItem) && !Children.Contains(menuItem))
            {
                if (sfRadialMenu.LayoutType == LayoutType.Default)
                {
                    menuItem.Parent = this;
                    this.radialItemsViews?.Insert(index, menuItem);
                    this.AddItemToChildren(menuItem, index);
                }
                else if (LayoutType.Custom == sfRadialMenu.LayoutType && sfRadialMenu.VisibleSegmentsCount > index)
                {
                    menuItem.Parent = this;
                    this.radialItemsViews?.Insert(index, menuItem);
                    this.AddItemToChildren(menuItem, index);
                }
            }

            this.UpdateChildRotation();
            Invalidate();
        }

        /// <summary>
        /// This method initializes the radial menu items source collection.
        /// </summary>
        internal void InitializeRadialMenuItemsSource()
        {
            if (sfRadialMenu != null)
            {
                var collection = sfRadialMenu.ItemsSource as System.Collections.IList;
                if (collection == null || collection.Count == 0)
                {
                    return;
                }

                if (radialItemsViews == null)
                {
                    radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
                }

                foreach (var item in collection)
                {
                    var radialItem = CreateAndAddRadialItem(item);
                    if (sfRadialMenu.LayoutType == LayoutType.Default)
                    {
                        Children.Add(radialItem);

                    }
                }

                if (sfRadialMenu.LayoutType == LayoutType.Custom)
                {
                    UpdateItemsCount();
                    SettingSegmentIndex();
                }
            }

            UpdateChildRotation();
        }

        /// <summary>
        /// Shows the sub items of the selected item.
        /// </summary>
        internal void InitializeSubView()
        {
            if (this.selectedItem?.SubItems == null || this.selectedItem == null || this.selectedItem?.Items?.Count < 0)
                return;

            drillDownLevel++;
            if (Children.Count > 0 && drillDownLevel == 1)
            {
                if (radialItemsViews != null)
                {
                    TotalItems.Add(radialItemsViews);
                    foreach (var radialItem in radialItemsViews)
                    {
                        Children.Remove(radialItem);
                    }
                }
            }
            else
            {
                if (radialSubItemViews != null)
                {
                    foreach (var navitem in radialSubItemViews)
                    {
                        Children.Remove(navitem);
                    }
                }
            }

            radialSubItemViews = this.selectedItem?.SubItems;
            if (this.radialSubItemViews != null)
            {
                foreach (var radialItem in this.radialSubItemViews)
                {
                    if (!Children.Contains(radialItem))
                    {
                        if (this.sfRadialMenu?.LayoutType == LayoutType.Default)
                        {
                            Children.Add(radialItem);

                        }
                        else
                        {
                            UpdateItemsCount();
                            SettingSegmentIndex();
                        }
                    }
                }
                TotalItems.Add(this.radialSubItemViews);
                UpdateChildRotation();
                Invalidate();
            }
        }

        /// <summary>
        /// This method will add the collection of items.
        /// </summary>
        /// <param name="item"></param>
        internal void AddCollectionItems(object item)
        {
            if (radialItemsViews == null)
            {
                radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
            }
            var radialItem = CreateAndAddRadialItem(item);
            if (this.drillDownLevel == 0 && !this.Children.Contains(radialItem))
            {
                if (this.sfRadialMenu?.LayoutType == LayoutType.Default)
                {
                    this.Children.Add(radialItem);
                }
                else
                {
                    ClearRadialItemsView();
                    InitializeRadialMenuItemsSource();
                }
                this.UpdateChildRotation();
                Invalidate();
            }
        }

        /// <summary>
        /// This method will remove the collection of items.
        /// </summary>
        /// <param name="item"></param>
        internal void RemoveCollectionItems(object item)
        {
            if (this.radialItemsViews?.Count == 0 || this.radialItemsViews == null)
            {
                return;
            }
            var radialItem = item as SfRadialMenuItem ?? this.radialItemsViews.FirstOrDefault(radialItemView => Equals(radialItemView.BindingContext, item));
            if (radialItem != null && this.radialItemsViews.Contains(radialItem))
            {
                this.radialItemsViews.Remove(radialItem);
                if (drillDownLevel == 0 && this.Children.Contains(radialItem))
                {
                    this.Children.Remove(radialItem);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// This method will update the child rotation.
        /// </summary>
        internal void UpdateChildRotation()
        {
            this.Rotation = 0;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is SfRadialMenuItem radialItem)
                {
                    radialItem.Rotation = 0;
                }
            }
        }

        /// <summary>
        /// This method will clear radial menu items view.
        /// </summary>
        internal void ClearRadialItemsView()
        {
            if (radialItemsViews == null || radialItemsViews?.Count == 0)
                return;
            if (this.radialItemsViews != null)
            {
                foreach (var item in this.radialItemsViews)
                {
                    if (this.Children.Contains(item))
                    {
                        Remove(item);
                        if (item.Handler?.PlatformView != null)
                            item.Handler.DisconnectHandler();
                    }
                }
                this.radialItemsViews.Clear();
                this.radialItemsViews = null;
            }
        }

        /// <summary>
        /// This method will clear and re-initialize the items.
        /// </summary>
        internal void ClearAndInitialize()
        {
            drillDownLevel--;
            if (TotalItems.Count == 0)
                return;

            if (this.radialSubItemViews != null)
            {
                foreach (var item in this.radialSubItemViews)
                {
                    if (Children.Contains(item))
                    {
                        Children.Remove(item);
                    }
                }
            }

            this.radialSubItemViews = TotalItems[drillDownLevel];

            if (sfRadialMenu?.LayoutType == LayoutType.Default)
            {
                UpdateLayoutAndVisibleSegments();
            }
            else
            {
                UpdateItemsCount();
                SettingSegmentIndex();
            }

            this.UpdateChildRotation();
            if (drillDownLevel == 0)
            {
                ClearTotalItems();
            }
            Invalidate();
        }

        /// <summary>
        /// Method to clear children of total level items
        /// </summary>
        internal void ClearTotalItems()
        {
            if (TotalItems == null || TotalItems.Count == 0)
                return;
            for (int i = 1; i < TotalItems.Count; i++)
            {
                foreach (var item in TotalItems[i])
                {
                    if (Children.Contains(item))
                    {
                        Remove(item);
                        if (item.Handler?.PlatformView != null)
                            item.Handler.DisconnectHandler();
                    }
                }
            }
            if (isTouchedOutBounds || (sfRadialMenu != null && !sfRadialMenu.IsOpen))
            {
                for (int i = 0; i < 1; i++)
                {
                    foreach (var item in TotalItems[i])
                    {
                        if (!Children.Contains(item))
                        {
                            Add(item);
                        }
                    }
                }
            }
            TotalItems.Clear();
            radialMenuItemsObject.Clear();
            if (drillDownLevel > 0)
            {
                drillDownLevel = 1;
                initialRoundView?.ReverseView();
            }
            isTouchedOutBounds = false;
            drillDownLevel = Math.Min(0, drillDownLevel);
            if (initialRoundView != null)
            {
                initialRoundView.Invalidate();
            }
            Invalidate();
        }

        /// <summary>
        /// Method to clear the radial menu items
        /// </summary>
        internal void ClearRadialMenuItems()
        {
            if (sfRadialMenu?.RadialMenuItems == null || sfRadialMenu.RadialMenuItems?.Count == 0)
                return;
            if (sfRadialMenu.RadialMenuItems != null)
            {
                foreach (var item in sfRadialMenu.RadialMenuItems)
                {
                    if (Children.Contains(item))
                    {
                        Remove(item);
                        if (item.Handler?.PlatformView != null)
                            item.Handler.DisconnectHandler();
                    }
                }
                sfRadialMenu.RadialMenuItems.Clear();
                sfRadialMenu.RadialMenuItems = null;
            }
        }

        /// <summary>
        /// This will clear the present items in the children.
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="index"></param>
        internal void RemovePresentItems(SfRadialMenuItem menuItem, int index)
        {
            if (menuItem != null)
            {
                this.radialItemsViews?.RemoveAt(index);
                Children.RemoveAt(index);
                Invalidate();
            }
        }

        /// <summary>
        /// This will invalidate the radial view.
        /// </summary>
        internal void InvalidateChildView()
        {
            if (Children.Count > 0)
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    ((SfRadialMenuItem)Children[i]).InvalidateView();
                }
            }
        }

        /// <summary>
        /// Add touch event listener to the element.
        /// </summary>
        internal void AddTouchListener()
        {
            this.AddTouchListener(this);
        }

        /// <summary>
        /// Remove touch event listener to the element.
        /// </summary>
        internal void RemoveTouchListener()
        {
            this.ClearTouchListeners();
        }

        /// <summary>
        /// Method to Clears Selection State of Items
        /// </summary>
        internal void ClearSelectionState()
        {
            foreach (var item in Children)
            {
                if (item is SfRadialMenuItem menuItem)
                    menuItem.isSelected = false;
            }
            Invalidate();
        }

        /// <summary>
        /// This method will update the items count in the visible segments count. 
        /// </summary>
        internal void UpdateItemsCount()
        {
            if (drillDownLevel == 0)
            {
                if (sfRadialMenu?.LayoutType == LayoutType.Default || sfRadialMenu?.VisibleSegmentsCount <= 0)
                {
                    if (radialItemsViews != null)
                    {
                        itemsCount = radialItemsViews.Count;
                        return;
                    }
                }

                if (sfRadialMenu != null)
                {
                    itemsCount = sfRadialMenu.VisibleSegmentsCount;
                }
            }
            else if (radialMenuItemsObject.Count != 0 && radialMenuItemsObject != null)
            {

                navigatedMenuItem = (SfRadialMenuItem)radialMenuItemsObject[drillDownLevel - 1];
                if (navigatedMenuItem?.VisibleSegmentsCount <= 0)
                {
                    if (radialSubItemViews != null)
                    {
                        itemsCount = radialSubItemViews.Count;
                    }
                }
                else if (navigatedMenuItem != null)
                {
                    itemsCount = navigatedMenuItem.VisibleSegmentsCount;
                }
            }
        }

        /// <summary>
        /// This method will set the segment for visible segments.
        /// </summary>
        internal void SettingSegmentIndex()
        {
            ObservableCollection<SfRadialMenuItem>? itemWithIndexCollection = new ObservableCollection<SfRadialMenuItem>();
            ObservableCollection<SfRadialMenuItem>? itemWithoutIndexCollection = new ObservableCollection<SfRadialMenuItem>();
            ObservableCollection<SfRadialMenuItem>? finalCollection = new ObservableCollection<SfRadialMenuItem>();
            ObservableCollection<SfRadialMenuItem> collectionItems = new ObservableCollection<SfRadialMenuItem>();

            if (drillDownLevel == 0)
            {
                if (this.sfRadialMenu?.ItemsSource != null)
                {
                    collectionItems = radialItemsViews;
                }
                else
                {
                    collectionItems = this.sfRadialMenu?.Items;
                }
            }
            else
            {
                collectionItems = navigatedMenuItem?.SubItems;
            }

            if (collectionItems != null)
            {
                foreach (var menuItem in collectionItems)
                {
                    if (menuItem.SegmentIndex != -1)
                    {
                        itemWithIndexCollection.Add(menuItem);
                    }
                    else
                    {
                        itemWithoutIndexCollection.Add(menuItem);
                    }
                }
            }

            // Sorting the itemCollectionWithIndex
            itemWithIndexCollection = SortItemsBySegmentIndex(itemWithIndexCollection);

            var segmentIndex = 0;
            var counter = 0;


            for (int i = 0; i < itemsCount; i++)
            {
                if (segmentIndex < itemWithIndexCollection.Count && i == itemWithIndexCollection[segmentIndex].SegmentIndex)
                {
                    finalCollection.Add(itemWithIndexCollection[segmentIndex]);
                    while (segmentIndex + 1 < itemWithIndexCollection.Count && itemWithIndexCollection[segmentIndex].SegmentIndex == itemWithIndexCollection[segmentIndex + 1].SegmentIndex)
                    {
                        if (i + 1 >= itemsCount)
                            break;
                        finalCollection.Add(itemWithIndexCollection[segmentIndex + 1]);
                        segmentIndex++;
                        itemsCount--;
                    }
                    segmentIndex++;
                }
                else
                {
                    AddItemOrEmptyToCollection(itemWithoutIndexCollection, ref counter, finalCollection);
                }
            }
            ArrangeChildren(finalCollection);
        }

        /// <summary>
        /// Method to update layout and visible segments
        /// </summary>
        internal void UpdateLayoutAndVisibleSegments()
        {
            if (drillDownLevel == 0)
            {
                HandleTopLevelDrillDown();
            }
            else
            {
                RemoveInvalidSubItemViews();
                AddOrUpdateLayoutForRadialItems();
                Invalidate();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sorts the items by their segment index.
        /// </summary>
        /// <param name="items"></param>
        private ObservableCollection<SfRadialMenuItem> SortItemsBySegmentIndex(ObservableCollection<SfRadialMenuItem> items)
        {
            for (int i = 0; i < items.Count - 1; i++)
            {
                for (int j = i + 1; j < items.Count; j++)
                {
                    if (items[i].SegmentIndex > items[j].SegmentIndex)
                    {
                        var temp = items[i];
                        items[i] = items[j];
                        items[j] = temp;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Adds the next item without index, or an empty item when none is left.
        /// </summary>
        /// <param name="withoutIndexCollection"></param>
        /// <param name="withoutIndexCounter"></param>
        /// <param name="finalCollection"></param>
        private void AddItemOrEmptyToCollection(ObservableCollection<SfRadialMenuItem> withoutIndexCollection, ref int withoutIndexCounter, ObservableCollection<SfRadialMenuItem> finalCollection)
        {
            if (withoutIndexCounter < withoutIndexCollection.Count)
            {
                finalCollection.Add(withoutIndexCollection[withoutIndexCounter]);
            }
            else
            {
                finalCollection.Add(CreateEmptyRadialMenuItem());
            }

            withoutIndexCounter++;
        }

        /// <summary>
        /// Creates an empty radial menu item.
        /// </summary>
        private SfRadialMenuItem CreateEmptyRadialMenuItem()
        {
            return new SfRadialMenuItem()
            {
                BackgroundColor = Colors.Transparent,
                isEmptyItem = true
            };
        }

        /// <summary>
        /// Replaces the previously arranged children with the given items.
        /// </summary>
        /// <param name="items"></param>
        private void ArrangeChildren(ObservableCollection<SfRadialMenuItem> items)
        {
            if (radialItemsViews == null || sfRadialMenu?.RadialMenuItems == null)
            {
                radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
                if (sfRadialMenu != null)
                {
                    sfRadialMenu.RadialMenuItems = new ObservableCollection<SfRadialMenuItem>();
                }
            }

            foreach (var item in previousCollection)
            {
                if (Children.Contains(item))
                {
                    Children.Remove(item);
                }
            }

            previousCollection = new ObservableCollection<SfRadialMenuItem>();
            var index = 0;
            foreach (var item in items)
            {
                Children.Insert(index, item);
                previousCollection.Insert(index, item);
                index++;
            }

            if (drillDownLevel == 0)
            {
                radialItemsViews = items;
            }
            else
            {
                radialSubItemViews = items;
            }
        }

        /// <summary>
        /// Rebuilds the top level items.
        /// </summary>
        private void HandleTopLevelDrillDown()
        {
            if (sfRadialMenu?.ItemsSource != null)
            {
                var visibleSegmentsCount = sfRadialMenu.VisibleSegmentsCount;
                ClearRadialItemsView();
                if (visibleSegmentsCount > 0)
                {
                    InitializeRadialMenuItemsSource();
                }
            }
            else
            {
                ClearRadialMenuItems();
                ClearRadialItemsView();
                if (sfRadialMenu?.LayoutType == LayoutType.Custom)
                {
                    UpdateCustomLayout();
                }
                else
                {
                    sfRadialMenu?.InitializeRadialMenuItems();
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Updates the items for the custom layout.
        /// </summary>
        private void UpdateCustomLayout()
        {
            if (sfRadialMenu != null)
            {
                if (sfRadialMenu.VisibleSegmentsCount > 0)
                {
                    UpdateItemsCount();
                    SettingSegmentIndex();
                }
                else
                {
                    ClearRadialMenuItems();
                    ClearRadialItemsView();
                }
            }
        }

        /// <summary>
        /// Removes the sub item views from the children.
        /// </summary>
        private void RemoveInvalidSubItemViews()
        {
            if (radialSubItemViews == null || radialSubItemViews.Count == 0)
            {
                return;
            }

            foreach (var item in radialSubItemViews)
            {
                if (Children.Contains(item))
                {
                    Remove(item);
                }
            }
        }

        /// <summary>
        /// Adds the sub items or updates the custom layout.
        /// </summary>
        private void AddOrUpdateLayoutForRadialItems()
        {
            if (sfRadialMenu?.LayoutType == LayoutType.Default)
            {
                AddRadialItemsIfNotPresent();
            }
            else
            {
                UpdateItemsCount();
                SettingSegmentIndex();
            }
        }

        /// <summary>
        /// Adds the sub items of the navigated item when they are not present.
        /// </summary>
        private void AddRadialItemsIfNotPresent()
        {
            if (radialMenuItemsObject.Count == 0 || radialMenuItemsObject == null)
            {
                return;
            }

            var menuItem = (SfRadialMenuItem)radialMenuItemsObject[drillDownLevel - 1];
            if (menuItem != null)
            {
                radialSubItemViews = menuItem.SubItems;
            }

            if (radialSubItemViews != null)
            {
                foreach (var item in radialSubItemViews)
                {
                    if (!Children.Contains(item))
                    {
                        Children.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// This method will create the collection item.
        /// </summary>
        /// <param name="item"></param>
        private SfRadialMenuItem CreateAndAddRadialItem(object item)
        {
            SfRadialMenuItem radialItem;
            // Store Original SfRadialMenuItem
            if (item is SfRadialMenuItem value)
            {
                radialItem = value;
            }
            else
            {
                radialItem = new SfRadialMenuItem() { BindingContext = item };
                if (sfRadialMenu?.ItemTemplate == null)
                {
                    this.InitializeRadialItem(radialItem, item);
                }
                else
                {
                    var defaultView = GenerateItemView(item);
                    radialItem.Children.Add(defaultView);
                }
            }

            radialItemsViews?.Add(radialItem);

            return radialItem;
        }

        /// <summary>
        /// This method will the generate the view for item.
        /// </summary>
        /// <param name="item"></param>
        private View GenerateItemView(object item)
        {
            var dataTemplate = new DataTemplate();
            if (sfRadialMenu != null)
            {
                dataTemplate = sfRadialMenu.ItemTemplate;
                if (dataTemplate is DataTemplateSelector selector)
                {
                    dataTemplate = selector.SelectTemplate(item, this);
                }
            }
            return CreateViewFromTemplate(dataTemplate, item);

        }

        /// <summary>
        /// This method will the create the view from template.
        /// </summary>
        /// <param name="template"></param>
        /// <param name="bindingContext"></param>
        private View CreateViewFromTemplate(DataTemplate template, object bindingContext)
        {
            var content = template.CreateContent();

            var view =
            content is ViewCell viewCell
            ? viewCell.View
            : (View)content;

            if (view.BindingContext == null)
            {
                view.BindingContext = bindingContext;
            }

            return view;
        }

        /// <summary>
        /// This will initialize the radial menu item.
        /// </summary>
        /// <param name="radialItem"></param>
        /// <param name="radialItemData"></param>
        [UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
        private void InitializeRadialItem(SfRadialMenuItem radialItem, object radialItemData)
        {
            if (sfRadialMenu != null)
            {
                string radialItemText = sfRadialMenu.DisplayMemberPath;
                Action<SfRadialMenuItem, object?> TrySetItemText = delegate (SfRadialMenuItem item, object? value)
                {
                    item.Text = value?.ToString() ?? string.Empty;
                };
                if (!string.IsNullOrEmpty(radialItemText))
                {
                    var itemValue = GetPropertyValue(radialItemText, radialItemData);
                    TrySetItemText.Invoke(radialItem, itemValue);
                }
                else
                {
                    TrySetItemText.Invoke(radialItem, string.Empty);
                }
            }
        }


        /// <summary>
        /// This will get the values from property.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="item"></param>
        [RequiresUnreferencedCode("The GetPropertyValue is not trim compatible")]
        private object GetPropertyValue(string propertyName, object item)
        {
            object? returnValue = null;
            PropertyInfo? propertyInfo = item.GetType().GetProperty(propertyName);
            if (propertyInfo != null)
            {
                returnValue = propertyInfo.GetValue(item);
            }
            if (returnValue == null)
            {
                return string.Empty;
            }
            return returnValue;
        }

        /// <summary>
        /// Change the visual state based on the mouse interaction function
        /// </summary>
        private void ChangeVisualStateFunction(bool isMousePointing)
        {
            if (Children.Count > 0 && selectedIndex != -1)
            {
                for (int i = 0, n = Children.Count; i < n; i++)
                {
                    var menuItem = (SfRadialMenuItem)Children[i];
                    string stateName = "";
                    if (menuItem != null)
                    {
                        if (menuItem.isSelected)
                            stateName = "Selected";
                        else
                        {
                            stateName = GetVisualState(isMousePointing, i);
                        }
                        VisualStateManager.GoToState(menuItem, stateName);
                    }
                }
            }
        }

        /// <summary>
        /// This method will add the items to children.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        private void AddItemToChildren(SfRadialMenuItem item, int index)
        {
            if (drillDownLevel == 0)
            {
                if (sfRadialMenu?.LayoutType == LayoutType.Default)
                {
                    Children.Insert(index, item);
                }
                else
                {
                    UpdateItemsCount();
                    SettingSegmentIndex();
                }
            }
        }

        /// <summary>
        /// This method will initialize the elements.
        /// </summary>
        private void InitializeElements()
        {
            if (this.initialRoundView != null)
            {
                this.textDrawingHelper = this.initialRoundView.textHelper;
            }

            this.DrawingOrder = DrawingOrder.BelowContent;
            this.SizeChanged += this.RearView_SizeChanged;
        }

        /// <summary>
        /// Get the current visual state
        /// </summary>
        private string GetVisualState(bool isHovered, int hoveredIndex)
        {
            if (IsEnabled)
            {
                if (isPressed && this.selectedIndex == hoveredIndex)
                {
                    return "Pressed";
                }
                else if (this.selectedIndex == hoveredIndex && isHovered)
                {
                    return "Hovered";
                }
                else
                {
                    return "Normal";
                }
            }
            else
            {
                return "Disabled";
            }
        }

        /// <summary>
        /// Calculate the total of the sector values
        /// </summary>
        /// <returns>Returns double value</returns>
        private double CalculateTotalValues()
        {
            double tempAddition = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                var value = sectorAngle / Children.Count;
                sectorValues.Insert(i, value);
                if (!double.IsNaN(sectorValues[i]))
                    tempAddition += Math.Abs(sectorValues[i]);
            }

            return tempAddition;
        }

        /// <summary>
        /// Method to Calculate Movement Vector
        /// </summary>
        /// <param name="currentPoint"></param>
        /// <returns></returns>
        private Point CalculateMovementVector(Point currentPoint)
        {
            double dx = currentPoint.X - lastMousePosition.X;
            double dy = currentPoint.Y - lastMousePosition.Y;
            return new Point(dx, dy);
        }

        /// <summary>
        /// Calculate the region
        /// </summary>
        /// <param name="getStartAngle">Defines start angle</param>
        /// <param name="getEndAngle">Defines end angle</param>
        /// <param name="radius">Defines radius</param>
        /// <param name="origin">Defines point</param>
        /// <returns></returns>
        private Point CalculateRegion(double getStartAngle, double getEndAngle, float radius, Point origin)
        {
            Point point = new Point();

            double angleInRadians = (getStartAngle + getEndAngle / resultByTwo) * Math.PI / 180.0f; // Convert angle to radians

            point.X = (float)(origin.X + Math.Cos(angleInRadians) * radius); // Calculate X coordinate
            point.Y = (float)(origin.Y + Math.Sin(angleInRadians) * radius); // Calculate Y coordinate

            return point; // Return the calculated point
        }

        /// <summary>
        /// Calculate the angle
        /// </summary>
        /// <param name="touchLocation">Defines touch point</param>
        /// <returns>Returns double value</returns>
        private double CalculateAngle(Point touchLocation)
        {
            var angle = (Math.Atan2(centerY - touchLocation.Y, touchLocation.X - centerX) * 180 / Math.PI + 360) % 360;
            return angle;
        }

        /// <summary>
        /// Get the radius value
        /// </summary>
        /// <param name="rimRadius">Defines rim radius</param>
        /// <returns>Returns float value</returns>
        private float GetRadius(double rimRadius)
        {
            if (rimRadius > -1 && this.sfRadialMenu != null)
            {
                return (float)(sfRadialMenu.RimRadius / resultByTwo);
            }
            return 0f;
        }

        /// <summary>
        /// Get the angle
        /// </summary>
        /// <returns>Returns double value</returns>
        double GetAngle()
        {
            if (this.sfRadialMenu != null)
            {
                endAngle = this.sfRadialMenu.StartAngle <= 360 ? this.sfRadialMenu.StartAngle + 360 : this.sfRadialMenu.EndAngle;
                sectorStartAngle = this.sfRadialMenu.StartAngle <= 360 ? this.sfRadialMenu.StartAngle : 0;
            }

            var angle = endAngle - sectorStartAngle - 0.0001;
            if (Math.Abs(angle) > 360)
            {
                angle = angle % 360;
            }            
            return angle;
        }

        /// <summary>
        /// Get the angle based on the touch points.
        /// </summary>
        /// <param name="x">Defines X axis</param>
        /// <param name="y">Defines Y axis</param>
        /// <returns>Returns double value</returns>
        private double GetTouchAngle(float x, float y)
        {
            double xFromCenter = x - this.Bounds.Width / resultByTwo;

            double angle = Math.Atan2(y - this.Bounds.Height / resultByTwo, xFromCenter);

            if (angle < 0)
            {
                angle = (Math.PI * resultByTwo) + angle;
            }

            return angle * 180 / Math.PI;
        }

        /// <summary>
        /// Sets angle value
        /// </summary>
        /// <param name="startAngle">Defines start angle</param>
        /// <param name="endAngle">Defines end angle</param>
        void SetAngle(double startAngle, double endAngle)
        {
            this.drawStartAngle = (float)startAngle;
            this.drawEndAngle = (float)endAngle;
        }

        /// <summary>
        /// Check whether the point in the radial menu
        /// </summary>
        /// <param name="radius">Defines radius</param>
        /// <param name="x">Defines X axis</param>
        /// <param name="y">Defines Y axis</param>
        /// <returns>Returns bool value</returns>
        private bool IsPointInRadialMenu(double radius, double x, double y)
        {
            double centerX = this.Bounds.Width / resultByTwo;
            double centerY = this.Bounds.Height / resultByTwo;

            double angle = this.GetTouchAngle((float)x, (float)y);
            bool isCountMatching = (Children.Count == sectorStartValues.Count);
            for (int i = 0; i < Children.Count; i++)
            {
                if (isCountMatching)
                {
                    double dx = x - centerX;
                    double dy = y - centerY;
                    double xy = Math.Sqrt(dx * dx + dy * dy);
                    // Angle offset for clockwise
                    double angleEndState = (Math.Abs(sectorStartValues[i])) + (Math.Abs(sectorEndValues[i]));
                    double angleEndStateResult = (angleEndState) % 360;
                    if (xy <= radius)
                    {
                        if (angle >= (sectorStartValues[i]) && angle <= angleEndState)
                        {
                            this.selectedIndex = i;
                            return true;
                        }
                        if (angleEndState > 360 && angleEndStateResult <= sectorStartValues[i] && angle <= angleEndStateResult)
                        {
                            this.selectedIndex = i;
                            return true;
                        }

                    }
                }

            }

            return false;
        }

        /// <summary>
        /// This method will rotate the whole view with item.
        /// </summary>
        /// <param name="isRotationEnabled"></param>
        /// <param name="point"></param>
        private void RotateViewWithItem(bool isRotationEnabled, Point point)
        {
            if (isRotationEnabled)
            {
                var angle = this.CalculateAngle(point);
                var rotationAngle = this.initialAngle - angle;
                this.Rotation += rotationAngle;
                for (int i = 0; i < this.Children.Count; i++)
                {
                    var item = this.Children[i] as SfRadialMenuItem;
                    if (item != null)
                    {
                        item.Rotation -= rotationAngle;
                    }
                }
            }
        }

        /// <summary>
        /// This draws the drawables portion of the view. 
        /// </summary>
        /// <param name="canvas">The canvas on which the elements are drawn.</param>
        /// <param name="dirtyRect">The area of the view to draw.</param>
        /// <autogeneratedoc />
        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (this.sfRadialMenu != null)
                {
                    float centerX = dirtyRect.Center.X;
                    float centerY = dirtyRect.Center.Y;
                    float rimRadius = (float)sfRadialMenu.RimRadius;

                    // Calculate arc bounds
                    RectF bounds = CalculateArcBounds(centerX, centerY, rimRadius);

                    // Draw arc path
                    PathF path = DrawArc(bounds, i);

                    // Update fill paint
                    UpdateFillPaint(canvas, path, i);

                    // Draw separator stroke
                    this.DrawStroke(canvas, centerX, centerY);

                }
            }

        }

        /// <summary>
        /// Calculates the bounds for an arc based on the given center coordinates and minScale.
        /// </summary>
        /// <param name="centerX">X-coordinate of the center.</param>
        /// <param name="centerY">Y-coordinate of the center.</param>
        /// <param name="minScale">Minimum scale factor for the arc bounds.</param>
        /// <returns>A rectangle representing the arc bounds.</returns>
        private RectF CalculateArcBounds(float centerX, float centerY, float minScale)
        {
            var left = (centerX * resultByTwo - minScale) / resultByTwo;
            var top = (centerY * resultByTwo - minScale) / resultByTwo;
            var right = minScale;
            var bottom = minScale;

            return new RectF(left, top, right, bottom);
        }

        /// <summary>
        /// Draws an arc path within the specified bounds for a given index.
        /// </summary>
        /// <param name="bounds">The bounds of the arc.</param>
        /// <param name="index">The index of the arc to be drawn.</param>
        /// <returns>The arc path.</returns>
        private PathF DrawArc(RectF bounds, int index)
        {
            this.isMatchingCount = (this.Children.Count == this.sectorStartValues.Count);
            if (isMatchingCount)
            {
                this.SetAngle(sectorStartValues[index], sectorEndValues[index]);
                PathF path = new PathF();
                path.MoveTo(bounds.Center.X, bounds.Center.Y);
                path.AddArc(
                    bounds.Left,
                    bounds.Top,
                    bounds.Right,
                    bounds.Bottom,
                    -(float)drawStartAngle,
                    -(float)(drawStartAngle + drawEndAngle),
                    true);
                path.Close();

                return path;
            }
            else
                return new PathF();

        }

        /// <summary>
        /// Updates the fill paint on the canvas for a specified path at a given index.
        /// </summary>
        /// <param name="canvas">The canvas on which to update the fill paint.</param>
        /// <param name="path">The path representing the shape to be filled.</param>
        /// <param name="index">The index of the shape to apply the fill paint.</param>
        private void UpdateFillPaint(ICanvas canvas, PathF path, int index)
        {
            SfRadialMenuItem? menuItem = (SfRadialMenuItem)Children[index];
            bool isMenuItemNullOrDisabled = false;
            Brush paint = sfRadialMenu?.RimColor ?? Colors.Transparent;
            if (isMenuItemNullOrDisabled)
            {
                paint = Colors.Transparent;
            }
            if (sfRadialMenu != null && sfRadialMenu.IsEnabled && menuItem != null && menuItem.IsEnabled && !isMenuItemNullOrDisabled)
            {
                if (menuItem != null)
                {
                    if (menuItem.isSelected && sfRadialMenu != null)
                    {
                        paint = sfRadialMenu.SelectionColor;
                    }
                    else if (menuItem.BackgroundColor != Colors.Transparent)
                    {
                        paint = menuItem.BackgroundColor;
                    }
                }
                canvas.SetFillPaint(paint, path.Bounds);
                canvas.FillPath(path);
            }
            else
            {
                canvas.SetFillPaint(paint, path.Bounds);
                canvas.FillPath(path);
                return;
            }

            if (menuItem != null)
            {
                isSelected = selectedIndex == index && menuItem.isEmptyItem == false;
            }
            if (isSelected)
            {
                this.DrawSelection(canvas, path);
            }
        }

        /// <summary>
        /// Draws a selection highlight on the canvas around the specified path.
        /// </summary>
        /// <param name="canvas">The canvas on which to draw the selection.</param>
        /// <param name="path">The path to highlight.</param>
        private void DrawSelection(ICanvas canvas, PathF path)
        {
            // Create a copy of the existing path
            PathF copyPath = new PathF(path);

            // Determine the selection color and draw it on the copy of the path
            Brush paint = isPressed ? PressedColor : HoveredColor;
            canvas.SetFillPaint(paint, copyPath.Bounds);
            canvas.FillPath(copyPath);
        }

        /// <summary>
        /// Draws the separator stroke on the canvas based on the center coordinates.
        /// </summary>
        /// <param name="canvas">The canvas on which to draw the separator stroke.</param>
        /// <param name="centerX">The X-coordinate of the center.</param>
        /// <param name="centerY">The Y-coordinate of the center.</param>
        private void DrawStroke(ICanvas canvas, double centerX, double centerY)
        {
            if (Children.Count == 0 || (sfRadialMenu != null && sfRadialMenu.SeparatorThickness == 0))
            {
                return;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                if (isMatchingCount)
                {
                    var sectorAngle = sectorStartValues[i] * Math.PI / 180.0f;

                    var ray = new Point()
                    {
                        X = (float)(centerX + Math.Cos(sectorAngle) * radius),
                        Y = (float)(centerY + Math.Sin(sectorAngle) * radius)
                    };

                    // Draw line
                    if (sfRadialMenu != null)
                    {
                        canvas.StrokeSize = (float)sfRadialMenu.SeparatorThickness;
                        canvas.StrokeColor = sfRadialMenu.SeparatorColor == Colors.Transparent ? sfRadialMenu.RimColor : sfRadialMenu.SeparatorColor;
                    }
                    canvas.DrawLine((float)centerX, (float)centerY, (float)ray.X, (float)ray.Y);
                }
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the RearView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void RearView_SizeChanged(object sender, EventArgs e)
        {
            this.InvalidateMeasure();
            this.InvalidateDrawable();
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Measure the required size for this element.
        /// </summary>
        /// <param name="widthConstraint">Defines width</param>
        /// <param name="heightConstraint">Defines height</param>
        /// <returns> Returns the required size for the child view.</returns>
        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            this.sectorStartValues.Clear();
            this.sectorEndValues.Clear();
            if (this.sfRadialMenu != null)
            {
                radius = this.GetRadius(sfRadialMenu.RimRadius);
            }
            sectorAngle = this.GetAngle();
            total = this.CalculateTotalValues();
            for (var i = 0; i < this.Children.Count; i++)
            {
                int childCount = this.Children.Count;
                sectorDataPoint = (float)sectorValues[i];
                sectorEndAngle = (float)(Math.Abs(double.IsNaN(sectorDataPoint) ? 0 : sectorDataPoint) * (sectorAngle / total));
                var startAngle = 0.0f;
                if (sfRadialMenu != null)
                {
                    startAngle = (float)(sfRadialMenu.StartAngle + 180 - 360f / childCount / 2f + 360f / childCount * i);
                }
                sectorStartAngle = startAngle % 360;
                this.SetAngle(sectorStartAngle, sectorEndAngle);
                this.sectorStartValues.Add(this.drawStartAngle);
                this.sectorEndValues.Add(this.drawEndAngle);
                sectorStartAngle += sectorEndAngle;
            }
            return new Size(widthConstraint, heightConstraint);
        }

        /// <summary>
        /// Arranges the content.
        /// </summary>
        /// <param name="bounds">The given size for the element.</param>
        /// <returns></returns>
        protected override Size ArrangeContent(Rect bounds)
        {
            for (var i = 0; i < this.Children.Count; i++)
            {
                if (this.sectorStartValues.Count > i && this.sectorEndValues.Count > i)
                {
                    this.SetAngle(this.sectorStartValues[i], this.sectorEndValues[i]);
                    var origin = new Point() { X = bounds.Center.X, Y = bounds.Center.Y };
                    this.itemPoint = this.CalculateRegion(this.drawStartAngle, this.drawEndAngle, (float)(this.radius / 1.5), origin);
                    var size = this.Children[i].Measure(bounds.Width, bounds.Height);
                    var rect = new Rect()
                    {
                        X = itemPoint.X - size.Width / 2,
                        Y = itemPoint.Y - size.Height / 2,
                        Height = size.Height,
                        Width = size.Width,
                    };
                    this.Children[i].Arrange(rect);
                }
            }

            return bounds.Size;
        }

        #endregion

        #region Interface Implementation

        /// <summary>
        /// It is triggered when the mouse pointer interact with the view.
        /// </summary>
        /// <param name="e">Touch event args.</param>
        /// <autogeneratedoc />
        public void OnTouch(PointerEventArgs e)
        {
            var pointCurrent = e.TouchPoint;
            centerX = this.Width / resultByTwo;
            centerY = this.Height / resultByTwo;
            switch (e.Action)
            {
                case PointerActions.Pressed:
                    OnTouchDown(pointCurrent);
                    break;
                case PointerActions.Moved:
                    OnTouchMove(pointCurrent);
                    break;
                case PointerActions.Released:
                    OnTouchUp(pointCurrent);
                    break;
            }
        }


        /// <summary>
        /// Method for handling the touch down events.
        /// </summary>
        /// <param name="touchPoint"> Touch point coordinates. </param>
        private void OnTouchDown(Point touchPoint)
        {
            if (Children.Any())
            {
                if (this.IsPointInRadialMenu(radius, touchPoint.X, touchPoint.Y))
                {
                    lastMousePosition = touchPoint;
                    isPressed = true;
                    UpdateMouseIndex(true);
                    initialAngle = CalculateAngle(touchPoint);
                    var pointArgs = new RadialMenuItemEventArgs();
                    ((SfRadialMenuItem)Children[selectedIndex]).OnTouchDown(pointArgs);
                }
                else if (sfRadialMenu != null && sfRadialMenu.isOpen)
                {
                    isTouchedOutBounds = true;
                    sfRadialMenu.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Method for handling the touch move events.
        /// </summary>
        /// <param name="touchPoint"> Touch point coordinates. </param>
        private void OnTouchMove(Point touchPoint)
        {
            if (this.initialRoundView != null && this.IsPointInRadialMenu(radius, touchPoint.X, touchPoint.Y)
                && !this.initialRoundView.IsTouchPointInsideBounds(touchPoint))
            {
                Point movementVector = CalculateMovementVector(touchPoint);
                var distance = Math.Abs(Math.Sqrt(movementVector.X * movementVector.X + movementVector.Y * movementVector.Y));
                if (distance > movementThreshold)
                {
                    if (isPressed && sfRadialMenu != null)
                    {
                        this.RotateViewWithItem(this.sfRadialMenu.EnableRotation, touchPoint);
                        isMoved = true;
                    }
                    else
                    {
                        this.UpdateMouseIndex(true);
                    }
                }
            }
            else
            {
                this.UpdateMouseIndex(false);
            }
        }

        /// <summary>
        /// Method for handling the touch up events.
        /// </summary>
        /// <param name="touchPoint"> Touch point coordinates. </param>
        private void OnTouchUp(Point touchPoint)
        {
            if (IsPointInRadialMenu(radius, touchPoint.X, touchPoint.Y) && !isMoved)
            {
                if (selectedItem != null && selectedItem.isSelected)
                {
                    selectedItem.isSelected = false;
                }

                var itemArgs = new ItemTappedEventArgs();
                var pointArgs = new RadialMenuItemEventArgs();
                selectedItem = (SfRadialMenuItem)Children[selectedIndex];
                selectedItem.isSelected = true;
                selectedItem?.OnTouchUp(pointArgs);
                selectedItem?.OnItemTapped(itemArgs);
                if (selectedItem?.Items?.Count > 0 && selectedItem.IsEnabled && sfRadialMenu != null && selectedItem != null)
                {
                    sfRadialMenu.AnimateScaleView();
                    radialMenuItemsObject.Add(selectedItem);
                    if (!sfRadialMenu.isBackCancelled && initialRoundView != null)
                    {
                        initialRoundView.showCenterButton = false;
                        initialRoundView.RemoveAndAddViews();
                    }
                }
            }

            isPressed = false;
            isMoved = false;
            UpdateMouseIndex(false);
        }

        #endregion
    }
}
