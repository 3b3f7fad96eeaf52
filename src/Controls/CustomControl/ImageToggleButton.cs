/*
 * Toggle button with images and brushes for each combination of checked, mouse-over and disabled
 * state, plus a caption placed beside the image. The dependency properties only store values for
 * the default style's template, and the static constructor selects that style by this type.
 * OnApplyTemplate runs on each template application and works in a fixed order: it fills unset
 * hover, disabled and checked images from the normal ones, copies Background and Foreground into
 * unset brushes, then pads the PART_TXT text block according to TextLocation and TextMargin.
 * Nothing is recomputed when these properties change later.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// 이미지가 있는 ToggleButton 입니다.
    /// </summary>
    [TemplatePart(Name = "PART_TXT", Type = typeof(TextBlock))]
    public class ImageToggleButton : ToggleButton
    {
        /// <summary>
        /// ImageToggleButton의 Text 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageToggleButton), new PropertyMetadata(string.Empty));

        /// <summary>
        /// ImageToggleButton의 ImageSourceDefault 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceDefaultProperty = DependencyProperty.Register(nameof(ImageSourceDefault), typeof(ImageSource), typeof(ImageToggleButton));

        /// <summary>
        /// ImageToggleButton의 ImageSourceOver 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceOverProperty = DependencyProperty.Register(nameof(ImageSourceOver), typeof(ImageSource), typeof(ImageToggleButton));

        /// <summary>
        /// ImageToggleButton의 ImageSourceDisabled 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceDisabledProperty = DependencyProperty.Register(nameof(ImageSourceDisabled), typeof(ImageSource), typeof(ImageToggleButton));

        /// <summary>
        /// ImageToggleButton의 ImageSourceChecked 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceCheckedProperty = DependencyProperty.Register(nameof(ImageSourceChecked), typeof(ImageSource), typeof(ImageToggleButton));

        /// <summary>
        /// ImageToggleButton의 ImageSourceOverChecked 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceOverCheckedProperty = DependencyProperty.Register(nameof(ImageSourceOverChecked), typeof(ImageSource), typeof(ImageToggleButton));

        /// <summary>
        /// ImageToggleButton의 ImageSourceDisabledChecked 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceDisabledCheckedProperty = DependencyProperty.Register(nameof(ImageSourceDisabledChecked), typeof(ImageSource), typeof(ImageToggleButton));

        /// <summary>
        /// 이미지와 글의 배치 TextLocation 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty TextLocationProperty = DependencyProperty.Register(nameof(TextLocation), typeof(ImageButtonTextLocation), typeof(ImageToggleButton), new PropertyMetadata(ImageButtonTextLocation.Right));

        /// <summary>
        /// ImageToggleButton의 ForegroundDisable 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ForegroundDisableProperty = DependencyProperty.Register(nameof(ForegroundDisable), typeof(Brush), typeof(ImageToggleButton));

        /// <summary>
        /// ImageToggleButton의 ForegroundMouseOver 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ForegroundMouseOverProperty = DependencyProperty.Register(nameof(ForegroundMouseOver), typeof(Brush), typeof(ImageToggleButton));

        /// <summary>
        /// Brush for the checked state. It is null by default, and OnApplyTemplate sets it to
        /// Foreground while it is still null.
        /// </summary>
        public static readonly DependencyProperty ForegroundCheckedProperty = DependencyProperty.Register(nameof(ForegroundChecked), typeof(Brush), typeof(ImageToggleButton));

        /// <summary>
        /// ImageToggleButton의 TextMargin 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register(nameof(TextMargin), typeof(double), typeof(ImageToggleButton), new PropertyMetadata(6d));

        /// <summary>
        /// ImageToggleButton의 CornerRadius 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ImageToggleButton), new PropertyMetadata(new CornerRadius()));

        /// <summary>
        /// ImageToggleButton의 BackgroundMouseOver 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty BackgroundMouseOverProperty = DependencyProperty.Register(nameof(BackgroundMouseOver), typeof(Brush), typeof(ImageToggleButton));

        /// <summary>
        /// Defaults to zero on every corner; the value is only stored here for the template.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        /// <summary>
        /// Null by default; OnApplyTemplate fills it from Background while it is still null.
        /// </summary>
        public Brush BackgroundMouseOver
        {
            get
            {
                return (Brush)GetValue(BackgroundMouseOverProperty);
            }
            set
            {
                SetValue(BackgroundMouseOverProperty, value);
            }
        }

        /// <summary>
        /// Padding for one edge of PART_TXT, default 6, applied only in OnApplyTemplate.
        /// </summary>
        public double TextMargin
        {
            get
            {
                return (double)GetValue(TextMarginProperty);
            }
            set
            {
                SetValue(TextMarginProperty, value);
            }
        }

        /// <summary>
        /// 컨트롤이 Disabled 되었을때 사용할 Foreground 브러시 값을 얻거나 설정합니다.
        /// </summary>
        public Brush ForegroundDisable
        {
            // Read with as, so an unset brush comes back null, which is the signal OnApplyTemplate
            // uses to substitute Foreground.
            get
            {
                return GetValue(ForegroundDisableProperty) as Brush;
            }
            set
            {
                SetValue(ForegroundDisableProperty, value);
            }
        }

        /// <summary>
        /// 마우스가 오버되었을때 사용할 Foreground 브러시 값을 얻거나 설정합니다.
        /// </summary>
        public Brush ForegroundMouseOver
        {
            // Same as ForegroundDisable: null when unset, then filled from Foreground.
            get
            {
                return GetValue(ForegroundMouseOverProperty) as Brush;
            }
            set
            {
                SetValue(ForegroundMouseOverProperty, value);
            }
        }

        /// <summary>
        /// 체크 되었을때 사용할 Foreground 브러시 값을 얻거나 설정합니다.
        /// </summary>
        public Brush ForegroundChecked
        {
            // Returns null until a brush is set or OnApplyTemplate copies Foreground into it.
            get
            {
                return GetValue(ForegroundCheckedProperty) as Brush;
            }
            set
            {
                SetValue(ForegroundCheckedProperty, value);
            }
        }

        /// <summary>
        /// ImageToggleButton의 이미지와 텍스트의 배치를 얻거나 설정합니다.
        /// </summary>
        public ImageButtonTextLocation TextLocation
        {
            // Defaults to Right. It is read only when the template is applied, so changing it
            // afterwards does not move the text.
            get
            {
                return (ImageButtonTextLocation)GetValue(TextLocationProperty);
            }
            set
            {
                SetValue(TextLocationProperty, value);
            }
        }

        /// <summary>
        /// ImageToggleButton의 텍스트 값을 얻거나 설정합니다.
        /// </summary>
        public string Text
        {
            // The default is string.Empty, so an unset caption reads as empty rather than null.
            get
            {
                return GetValue(TextProperty) as string;
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// ImageToggleButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceDefault
        {
            // Source of every image fallback; if it is null, OnApplyTemplate leaves all the other
            // image properties untouched.
            get
            {
                return GetValue(ImageSourceDefaultProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceDefaultProperty, value);
            }
        }

        /// <summary>
        /// 마우스가 오버되었을때 표시할 ImageToggleButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceOver
        {
            // Filled from ImageSourceDefault when unset and a default image exists. The copy is a
            // local value, so a later change to ImageSourceDefault does not reach it.
            get
            {
                return GetValue(ImageSourceOverProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceOverProperty, value);
            }
        }

        /// <summary>
        /// 컨트롤이 Disabled 되었을때 표시할 ImageToggleButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceDisabled
        {
            // Filled the same way as ImageSourceOver, and then used as the first choice for
            // ImageSourceDisabledChecked.
            get
            {
                return GetValue(ImageSourceDisabledProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceDisabledProperty, value);
            }
        }

        /// <summary>
        /// 체크 되었을때 표시할 ImageToggleButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceChecked
        {
            // No fallback is made for this one: it stays null unless set, whatever
            // ImageSourceDefault holds.
            get
            {
                return GetValue(ImageSourceCheckedProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceCheckedProperty, value);
            }
        }

        /// <summary>
        /// 체크되고 마우스가 오버되었을때 표시할 ImageToggleButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceOverChecked
        {
            // When unset, filled with ImageSourceOver, which by then holds at least
            // ImageSourceDefault.
            get
            {
                return GetValue(ImageSourceOverCheckedProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceOverCheckedProperty, value);
            }
        }

        /// <summary>
        /// 체크되고 Disabled 되었을때 표시할 ImageToggleButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceDisabledChecked
        {
            // When unset, filled with ImageSourceDisabled, which is resolved just before it in the
            // same way.
            get
            {
                return GetValue(ImageSourceDisabledCheckedProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceDisabledCheckedProperty, value);
            }
        }

        /// <summary>
        /// 내장 템플릿 구조에서 발생되는 이벤트를 처리하는 코드를 작성할 수 있는 메소드를 제공합니다.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Order matters: Over and Disabled are resolved first so the checked variants below
            // can inherit them. Example: Default=A, Over unset, Disabled=D and both checked
            // variants unset gives Over=A, Disabled=D, OverChecked=A, DisabledChecked=D.
            if (ImageSourceDefault != null)
            {
                if (ImageSourceOver == null)
                    ImageSourceOver = ImageSourceDefault;
                if (ImageSourceDisabled == null)
                    ImageSourceDisabled = ImageSourceDefault;
                // Each checked fallback prefers the matching unchecked image and uses
                // ImageSourceDefault only when that one is null.
                if (ImageSourceOverChecked == null)
                {
                    if (ImageSourceOver != null)
                        ImageSourceOverChecked = ImageSourceOver;
                    else
                        ImageSourceOverChecked = ImageSourceDefault;
                }
                if (ImageSourceDisabledChecked == null)
                {
                    if (ImageSourceDisabled != null)
                        ImageSourceDisabledChecked = ImageSourceDisabled;
                    else
                        ImageSourceDisabledChecked = ImageSourceDefault;
                }
            }

            // Brushes are copied from the current Background and Foreground values, and
            // ForegroundChecked follows the same rule. Any brush set before this point is kept.
            if (BackgroundMouseOver == null)
                BackgroundMouseOver = Background;

            if (ForegroundDisable == null)
                ForegroundDisable = Foreground;

            if (ForegroundMouseOver == null)
                ForegroundMouseOver = Foreground;

            if (ForegroundChecked == null)
                ForegroundChecked = Foreground;

            // Skipped when the template has no TextBlock named PART_TXT.
            if (GetTemplateChild("PART_TXT") is TextBlock textBlock)
            {
                // Pads the edge opposite the named location. With TextMargin 6, Left gives
                // Thickness(0,0,6,0), space on the text's right edge, and Bottom gives
                // Thickness(0,6,0,0), space above it. Values not listed leave the margin from the
                // template.
                switch (TextLocation)
                {
                    case ImageButtonTextLocation.Right:
                        textBlock.Margin = new Thickness(TextMargin, 0, 0, 0);
                        break;
                    case ImageButtonTextLocation.Left:
                        textBlock.Margin = new Thickness(0, 0, TextMargin, 0);
                        break;
                    case ImageButtonTextLocation.Bottom:
                        textBlock.Margin = new Thickness(0, TextMargin, 0, 0);
                        break;
                    case ImageButtonTextLocation.Top:
                        textBlock.Margin = new Thickness(0, 0, 0, TextMargin);
                        break;
                }
            }
        }

        /// <summary>
        /// Switches the default style lookup from ToggleButton's style to the one keyed by
        /// typeof(ImageToggleButton), which supplies the template that OnApplyTemplate searches for
        /// PART_TXT.
        /// </summary>
        static ImageToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageToggleButton), new FrameworkPropertyMetadata(typeof(ImageToggleButton)));
        }
    }
}
