using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Graphics;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Themes;
namespace Syncfusion.Maui.RadialMenu 
{
	/// <summary>
	/// Represents a circular menu control with a center button and radial items for quick access to commands.
	/// </summary>
	public class SfRadialMenu : SfView, IParentThemeElement, IThemeElement 
	{
		#region Fields
		
		internal RearView circularRearView;
		private RoundButtonView? centerButtonView;
		/// <summary>
		/// Replaces a negative CenterButtonStrokeThickness.
		/// </summary>
		private double defaultCenterButtonStrokeThickness = 2;
		/// <summary>
		/// Replaces a negative AnimationDuration.
		/// </summary>
		private int defaultAnimationDuration = 200;
		/// <summary>
		/// Mirrors Items in the same order. It is null until items are added and set back to null
		/// when the collection is removed or replaced.
		/// </summary>
		internal ObservableCollection<SfRadialMenuItem>? RadialMenuItems;
		private Size roundViewSize;
		internal RectF actualRoundRect;
		internal Rect actualRearViewRect;
		/// <summary>
		/// True while a drag is in effect. It also stays true after an unhandled drag end, so the
		/// dragged position is kept.
		/// </summary>
		internal bool isDragged = false;
		/// <summary>
		/// Position when the drag began; the button returns here if the drag is cancelled.
		/// </summary>
		private Point dragBeginPoint;
		/// <summary>
		/// Top-left of the center button in this control's coordinates.
		/// </summary>
		private double positionX;
		private double positionY;
		/// <summary>
		/// Navigation animation progress, from 0 to 1.
		/// </summary>
		private double animateCircle;
		internal bool isBackCancelled;
		/// <summary>
		/// Tracks the finished open state apart from IsOpen, which changes before the animation
		/// starts.
		/// </summary>
		internal bool isOpen = false;
		private const int resultByTwo = 2;
		#endregion
		
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SfRadialMenu"/> class.
		/// </summary>
		public SfRadialMenu() 
		{
			LicenseHelper.ValidateLicense(this, false);
			ThemeElement.InitializeThemeResources(this, "SfRadialMenuTheme");
			InitializeMenuElements();
		}
		#endregion

		#region Bindable properties

		/// <summary>
		/// Identifies the <see cref="CenterButtonText"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonTextProperty = BindableProperty.Create(nameof(CenterButtonText), typeof(string), typeof(SfRadialMenu), "RadialMenu", BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonBackText"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonBackTextProperty = BindableProperty.Create(nameof(CenterButtonBackText), typeof(string), typeof(SfRadialMenu), "Sub Menu", BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonTextColor"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonTextColorProperty = BindableProperty.Create(nameof(CenterButtonTextColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#1C1B1F"), BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonBackTextColor"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonBackTextColorProperty = BindableProperty.Create(nameof(CenterButtonBackTextColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#1C1B1F"), BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonFontFamily"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonFontFamilyProperty = BindableProperty.Create(nameof(CenterButtonFontFamily), typeof(string), typeof(SfRadialMenu), null, BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonBackFontFamily"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonBackFontFamilyProperty = BindableProperty.Create(nameof(CenterButtonBackFontFamily), typeof(string), typeof(SfRadialMenu), null, BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonFontSize"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonFontSizeProperty = BindableProperty.Create(nameof(CenterButtonFontSize), typeof(double), typeof(SfRadialMenu), 14d, BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonBackFontSize"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonBackFontSizeProperty = BindableProperty.Create(nameof(CenterButtonBackFontSize), typeof(double), typeof(SfRadialMenu), 14d, BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonFontAttributes"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonFontAttributesProperty = BindableProperty.Create(nameof(CenterButtonFontAttributes), typeof(FontAttributes), typeof(SfRadialMenu), FontAttributes.None, BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonBackFontAttributes"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonBackFontAttributesProperty = BindableProperty.Create(nameof(CenterButtonBackFontAttributes), typeof(FontAttributes), typeof(SfRadialMenu), FontAttributes.None, BindingMode.Default, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonFontAutoScalingEnabled"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonFontAutoScalingEnabledProperty = BindableProperty.Create(nameof(CenterButtonFontAutoScalingEnabled), typeof(bool), typeof(SfRadialMenu), false, BindingMode.OneWay, propertyChanged: OnTextStylePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonBackgroundColor"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonBackgroundColorProperty = BindableProperty.Create(nameof(CenterButtonBackgroundColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#FFFBFE"), BindingMode.Default, propertyChanged: OnCenterButtonBackgroundColorChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonView"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonViewProperty = BindableProperty.Create(nameof(CenterButtonView), typeof(View), typeof(SfRadialMenu), null, BindingMode.Default, propertyChanged: OnCenterButtonViewChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonBackView"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonBackViewProperty = BindableProperty.Create(nameof(CenterButtonBackView), typeof(View), typeof(SfRadialMenu), null, BindingMode.Default, propertyChanged: OnCenterButtonBackViewChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonRadius"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonRadiusProperty = BindableProperty.Create(nameof(CenterButtonRadius), typeof(double), typeof(SfRadialMenu), 28d, BindingMode.Default, propertyChanged: OnCenterButtonRadiusPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="EnableCenterButtonAnimation"/> bindable property.
		/// </summary>
		public static readonly BindableProperty EnableCenterButtonAnimationProperty = BindableProperty.Create(nameof(EnableCenterButtonAnimation), typeof(bool), typeof(SfRadialMenu), true, BindingMode.Default);

		/// <summary>
		/// Identifies the <see cref="DisplayMemberPath"/> bindable property.
		/// </summary>
		public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfRadialMenu), string.Empty, BindingMode.Default, propertyChanged: OnDisplayMemberPathChanged);

		/// <summary>
		/// Identifies the <see cref="ItemsSource"/> bindable property.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(SfRadialMenu), null, BindingMode.Default, propertyChanged: OnItemsSourcePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="StartAngle"/> bindable property.
		/// </summary>
		public static readonly BindableProperty StartAngleProperty = BindableProperty.Create(nameof(StartAngle), typeof(double), typeof(SfRadialMenu), 0d, BindingMode.Default, propertyChanged: OnStartAnglePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="RimRadius"/> bindable property.
		/// </summary>
		public static readonly BindableProperty RimRadiusProperty = BindableProperty.Create(nameof(RimRadius), typeof(double), typeof(SfRadialMenu), 300d, BindingMode.Default, propertyChanged: OnRimRadiusPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="SelectionColor"/> bindable property.
		/// </summary>
		public static readonly BindableProperty SelectionColorProperty = BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#EADDFF"), BindingMode.Default, propertyChanged: OnSelectionColorPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="RimColor"/> bindable property.
		/// </summary>
		public static readonly BindableProperty RimColorProperty = BindableProperty.Create(nameof(RimColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#F3EDF7"), BindingMode.Default, propertyChanged: OnRimColorPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="SeparatorColor"/> bindable property.
		/// </summary>
		public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(SfRadialMenu), Colors.White, BindingMode.Default, propertyChanged: OnSeparatorColorPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="SeparatorThickness"/> bindable property.
		/// </summary>
		public static readonly BindableProperty SeparatorThicknessProperty = BindableProperty.Create(nameof(SeparatorThickness), typeof(double), typeof(SfRadialMenu), 2d, BindingMode.Default, propertyChanged: OnSeparatorThicknessPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="Items"/> bindable property.
		/// </summary>
		public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(RadialMenuItemsCollection), typeof(SfRadialMenu), null, BindingMode.Default, propertyChanged: OnItemsPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonSize"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonSizeProperty = BindableProperty.Create(nameof(CenterButtonSize), typeof(double), typeof(SfRadialMenu), 56d, BindingMode.Default, propertyChanged: OnCenterButtonSizePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonStroke"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonStrokeProperty = BindableProperty.Create(nameof(CenterButtonStroke), typeof(Brush), typeof(SfRadialMenu), new SolidColorBrush() { Color = Color.FromArgb("#6750A4") }, BindingMode.Default, propertyChanged: OnStrokeColorPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="CenterButtonStrokeThickness"/> bindable property.
		/// </summary>
		public static readonly BindableProperty CenterButtonStrokeThicknessProperty = BindableProperty.Create(nameof(CenterButtonStrokeThickness), typeof(double), typeof(SfRadialMenu), 2d, BindingMode.Default, propertyChanged: OnStrokeThicknessPropertyChanged);

		internal static readonly BindableProperty CenterButtonPlacementProperty = BindableProperty.Create(nameof(CenterButtonPlacement), typeof(CenterButtonPlacement), typeof(SfRadialMenu), Syncfusion.Maui.RadialMenu.CenterButtonPlacement.Center, BindingMode.Default, propertyChanged: OnCenterButtonPlacementChanged);

		/// <summary>
		/// Identifies the <see cref="Point"/> bindable property.
		/// </summary>
		public static readonly BindableProperty PointProperty = BindableProperty.Create(nameof(Point), typeof(Point), typeof(SfRadialMenu), Point.Zero, BindingMode.Default, propertyChanged: OnPointPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="IsDragEnabled"/> bindable property.
		/// </summary>
		public static readonly BindableProperty IsDragEnabledProperty = BindableProperty.Create(nameof(IsDragEnabled), typeof(bool), typeof(SfRadialMenu), true, BindingMode.Default, propertyChanged: OnDragEnabledPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="IsOpen"/> bindable property.
		/// </summary>
		public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfRadialMenu), false, BindingMode.TwoWay, propertyChanged: OnIsOpenPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="VisibleSegmentsCount"/> bindable property.
		/// </summary>
		public static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfRadialMenu), 10, BindingMode.Default, propertyChanged: OnVisibleSegmentsPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="LayoutType"/> bindable property.
		/// </summary>
		public static readonly BindableProperty LayoutTypeProperty = BindableProperty.Create(nameof(LayoutType), typeof(LayoutType), typeof(SfRadialMenu), Syncfusion.Maui.RadialMenu.LayoutType.Default, BindingMode.Default, propertyChanged: OnLayoutPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="ItemTemplate"/> bindable property.
		/// </summary>
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfRadialMenu), null, BindingMode.Default, propertyChanged: OnItemTemplatePropertyChanged);

		/// <summary>
		/// Identifies the <see cref="ItemHeight"/> bindable property.
		/// </summary>
		public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(SfRadialMenu), 40d, BindingMode.Default, propertyChanged: OnItemHeightPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="ItemWidth"/> bindable property.
		/// </summary>
		public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(double), typeof(SfRadialMenu), 40d, BindingMode.Default, propertyChanged: OnItemWidthPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="AnimationDuration"/> bindable property.
		/// </summary>
		public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(int), typeof(SfRadialMenu), 200, BindingMode.Default, propertyChanged: OnAnimationDurationPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="EnableRotation"/> bindable property.
		/// </summary>
		public static readonly BindableProperty EnableRotationProperty = BindableProperty.Create(nameof(EnableRotation), typeof(bool), typeof(SfRadialMenu), true, BindingMode.Default);

		internal static readonly BindableProperty EndAngleProperty = BindableProperty.Create(nameof(EndAngle), typeof(double), typeof(SfRadialMenu), 360d, BindingMode.Default);

		/// <summary>
		/// Identifies the image member path bindable property.
		/// </summary>
		public static readonly BindableProperty ImageMemberPathProperty = BindableProperty.Create(nameof(ImageMemberPath), typeof(string), typeof(SfRadialMenu), string.Empty, BindingMode.Default);

		/// <summary>
		/// Identifies the <see cref="IsEnabled"/> bindable property.
		/// </summary>
		public static readonly new BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(SfRadialMenu), true, BindingMode.Default, propertyChanged: OnIsEnabledPropertyChanged);

		/// <summary>
		/// Identifies the <see cref="EnableLiquidGlassEffect"/> bindable property.
		/// </summary>
		public static readonly BindableProperty EnableLiquidGlassEffectProperty = BindableProperty.Create(nameof(EnableLiquidGlassEffect), typeof(bool), typeof(SfRadialMenu), false, BindingMode.OneWay, propertyChanged: OnEnableLiquidGlassEffectChanged);

		#endregion

		#region Dependency properties

		/// <summary>
		/// Gets or sets the text that is displayed on the center button.
		/// The default value is "RadialMenu".
		/// </summary>
		public string CenterButtonText
		{
			get { return (string)GetValue(CenterButtonTextProperty); }
			set { SetValue(CenterButtonTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text to be displayed within the center button background.
		/// The default value is "Sub Menu".
		/// </summary>
		public string CenterButtonBackText
		{
			get { return (string)GetValue(CenterButtonBackTextProperty); }
			set { SetValue(CenterButtonBackTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the center button's text.
		/// The default value is equivalent to [#1c1b1f]
		/// </summary>
		public Color CenterButtonTextColor
		{
			get { return (Color)GetValue(CenterButtonTextColorProperty); }
			set { SetValue(CenterButtonTextColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the center button background's text.
		/// The default value is equivalent to [#1c1b1f]
		/// </summary>
		public Color CenterButtonBackTextColor
		{
			get { return (Color)GetValue(CenterButtonBackTextColorProperty); }
			set { SetValue(CenterButtonBackTextColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the font attributes of the center button, such as bold or italic styling.
		/// </summary>
		public FontAttributes CenterButtonFontAttributes
		{
			get { return (FontAttributes)GetValue(CenterButtonFontAttributesProperty); }
			set { SetValue(CenterButtonFontAttributesProperty, value); }
		}

		/// <summary>
		/// Gets or sets the font attributes for the center button background text. 
		/// This allows customization of the text style in <see cref="CenterButtonBackText"/> 
		/// within the SfRadialMenu to achieve the desired emphasis, 
		/// such as normal, bold, italic, or bold-italic styling.
		/// </summary>
		public FontAttributes CenterButtonBackFontAttributes
		{
			get { return (FontAttributes)GetValue(CenterButtonBackFontAttributesProperty); }
			set { SetValue(CenterButtonBackFontAttributesProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether automatic scaling of font size is enabled for the center button text.
		/// </summary>
		public bool CenterButtonFontAutoScalingEnabled
		{
			get { return (bool)GetValue(CenterButtonFontAutoScalingEnabledProperty); }
			set { SetValue(CenterButtonFontAutoScalingEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the font family to be applied to the text in the center button background within the SfRadialMenu. 
		/// This allows you to customize the appearance of the <see cref="CenterButtonBackText"/> 
		/// by specifying a font family, ensuring a consistent and styled text presentation in the radial menu's center background.
		/// </summary>
		public string CenterButtonBackFontFamily
		{
			get { return (string)GetValue(CenterButtonBackFontFamilyProperty); }
			set { SetValue(CenterButtonBackFontFamilyProperty, value); }
		}

		/// <summary>
		/// Gets or sets the font family to be applied to the text in the center button.
		/// </summary>
		public string CenterButtonFontFamily
		{
			get { return (string)GetValue(CenterButtonFontFamilyProperty); }
			set { SetValue(CenterButtonFontFamilyProperty, value); }
		}

		/// <summary>
		/// Gets or sets the font size of the center button background text.
		/// The default value is 14.
		/// </summary>
		[TypeConverter(typeof(FontSizeConverter))]
		public double CenterButtonBackFontSize
		{
			get { return (double)GetValue(CenterButtonBackFontSizeProperty); }
			set { SetValue(CenterButtonBackFontSizeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the font size of the center button text.
		/// The default value is 14.
		/// </summary>
		[TypeConverter(typeof(FontSizeConverter))]
		public double CenterButtonFontSize
		{
			get { return (double)GetValue(CenterButtonFontSizeProperty); }
			set { SetValue(CenterButtonFontSizeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the size of the center button in the circular menu. 
		/// The default value is 56.
		/// </summary>
		public double CenterButtonSize
		{
			get { return (double)GetValue(CenterButtonSizeProperty); }
			set { SetValue(CenterButtonSizeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the stroke (border) color of the center button. 
		/// This determines the color of the button's outline.
		/// </summary>
		public Brush CenterButtonStroke
		{
			get { return (Brush)GetValue(CenterButtonStrokeProperty); }
			set { SetValue(CenterButtonStrokeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the thickness of the stroke (border) around the center button. 
		/// This controls how bold the outline appears.
		/// </summary>
		public double CenterButtonStrokeThickness
		{
			get { return (double)GetValue (CenterButtonStrokeThicknessProperty); }
			set { SetValue(CenterButtonStrokeThicknessProperty, value); }
		}

		/// <summary>
		/// Gets or sets the background color of the center button.
		/// The default value is equivalent to [#fffbfe]
		/// </summary>	
		public Color CenterButtonBackgroundColor
		{
			get { return (Color)GetValue(CenterButtonBackgroundColorProperty); }
			set { SetValue(CenterButtonBackgroundColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether animation is enabled when the center button is pressed in the circular menu.
		/// The default value is True.
		/// </summary>
		public bool EnableCenterButtonAnimation
		{
			get { return (bool)GetValue(EnableCenterButtonAnimationProperty); }
			set { SetValue(EnableCenterButtonAnimationProperty , value); }
		}

		/// <summary>
		/// Gets or sets the height of radial menu items. 
		/// The default value is 40.
		/// </summary>
		public double ItemHeight
		{
			get { return (double)GetValue (ItemHeightProperty); }
			set { SetValue(ItemHeightProperty, value); }
		}
		/// <summary>
		/// Gets or sets the width of radial menu items. 
		/// The default value is 40.
		/// </summary>
		public double ItemWidth
		{
			get { return (double)GetValue (ItemWidthProperty); }
			set { SetValue(ItemWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets custom view for the center button in the circular menu. 
		/// When set, this view overrides the default <see cref="IDrawable"/> implementation, allowing for custom rendering of the center button.
		/// </summary>
		public View? CenterButtonView
		{
			get { return (View?)GetValue(CenterButtonViewProperty); }
			set { SetValue(CenterButtonViewProperty, value); }
		}

		/// <summary>
		/// Gets or sets the center button radius, which determines the diameter of the circle containing the items.
		/// The default value is 28.
		/// </summary>
		public double CenterButtonRadius
		{
			get { return (double)GetValue(CenterButtonRadiusProperty); }
			set { SetValue(CenterButtonRadiusProperty, value); }
		}

		/// <summary>
		/// Gets or sets the items source for the items to display.
		/// </summary>
		public IEnumerable<object>? ItemsSource
		{
			get { return (IEnumerable<object>?)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the angle at which the menu begins.
		/// The default value is 0.
		/// </summary>
		public double StartAngle
		{
			get { return (double)GetValue (StartAngleProperty); }
			set { SetValue(StartAngleProperty, value); }
		}
		
		internal double EndAngle
		{
			get { return (double)GetValue (EndAngleProperty); }
			set { SetValue(EndAngleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the value that determines whether the back button can navigate the radial menu segments in the reverse direction, 
		/// progressively removing all presented segments until the sub-segment is resolved. 
		/// The default value is <c>true</c>.
		/// </summary>
		public bool EnableRotation
		{
			get { return (bool)GetValue (EnableRotationProperty); }
			set { SetValue(EnableRotationProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to enable the liquid glass effect.
		/// </summary>
		/// <value>True to enable the liquid glass effect; otherwise, false. Default is false.</value>
		public bool EnableLiquidGlassEffect
		{
			get { return (bool)GetValue(EnableLiquidGlassEffectProperty); }
			set { SetValue(EnableLiquidGlassEffectProperty, value); }
		}

		/// <summary>
		/// Gets or sets the highlight color of radial menu over the selected segments.
		/// The default value is equivalent to [#eaddff]
		/// </summary>
		public Color SelectionColor
		{
			get { return (Color)GetValue (SelectionColorProperty); }
			set { SetValue(SelectionColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the border color of radial menu item views.
		/// The default value is equivalent to [#f3edf7]
		/// </summary>
		public Color RimColor
		{
			get { return (Color)GetValue (RimColorProperty); }
			set { SetValue(RimColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the separators that divide individual segments within the SfRadialMenu. 
		/// The default value is white.
		/// </summary>
		public Color SeparatorColor
		{
			get { return (Color)GetValue (SeparatorColorProperty); }
			set { SetValue(SeparatorColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the thickness of the separators that divide individual segments within the SfRadialMenu. 
		/// The default value is 2.
		/// </summary>
		public double SeparatorThickness
		{
			get { return (double)GetValue (SeparatorThicknessProperty); }
			set { SetValue(SeparatorThicknessProperty, value); }
		}

		/// <summary>
		/// Gets or sets the radius of the outer ring (rim) of the radialMenu.
		/// The default value is 300.
		/// </summary>
		public double RimRadius
		{
			get { return (double)GetValue (RimRadiusProperty); }
			set { SetValue(RimRadiusProperty, value); }
		}

		/// <summary>
		/// Gets or sets the collection of menu items.
		/// </summary>
		public RadialMenuItemsCollection? Items
		{
			get { return (RadialMenuItemsCollection?)GetValue (ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the template that defines the visual structure of radial menu items.
		/// </summary>
		public DataTemplate? ItemTemplate
		{
			get { return (DataTemplate?)GetValue (ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the name of the property used to display the item content in the item.
		/// </summary>
		public string DisplayMemberPath
		{
			get { return (string)GetValue (DisplayMemberPathProperty); }
			set { SetValue(DisplayMemberPathProperty, value); }
		}
		internal string ImageMemberPath
		{
			get { return (string)GetValue (ImageMemberPathProperty); }
			set { SetValue(ImageMemberPathProperty, value); }
		}
		
		internal CenterButtonPlacement CenterButtonPlacement
		{
			get { return (CenterButtonPlacement)GetValue (CenterButtonPlacementProperty); }
			set { SetValue(CenterButtonPlacementProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the location of the center button.
		/// </summary>
		public Point Point
		{
			get { return (Point)GetValue (PointProperty); }
			set { SetValue(PointProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the center button can be dragged and repositioned by the user. 
		/// The default value is <c>true</c>..
		/// </summary>
		public bool IsDragEnabled
		{
			get { return (bool)GetValue (IsDragEnabledProperty); }
			set { SetValue(IsDragEnabledProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets whether the menu is open.
		/// The default value is <c>false</c>.
		/// </summary>
		public bool IsOpen
		{
			get { return (bool)GetValue (IsOpenProperty); }
			set { SetValue(IsOpenProperty, value); }
		}
		
		/// <summary>	
		/// Gets or sets a value that indicates whether the radial menu is enabled.
		/// The default value is <c>true</c>.
		/// </summary>
		public new bool IsEnabled
		{
			get { return (bool)GetValue (IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets a custom view for the center button background in the circular menu.
		/// When set, this view overrides the default <see cref="IDrawable"/> implementation, allowing for custom rendering of the background.
		/// </summary>
		public View? CenterButtonBackView
		{
			get { return (View)GetValue(CenterButtonBackViewProperty); }
			set { SetValue(CenterButtonBackViewProperty, value); }
		}

		/// <summary>
		/// Gets or sets the animation time of the radial menu. 
		/// The default value is 200.
		/// </summary>
		public int AnimationDuration
		{
			get { return (int)GetValue(AnimationDurationProperty); }
			set { SetValue(AnimationDurationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the number of segments visible at a time in a circular menu. 
		/// The default value is 10.
		/// </summary>
		public int VisibleSegmentsCount
		{
			get { return (int)GetValue(VisibleSegmentsCountProperty); }
			set { SetValue(VisibleSegmentsCountProperty, value); }
		}

		/// <summary>
		/// Gets or sets the layout of the radial menu segments.  
		/// The default value is <c>Default</c>.
		/// </summary>
		public LayoutType LayoutType
		{
			get { return (LayoutType)GetValue(LayoutTypeProperty); }
			set { SetValue(LayoutTypeProperty, value); }
		}
		#endregion
		
		#region BindingProperty CallBack
		
		/// <summary>
		/// Font sizes of zero or below are replaced by 14. Assigning the property runs this
		/// callback again, and that nested call sees the valid value and stops.
		/// </summary>
		private static void OnTextStylePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
			{
				if (radialMenu.CenterButtonFontSize <= 0)
					radialMenu.CenterButtonFontSize = 14;
				
				if (radialMenu.CenterButtonBackFontSize <= 0)
					radialMenu.CenterButtonBackFontSize = 14;
				
				radialMenu.CenterButtonInvalidate();
			}
		}

		private static void OnCenterButtonBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
				radialMenu.CenterButtonInvalidate();
		}

		private static void OnDragEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu) 
				radialMenu.CenterButtonInvalidate();
		}

		/// <summary>
		/// The center view and the back view share one update path; the old view is passed so it
		/// can be replaced.
		/// </summary>
		private static void OnCenterButtonViewChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
			{
				radialMenu?.centerButtonView?.UpdateCenterView((View?)oldValue, (View?)newValue);
				radialMenu?.centerButtonView?.Invalidate();
			}
		}

		private static void OnCenterButtonBackViewChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
			{
				radialMenu?.centerButtonView?.UpdateCenterView((View?)oldValue, (View?)newValue);
				radialMenu?.centerButtonView?.Invalidate();
			}
		}

		private static void OnCenterButtonRadiusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
				radialMenu.CenterButtonInvalidate();
		}
		
		/// <summary>
		/// Only invalidates once the rear view exists. Before that, the angle is read when the rear
		/// view is first built.
		/// </summary>
		private static void OnStartAnglePropertyChanged (BindableObject bindable, object oldValue, object newValue)
		{
			var radialMenu = (SfRadialMenu)bindable;
			if (radialMenu.centerButtonView?.rearView != null)
			{
				radialMenu.InvalidateMeasure();
				radialMenu.centerButtonView?.rearView?.Invalidate();
			}
		}
		
		private static void OnDisplayMemberPathChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
				radialMenu.UpdatePropertyChanged(radialMenu);
		}
		
		private static void OnItemsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu) 
				radialMenu.UpdateItems(radialMenu, oldValue, newValue);
		}
		
		/// <summary>
		/// ItemsSource is only applied while the Items-based list is null or empty, so Items takes
		/// precedence over ItemsSource. When there was no previous source, the rear view itself is
		/// also initialized; otherwise its existing items are cleared first.
		/// </summary>
		private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is not SfRadialMenu radialMenu || radialMenu.centerButtonView == null)
				return;
			
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= radialMenu.ItemsSource_CollectionChanged;
			
			if (radialMenu.RadialMenuItems?.Count == 0 ||radialMenu.RadialMenuItems == null)
			{
				radialMenu.ResetCollectionChangedSubscription();
				
				if (oldValue == null)
				{
					radialMenu.centerButtonView.rearView?.InitializeRadialMenuItemsSource();
					radialMenu.centerButtonView.InitializeCircularRearView();
					radialMenu.centerButtonView.rearView?.Invalidate();
				}
				else
				{
					radialMenu.centerButtonView.rearView?.ClearTotalItems();
					radialMenu.centerButtonView.rearView?.ClearRadialItemsView();
					radialMenu.centerButtonView.rearView?.InitializeRadialMenuItemsSource();
					radialMenu.centerButtonView.rearView?.Invalidate();
				}
			}
		}

		private static void OnItemHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
			{
				// Only negative heights are replaced by 40; zero is accepted.
				if (radialMenu.ItemHeight < 0)
					radialMenu.ItemHeight = 40;
				
				radialMenu.centerButtonView?.rearView?.Invalidate();
				radialMenu.centerButtonView?.rearView?.InvalidateChildView();
			}
		}
		
		private static void OnItemWidthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
			{
				// Only negative widths are replaced by 40; zero is accepted.
				if (radialMenu.ItemWidth < 0)
					radialMenu.ItemWidth = 40;
				
				radialMenu.centerButtonView?.rearView?.Invalidate();
				radialMenu.centerButtonView?.rearView?.InvalidateChildView();
			}
		}
		
		private static void OnIsEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
				radialMenu.OnEnabledPropertyChanged((bool)newValue, radialMenu);
		}
		
		private static void OnCenterButtonPlacementChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
			{
				radialMenu.InvalidateMeasure();
				radialMenu.centerButtonView?.InvalidateDrawable();
			}
		}
		
		private static void OnPointPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
			{
				radialMenu.InvalidateMeasure();
				radialMenu.centerButtonView?.rearView?.InvalidateLayout();
			}
		}
		
		/// <summary>
		/// Opening and closing run through ExpandView and CollapseView. These check the private
		/// isOpen flag, so setting IsOpen to its current state does nothing.
		/// </summary>
		private static void OnIsOpenPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
			{
				if(newValue is bool boolValue && boolValue)
				{
					radialMenu.ExpandView(); 
					return;
				}
				
				radialMenu.CollapseView();
			}
		}
		
		private static void OnCenterButtonSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
			{
				// Sizes of zero or below are replaced by 56, since the button is measured and laid
				// out at this size.
				if (radialMenu.CenterButtonSize <= 0)
					radialMenu.CenterButtonSize = 56;
				
				radialMenu.InvalidateMeasure();
				radialMenu.CenterButtonInvalidate();
			}
		}

		private static void OnStrokeColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
				radialMenu.CenterButtonInvalidate();
		}

		private static void OnStrokeThicknessPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
			{
				// A negative thickness is replaced by 2.
				if ((double)newValue < 0)
					radialMenu.CenterButtonStrokeThickness = radialMenu.defaultCenterButtonStrokeThickness;
				
				radialMenu.CenterButtonInvalidate();
			}
		}
		
		private static void OnRimRadiusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
			{
				// A negative radius is replaced by 300; zero is accepted.
				if (radialMenu.RimRadius < 0)
					radialMenu.RimRadius = 300;
				
				radialMenu.centerButtonView?.rearView?.Invalidate();
			}
		}
		
		private static void OnSelectionColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
				radialMenu.centerButtonView?.rearView?.InvalidateDraw();
		}
		
		private static void OnRimColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
				radialMenu.centerButtonView?.rearView?.InvalidateDraw();
		}
		
		private static void OnSeparatorColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
				radialMenu.centerButtonView?.rearView?.InvalidateDraw();
		}
		
		private static void OnSeparatorThicknessPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is SfRadialMenu radialMenu)
				radialMenu.centerButtonView?.rearView?.InvalidateDraw();
		}

		private static void OnItemTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
				radialMenu.UpdatePropertyChanged(radialMenu);
		}

		private static void OnVisibleSegmentsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// VisibleSegmentsCount only affects the layout when LayoutType is Custom.
			if (bindable is SfRadialMenu radialMenu && radialMenu.LayoutType == LayoutType.Custom)
				radialMenu.centerButtonView?.rearView?.UpdateLayoutAndVisibleSegments();
		}

		private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is SfRadialMenu radialMenu)
				radialMenu.centerButtonView?.rearView?.UpdateLayoutAndVisibleSegments();
		}

		private static void OnAnimationDurationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// A negative duration is replaced by 200. This matters because every animation casts
			// AnimationDuration to uint, and -1 would become a huge length.
			if (bindable is SfRadialMenu radialMenu && (int) newValue < 0)
				radialMenu.AnimationDuration = radialMenu.defaultAnimationDuration;
		}

		private static void OnEnableLiquidGlassEffectChanged(BindableObject bindable, object oldValue, object newValue)
		{
			
		}
		#endregion		
		
		#region Events
		
		/// <summary>
		/// An event triggered when drag begins. 
		/// </summary>
		public event EventHandler<DragBeginEventArgs>? DragBegin;

		/// <summary>
		/// An event triggered when drag ended. 
		/// </summary>
		public event EventHandler<DragEndEventArgs>? DragEnd;

		/// <summary>
		/// An event triggered when the radial menu will open and before the animation.
		/// </summary>
		public event EventHandler<OpeningEventArgs>? Opening;

		/// <summary>
		/// An event triggered when the radial menu has been fully opened.
		/// </summary>
		public event EventHandler<OpenedEventArgs>? Opened;

		/// <summary>
		/// An event triggered when the segment transitions to the secondary level.
		/// </summary>
		public event EventHandler<NavigatedEventArgs>? Navigated;

		/// <summary>
		/// An event triggered before the segment transitions to the secondary level.
		/// </summary>
		public event EventHandler<NavigatingEventArgs>? Navigating;

		/// <summary>
		/// An event triggered when the center button of secondary action performs the Tap gesture.
		/// </summary>
		public event EventHandler<CenterButtonBackTappedEventArgs>? CenterButtonBackTapped;

		/// <summary>
		/// An event triggered when the radial menu will close and before the animation.
		/// </summary>
		public event EventHandler<ClosingEventArgs>? Closing;

		/// <summary>
		/// An event triggered when the radial menu has been fully closed.
		/// </summary>
		public event EventHandler<ClosedEventArgs>? Closed;

		#endregion
		
		#region Methods
		/// <summary>
		/// Records the restore point for a cancelled drag. Setting Handled in DragBegin stops the
		/// drag before any movement is applied.
		/// </summary>
		internal void OnDragBegin()
		{
			dragBeginPoint = new Point(positionX, positionY);
			var dragBeginEventsArgs = new DragBeginEventArgs() { Position = this.dragBeginPoint, Handled = false };
			DragBegin?.Invoke(this, dragBeginEventsArgs);
			isDragged = !dragBeginEventsArgs.Handled;
		}

		/// <summary>
		/// If a handler sets Handled, isDragged becomes false and the button snaps back to where
		/// the drag began. If no handler does, isDragged stays true, and later arrange passes keep
		/// the dragged position instead of recomputing it from Point.
		/// </summary>
		internal void OnDragEnd()
		{
			var dragEndEvents = new DragEndEventArgs() { OldValue = this.dragBeginPoint, NewValue = new Point(positionX, positionY), Handled = false };
			DragEnd?.Invoke(this, dragEndEvents);
			isDragged = !dragEndEvents.Handled;
			if (!isDragged)
				SetCenterButtonViewPosition();
		}

		/// <summary>
		/// Called to determine the constraints for this layout.
		/// </summary>
		/// <param name="widthConstraint">Maximum width to which this view should be constrained.</param>
		/// <param name="heightConstraint">Maximum height to which this view should be constrained.</param>
		/// <returns></returns>
		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			// An infinite constraint falls back to the minimum request, 300 by default, so the
			// control never reports an infinite size.
			var desiredWidth = double.IsInfinity(widthConstraint) ? MinimumWidthRequest : widthConstraint;
			var desiredHeight = double.IsInfinity(heightConstraint) ? MinimumHeightRequest : heightConstraint;
			foreach (View child in Children)
			{
				// The round button is measured as a CenterButtonSize square. The result is kept
				// for ArrangeContent; the rear view gets the full desired size.
				if (child is RoundButtonView)
					roundViewSize = child.Measure(CenterButtonSize, CenterButtonSize);
				else if(child is RearView)
					child.Measure(desiredWidth, desiredHeight);
			}

			return new Size(desiredWidth, desiredHeight);
		}

		/// <summary>
		/// Called when the bounds for this child should be determined.
		/// </summary>
		/// <param name="bounds">View bounds.</param>
		/// <returns></returns>
		protected override Size ArrangeContent(Rect bounds)
		{
			foreach(View child in Children)
			{
				// The round button rect must be computed first, because GetRearViewRect reads
				// actualRoundRect. Swapping these two lines would center the rear view on the
				// previous pass's button position.
				actualRoundRect = GetRoundButtonRect(roundViewSize, bounds);
				actualRearViewRect = GetRearViewRect(bounds);
				if (child is RoundButtonView)
					AbsoluteLayout.SetLayoutBounds(child, actualRoundRect);
				
				if(child is RearView)
					AbsoluteLayout.SetLayoutBounds(child, actualRearViewRect);
			}

			return base.ArrangeContent(bounds);
		}
		
		/// <summary>
		/// Unsubscribing before subscribing keeps one handler per collection, even when the same
		/// source is assigned again.
		/// </summary>
		private void ResetCollectionChangedSubscription()
		{
			if (ItemsSource is INotifyCollectionChanged collectionChanged)
			{
				collectionChanged.CollectionChanged -= ItemsSource_CollectionChanged;
				collectionChanged.CollectionChanged += ItemsSource_CollectionChanged;
			}
		}
		
		/// <summary>
		/// Mirrors ItemsSource changes into the rear view item by item. Only Add, Remove and Reset
		/// are acted on; other actions leave the rear view as it is.
		/// </summary>
		private void ItemsSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if(centerButtonView?.rearView != null)
			{
				if (e.Action == NotifyCollectionChangedAction.Add)
				{
					if (e.NewItems != null)
					{
						foreach (var newItem in e.NewItems)
						{
							centerButtonView.rearView.AddCollectionItems(newItem);
						}
					}
				}
				else if (e.Action == NotifyCollectionChangedAction.Remove)
				{
					if (e.OldItems != null)
					{
						foreach (var oldItem in e.OldItems)
						{
							centerButtonView.rearView.RemoveCollectionItems(oldItem);
						}
					}
				}
				else if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					centerButtonView.rearView.ClearTotalItems();
					centerButtonView.rearView.ClearRadialItemsView();
					centerButtonView.rearView.Invalidate();
				}
			}
		}
		
		/// <summary>
		/// The rear view is cleared when the collection is removed or replaced, and the old
		/// collection's handler is removed. The first assignment, where the old value is null, skips
		/// clearing. Unsubscribing before subscribing avoids a double handler if the same collection
		/// is set twice.
		/// </summary>
		private void UpdateItems(SfRadialMenu radialMenu, object oldMenuItems, object newMenuItems)
		{
			if (oldMenuItems is INotifyCollectionChanged oldItems)
				oldItems.CollectionChanged -= radialMenu.ItemsCollectionChanged;
			
			if (newMenuItems == null || oldMenuItems != null)
			{
				radialMenu.centerButtonView?.rearView?.ClearTotalItems();
				ClearItemsAndInvalidate(radialMenu);
			}
			
			if (Items == null)
				return;
			
			radialMenu.InitializeRadialMenuItems();
			Items.CollectionChanged -= radialMenu.ItemsCollectionChanged;
			Items.CollectionChanged += radialMenu.ItemsCollectionChanged;
		}
		
		/// <summary>
		/// The list is set to null after clearing, so the next InitializeRadialMenuItems starts
		/// from a fresh collection.
		/// </summary>
		private void ClearItemsAndInvalidate(SfRadialMenu radialMenu)
		{
			if (RadialMenuItems != null)
			{
				RadialMenuItems.Clear();
				RadialMenuItems = null;
				radialMenu.centerButtonView?.rearView?.ClearRadialItemsView();
				radialMenu.centerButtonView?.rearView?.Invalidate();
			}
		}
		/// <summary>
		/// Rebuilds the items from the source so template and display path changes apply to items
		/// already shown.
		/// </summary>
		private void UpdatePropertyChanged(SfRadialMenu radialMenu)
		{
			radialMenu.centerButtonView?.rearView?.ClearRadialItemsView();
			radialMenu.centerButtonView?.rearView?.InitializeRadialMenuItemsSource();
			radialMenu.centerButtonView?.rearView?.Invalidate();
		}

		internal void ItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs eventArgs)
		{
			Items_CollectionChanged(eventArgs);
		}
		
		/// <summary>
		/// RadialMenuItems is created lazily and is only updated while the rear view exists.
		/// Inserts and removals use the event's starting index, which assumes RadialMenuItems keeps
		/// the same order as Items.
		/// </summary>
		private void Items_CollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				if (e.NewItems != null)
				{
					foreach (SfRadialMenuItem item in e.NewItems)
					{
						RadialMenuItems ??= new ObservableCollection<SfRadialMenuItem>();
						
						if(centerButtonView?.rearView != null)
						{
							RadialMenuItems.Insert(e.NewStartingIndex, item);
							centerButtonView.rearView.InitializeRadialMenuItems(item, e.NewStartingIndex);
						}
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				if (e.OldItems != null)
				{
					foreach (SfRadialMenuItem item in e.OldItems)
					{
						if (RadialMenuItems != null && RadialMenuItems.Contains(item) && centerButtonView != null && centerButtonView.rearView != null)
						{
							RadialMenuItems.RemoveAt(e.OldStartingIndex); 
							centerButtonView.rearView.RemovePresentItems(item, e.OldStartingIndex);
						}
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				if (centerButtonView != null && centerButtonView.rearView != null)
				{
					centerButtonView.rearView.ClearTotalItems();
					centerButtonView.rearView.ClearRadialItemsView();
					centerButtonView.rearView.ClearRadialMenuItems();
					centerButtonView.rearView.Invalidate();
				}
			}
		}
		
		/// <summary>
		/// The rear view is as large as the whole control and is centered on the button, so it
		/// moves with the button. With bounds 300x300 and a 56x56 button at (122, 122), X = 122 -
		/// (150 - 28) = 0. With the button dragged to (200, 122), X = 78.
		/// </summary>
		private Rect GetRearViewRect(Rect actualBounds)
		{
			var rect = new Rect
			{ 
				X = actualRoundRect.X - ((actualBounds.Width / 2) - (actualRoundRect.Width / 2)),
				Y = actualRoundRect.Y - ((actualBounds.Height / 2) - (actualRoundRect.Height / 2)),
				Width = actualBounds.Width,
				Height = actualBounds.Height,
			};
			return rect;
		}

		/// <summary>
		/// Picks the center button's top-left corner. While a drag is in effect, the dragged
		/// position is kept and Point is ignored. With Center placement and either coordinate
		/// non-zero, Point is used as given on both axes, so Point (80, 0) puts the button at the
		/// top edge. Otherwise each axis that is zero is centered on its own.
		/// </summary>
		private Rect GetRoundButtonRect(Size actualSize, Rect actualBounds)
		{
			if (!isDragged)
			{
				if (CenterButtonPlacement == Syncfusion.Maui.RadialMenu.CenterButtonPlacement.Center && (Point.X != 0 || Point.Y != 0))
				{
					positionX = Point.X;
					positionY = Point.Y;
				}
				else
				{
					// Centering example: bounds 300 wide and a 56 wide button give 150 - 28 = 122.
					// A Point of exactly (0, 0) therefore always means centered, never the layout
					// origin.
					var centerX = (float)(actualBounds.Width / 2) - (float)(actualSize.Width / 2);
					var centerY = (float)(actualBounds.Height / 2) - (float)(actualSize.Height / 2);
					positionX = Point.X == 0 ? centerX : Point.X;
					positionY = Point.Y == 0 ? centerY : Point.Y;
				}
			}

			return new Rect
			{
				X = positionX,
				Y = positionY,
				Height = actualSize.Height,
				Width = actualSize.Width
			};
		}

		//Updates the drag position according to the drag point values.
		internal void UpdateDragPosition(Point movement)
		{
			positionX += movement.X;
			positionY += movement.Y;
			SetCenterButtonViewPosition();
		}
		
		//Updates the center button position according to the point values and drag flag.
		private void SetCenterButtonViewPosition()
		{
			if (centerButtonView == null)
				return;

			positionX = isDragged ? positionX : dragBeginPoint.X;
			positionY = isDragged ? positionY : dragBeginPoint.Y;

			Rect bounds = new Rect(positionX, positionY, CenterButtonSize, CenterButtonSize);
			AbsoluteLayout.SetLayoutBounds(centerButtonView, bounds);
		}
		
		/// <summary>
		/// The center button is created before Items is assigned, because assigning Items runs
		/// UpdateItems, which reaches into centerButtonView. The 300 minimums are the size used
		/// when the parent gives an infinite constraint.
		/// </summary>
		private void InitializeMenuElements()
		{
			MinimumHeightRequest = 300;
			MinimumWidthRequest = 300;
			centerButtonView = new RoundButtonView(this);
			Items = new RadialMenuItemsCollection();
			Children.Add(centerButtonView);
		}

		//Updates the views when the enabled property changes.
		private void OnEnabledPropertyChanged(bool isEnabled, SfRadialMenu radialMenu)
		{
			// The new IsEnabled hides the base property, so the value has to be pushed to
			// base.IsEnabled for the base view to see it.
			base.IsEnabled = isEnabled;
			radialMenu.centerButtonView?.InvalidateDrawable();
			radialMenu.centerButtonView?.rearView?.InvalidateDraw();
			radialMenu.centerButtonView?.rearView?.InvalidateChildView();
		}

		private void CenterButtonInvalidate()
		{
			centerButtonView?.InvalidateDrawable();
		}
		
		/// <summary>
		/// The private isOpen flag is set only after both animation phases finish and Opened has
		/// fired, and the touch listener is attached only then. If Opening is cancelled, IsOpen is
		/// reset to false. That re-enters the property callback, and CollapseView returns at once
		/// because isOpen is still false. A close asked for while the ring opens is carried out
		/// once it is open.
		/// </summary>
		internal async void ExpandView()
		{
			if (centerButtonView?.rearView != null && !isOpen)
			{
				OpeningEventArgs openingEventArgs = new OpeningEventArgs() { Cancel = false };
				Opening?.Invoke(this, openingEventArgs);
				if (!openingEventArgs.Cancel)
				{
					// These casts rely on the child order: Children[0] must be the RearView and
					// Children[1] the RoundButtonView. Changing the order in which children are
					// added breaks opening, closing and navigation.
					RearView rearView = (RearView)Children[0];
					RoundButtonView roundButtonView = (RoundButtonView)Children[1];
					// First phase: rotate to -180 degrees while shrinking to 0. The second phase
					// brings rotation back to 0 and scale back to 1.
					var shrinkRotateTask = rearView.RotateTo(-180, (uint)AnimationDuration, Easing.Linear);
					var shrinkScaleTask = rearView.ScaleTo(0, (uint)AnimationDuration, Easing.Linear);
					if (shrinkRotateTask != null && shrinkScaleTask != null)
						await Task.WhenAll(shrinkRotateTask, shrinkScaleTask);
					
					var growRotateTask = rearView.RotateTo(0, (uint)AnimationDuration, Easing.Linear);
					var growScaleTask = rearView.ScaleTo(1, (uint)AnimationDuration, Easing.Linear);


					if (EnableCenterButtonAnimation)
					{
						// The center button shrinks and grows back within the ring's animation, one
						// scale after the other: a second ScaleTo started at once stops the first.
						await roundButtonView.ScaleTo(0.8, (uint)AnimationDuration / 2, Easing.Linear);
						await roundButtonView.ScaleTo(1, (uint)AnimationDuration / 2, Easing.Linear);
					}
					
					if (growRotateTask != null && growScaleTask != null)
						await Task.WhenAll(growRotateTask, growScaleTask);
					
					OpenedEventArgs openedEventArgs = new OpenedEventArgs();
					Opened?.Invoke(this, openedEventArgs);
					centerButtonView.rearView.AddTouchListener();
					isOpen = true;
					if (!IsOpen)
						CollapseView();
				}
				else
					IsOpen = false;
			}
		}

		/// <summary>
		/// Mirrors ExpandView. Cancelling Closing sets IsOpen back to true. That re-enters
		/// ExpandView, which returns because isOpen is still true. An open asked for while the ring
		/// closes is carried out once it is closed.
		/// </summary>
		internal async void CollapseView()
		{
			if (centerButtonView?.rearView != null && isOpen)
			{
				ClosingEventArgs closingEventArgs = new ClosingEventArgs() { Cancel = false };
				Closing?.Invoke(this, closingEventArgs);
				if (!closingEventArgs.Cancel)
				{
					RearView rearView = (RearView)Children[0];
					RoundButtonView roundButtonView = (RoundButtonView)Children[1];
					// Animates to the current rotation and to scale 1 first, so the closing spin
					// starts from a fully shown state.
					var showRotateTask = rearView.RotateTo(rearView.Rotation, (uint)AnimationDuration, Easing.Linear);
					var showScaleTask = rearView.ScaleTo(1, (uint)AnimationDuration, Easing.Linear);
					await Task.WhenAll(showScaleTask, showRotateTask);
					// The closing spin always turns a further 180 degrees back from wherever the
					// ring rests. At 0 it goes to -180; at 90 it goes to -90.
					var rotationAngle = Math.Abs(rearView.Rotation) < double.Epsilon ? -180 : rearView.Rotation - 180;
					var closeRotateTask = rearView.RotateTo(rotationAngle, (uint)AnimationDuration, Easing.Linear);
					var closeScaleTask = rearView.ScaleTo(0, (uint)AnimationDuration, Easing.Linear);
					if (EnableCenterButtonAnimation)
					{
						// The center button shrinks and grows back within the ring's animation, one
						// scale after the other: a second ScaleTo started at once stops the first.
						await roundButtonView.ScaleTo(0.8, (uint)AnimationDuration / 2, Easing.Linear);
						await roundButtonView.ScaleTo(1, (uint)AnimationDuration / 2, Easing.Linear);
					}
					
					if (closeRotateTask != null && closeScaleTask != null)
						await Task.WhenAll(closeRotateTask, closeScaleTask);
					
					// Selection is cleared before Closed fires. Items, child rotation and the
					// touch listener are reset after it, and isOpen is cleared last.
					rearView.ClearSelectionState();
					ClosedEventArgs closedEventArgs = new ClosedEventArgs();
					Closed?.Invoke(this, closedEventArgs);
					centerButtonView?.rearView?.ClearTotalItems();
					centerButtonView?.rearView?.UpdateChildRotation();
					centerButtonView?.rearView?.RemoveTouchListener();
					isOpen = false;
					if (IsOpen)
						ExpandView();
				}
				else
					IsOpen = true;
			}
		}

		/// <summary>
		/// A cancelled Navigating event sets isBackCancelled and skips both the animation and
		/// Navigated. The returned flag is not read by the callers shown here.
		/// </summary>
		private async Task<bool> InvokeNavigationEventsAndScale(Func<Task> animationTaskFunc)
		{
			var navigatingEvents = new NavigatingEventArgs() { Cancel = false };
			Navigating?.Invoke(this, navigatingEvents);
			if (navigatingEvents.Cancel)
			{
				isBackCancelled = true;
				return false;
			}

			isBackCancelled = false;
			await animationTaskFunc();
			var navigatedEvents = new NavigatedEventArgs();
			Navigated?.Invoke(this, navigatedEvents);
			return true;
		}

		
		/// <summary>
		/// Going back, the ring shrinks to 0 and the items are rebuilt while it is invisible, then
		/// it grows back to 1. Going forward, each ScaleTo target is the value animateCircle holds
		/// at the moment that call starts, not a fixed 1.
		/// </summary>
		private async Task AnimateScaleAsync(bool reverse)
		{
			if (Children[0] is not RearView rearView)
				return;

			if (reverse)
			{
				ReverseScale();
				await rearView.ScaleTo(0, (uint)AnimationDuration, Easing.Linear);
				centerButtonView?.rearView?.ClearAndInitialize();
				await rearView.ScaleTo(1, (uint)AnimationDuration, Easing.Linear);
			}
			else
			{
				AnimateScale();
				await rearView.ScaleTo(animateCircle, (uint)AnimationDuration, Easing.Linear);
				centerButtonView?.rearView?.InitializeSubView();
				await rearView.ScaleTo(animateCircle, (uint)AnimationDuration, Easing.Linear);
			}
		}
		
		internal async void AnimateScaleView()
		{
			await InvokeNavigationEventsAndScale(async () =>
			{
				await AnimateScaleAsync(false);
			});
		}

		
		/// <summary>
		/// CenterButtonBackTapped fires before Navigating, so it is raised even when the navigation
		/// is then cancelled.
		/// </summary>
		internal async void ReverseScaleView()
		{
			var eventArgs = new CenterButtonBackTappedEventArgs();
			CenterButtonBackTapped?.Invoke(this, eventArgs);
			await InvokeNavigationEventsAndScale(async () =>
			{
				await AnimateScaleAsync(true);
			});
		}
		
		private void AnimateScale()
		{
			// Ticks every 16 ms over AnimationDuration, which is about 12 ticks at the 200 ms
			// default. AnimateScale and ReverseScale share the name "Animation", so starting one
			// aborts the other on this control.
			this.Animate("Animation", OnNavigateAnimation, 0, 1, 16, (uint)AnimationDuration, Easing.Linear);
		}

		/// <summary>
		/// Stores the 0..1 progress and redraws the center button so it can follow the transition.
		/// </summary>
		private void OnNavigateAnimation(double value)
		{
			animateCircle = value;
			centerButtonView?.Invalidate();
		}
		
		private void ReverseScale()
		{
			this.Animate("Animation", OnNavigateAnimation, 1, 0, 16, (uint)AnimationDuration, Easing.Linear);
		}
		
		/// <summary>
		/// Mirrors Items into RadialMenuItems in their order. Null entries and entries already
		/// present are skipped, so an item listed twice is added once, and the items after a skipped
		/// one move up. The caller must ensure Items is non-null.
		/// </summary>
		internal void InitializeRadialMenuItems()
		{
			if (RadialMenuItems == null)
				RadialMenuItems = new ObservableCollection<SfRadialMenuItem>();
			
			for (int i = 0; i < Items!.Count; i++)
			{
				var item = Items[i];
				bool isItemExist = RadialMenuItems.Contains(item);
				
				if (item != null && !isItemExist)
				{
					var index = Math.Min(i, RadialMenuItems.Count);
					RadialMenuItems.Insert(index, item);
					centerButtonView?.rearView?.InitializeRadialMenuItems(item, index);
				}
			}
		}

		internal void Invalidate()
		{
			this.InvalidateMeasure();
		}
		ResourceDictionary IParentThemeElement.GetThemeDictionary()
		{
			return new SfRadialMenuStyle();
		}
		void IThemeElement.OnControlThemeChanged(string oldTheme, string newTheme)
		{
		}

		void IThemeElement.OnCommonThemeChanged(string oldTheme, string newTheme)
		{
		}
		#endregion
	}
}
