using System.Collections.ObjectModel;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Graphics;

namespace Syncfusion.Maui.RadialMenu
{
	/// <summary>
	/// One segment's item of the ring: a font icon above its text, or an image, and its own sub
	/// menu of Items.
	/// </summary>
	public class SfRadialMenuItem : SfView
	{
		#region Fields

		internal bool isSelected;
		/// <summary>
		/// A placeholder filling an unused segment of a custom layout; it draws nothing.
		/// </summary>
		internal bool isEmptyItem;
		private readonly TextDrawingHelper textHelper = new TextDrawingHelper();
		private Image? image;

		#endregion

		#region Bindable properties

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadialMenuItem), string.Empty, propertyChanged: OnAppearanceChanged);
		public static readonly BindableProperty FontIconTextProperty = BindableProperty.Create(nameof(FontIconText), typeof(string), typeof(SfRadialMenuItem), string.Empty, propertyChanged: OnAppearanceChanged);
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfRadialMenuItem), null, propertyChanged: OnAppearanceChanged);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfRadialMenuItem), 12d, propertyChanged: OnAppearanceChanged);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfRadialMenuItem), Color.FromArgb("#49454F"), propertyChanged: OnAppearanceChanged);
		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfRadialMenuItem), null, propertyChanged: OnImageSourceChanged);
		public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(RadialMenuItemsCollection), typeof(SfRadialMenuItem), null);
		public static readonly BindableProperty SegmentIndexProperty = BindableProperty.Create(nameof(SegmentIndex), typeof(int), typeof(SfRadialMenuItem), -1);
		public static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfRadialMenuItem), 0);

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// A glyph of FontFamily drawn above the text.
		/// </summary>
		public string FontIconText
		{
			get { return (string)GetValue(FontIconTextProperty); }
			set { SetValue(FontIconTextProperty, value); }
		}

		public string? FontFamily
		{
			get { return (string?)GetValue(FontFamilyProperty); }
			set { SetValue(FontFamilyProperty, value); }
		}

		public double FontSize
		{
			get { return (double)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}

		public Color TextColor
		{
			get { return (Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}

		/// <summary>
		/// An image shown in place of the font icon.
		/// </summary>
		public ImageSource? ImageSource
		{
			get { return (ImageSource?)GetValue(ImageSourceProperty); }
			set { SetValue(ImageSourceProperty, value); }
		}

		/// <summary>
		/// The sub menu the ring moves into when this item is tapped.
		/// </summary>
		public RadialMenuItemsCollection? Items
		{
			get { return (RadialMenuItemsCollection?)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		/// <summary>
		/// The segment this item takes in a custom layout; -1 takes the next free one.
		/// </summary>
		public int SegmentIndex
		{
			get { return (int)GetValue(SegmentIndexProperty); }
			set { SetValue(SegmentIndexProperty, value); }
		}

		/// <summary>
		/// The segments of this item's sub menu in a custom layout; 0 or less gives one to each sub item.
		/// </summary>
		public int VisibleSegmentsCount
		{
			get { return (int)GetValue(VisibleSegmentsCountProperty); }
			set { SetValue(VisibleSegmentsCountProperty, value); }
		}

		#endregion

		public event EventHandler<ItemTappedEventArgs>? ItemTapped;

		public SfRadialMenuItem()
		{
			DrawingOrder = DrawingOrder.BelowContent;
			// Transparent leaves the segment to the menu's RimColor.
			BackgroundColor = Colors.Transparent;
		}

		internal ObservableCollection<SfRadialMenuItem>? SubItems => Items;

		private SfRadialMenu? RadialMenu => (Parent as RearView)?.sfRadialMenu;

		#region Methods

		private static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((SfRadialMenuItem)bindable).InvalidateView();
		}

		private static void OnImageSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var item = (SfRadialMenuItem)bindable;
			if (item.image != null)
				item.Children.Remove(item.image);
			item.image = newValue is ImageSource source ? new Image { Source = source, Aspect = Aspect.AspectFit } : null;
			if (item.image != null)
				item.Children.Add(item.image);
			item.InvalidateView();
		}

		internal void InvalidateView()
		{
			InvalidateMeasure();
			InvalidateDrawable();
		}

		internal void OnTouchDown(RadialMenuItemEventArgs e)
		{
			InvalidateView();
		}

		internal void OnTouchUp(RadialMenuItemEventArgs e)
		{
			InvalidateView();
		}

		internal void OnItemTapped(ItemTappedEventArgs e)
		{
			ItemTapped?.Invoke(this, e);
		}

		/// <summary>
		/// An item is the menu's ItemWidth by ItemHeight, 40 by 40 outside a menu.
		/// </summary>
		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			var size = new Size(RadialMenu?.ItemWidth ?? 40, RadialMenu?.ItemHeight ?? 40);
			foreach (var child in Children)
				child.Measure(size.Width, size.Height);
			return size;
		}

		protected override Size ArrangeContent(Rect bounds)
		{
			// The image takes the upper part, above the text, as a font icon would.
			foreach (var child in Children)
				child.Arrange(child == image && Text.Length > 0 ? new Rect(0, 0, bounds.Width, bounds.Height * 0.6) : new Rect(0, 0, bounds.Width, bounds.Height));
			return bounds.Size;
		}

		protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
		{
			if (isEmptyItem)
				return;
			var color = IsEnabled ? TextColor : TextColor.WithAlpha(0.38f);
			bool hasIcon = image != null || FontIconText.Length > 0;
			var textRect = hasIcon && Text.Length > 0 ? new RectF(dirtyRect.X, dirtyRect.Y + dirtyRect.Height * 0.6f, dirtyRect.Width, dirtyRect.Height * 0.4f) : dirtyRect;
			if (image == null && FontIconText.Length > 0)
			{
				var iconRect = Text.Length > 0 ? new RectF(dirtyRect.X, dirtyRect.Y, dirtyRect.Width, dirtyRect.Height * 0.6f) : dirtyRect;
				textHelper.DrawText(canvas, FontIconText, new TextStyle(FontFamily, FontSize * 1.5, FontAttributes.None, color), iconRect);
			}
			textHelper.DrawText(canvas, Text, new TextStyle(null, FontSize, FontAttributes.None, color), textRect);
		}

		#endregion
	}
}
