/*
 * Button with images, text and brushes for each visual state. The dependency properties store an
 * image for the normal, mouse-over and disabled states, a caption, the caption's placement, and
 * hover and disabled brushes, all for the default style's template to read. The static constructor
 * makes WPF use the style keyed by this type. When a template is applied, OnApplyTemplate fills
 * each unset hover or disabled value from its normal counterpart, then pads the PART_TXT text
 * block on one side according to TextLocation and TextMargin. Both steps run only when a template
 * is applied, so later property changes do not redo them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// Declares that the template may contain a TextBlock named PART_TXT; OnApplyTemplate looks it
    /// up by that name and skips the layout step if it is absent or is not a TextBlock.
    /// </summary>
    [TemplatePart(Name = "PART_TXT", Type = typeof(TextBlock))]
    public class ImageButton : Button
    {
        /// <summary>
        /// ImageButton의 Text 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageButton), new PropertyMetadata(string.Empty));
        /// <summary>
        /// ImageButton의 ImageSourceDefault 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceDefaultProperty = DependencyProperty.Register(nameof(ImageSourceDefault), typeof(ImageSource), typeof(ImageButton));
        /// <summary>
        /// ImageButton의 ImageSourceOver 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceOverProperty = DependencyProperty.Register(nameof(ImageSourceOver), typeof(ImageSource), typeof(ImageButton));
        /// <summary>
        /// ImageButton의 ImageSourceDisabled 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageSourceDisabledProperty = DependencyProperty.Register(nameof(ImageSourceDisabled), typeof(ImageSource), typeof(ImageButton));
        /// <summary>
        /// ImageButton의 TextLocation 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty TextLocationProperty = DependencyProperty.Register(nameof(TextLocation), typeof(ImageButtonTextLocation), typeof(ImageButton), new PropertyMetadata(ImageButtonTextLocation.Right));
        /// <summary>
        /// ImageButton의 ForegroundDisable 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ForegroundDisableProperty = DependencyProperty.Register(nameof(ForegroundDisable), typeof(Brush), typeof(ImageButton));
        /// <summary>
        /// ImageButton의 ForegroundMouseOver 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ForegroundMouseOverProperty = DependencyProperty.Register(nameof(ForegroundMouseOver), typeof(Brush), typeof(ImageButton));
        /// <summary>
        /// ImageButton의 TextMargin 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register(nameof(TextMargin), typeof(double), typeof(ImageButton), new PropertyMetadata(6d));
        /// <summary>
        /// ImageButton의 CornerRadius 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ImageButton), new PropertyMetadata(new CornerRadius()));
        /// <summary>
        /// ImageButton의 BackgroundMouseOver 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty BackgroundMouseOverProperty = DependencyProperty.Register(nameof(BackgroundMouseOver), typeof(Brush), typeof(ImageButton));
        /// <summary>
        /// ImageButton의 ImageWidth 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(nameof(ImageWidth), typeof(double), typeof(ImageButton), new PropertyMetadata(double.NaN));
        /// <summary>
        /// ImageButton의 ImageHeight 속성을 정의합니다.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(ImageButton), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Defaults to double.NaN rather than 0; in WPF a NaN Width means automatic sizing, so a
        /// template that binds an image's Width to this value leaves the image sized by its content
        /// until a number is set.
        /// </summary>
        public double ImageWidth
        {
            get
            {
                return (double)GetValue(ImageWidthProperty);
            }
            set
            {
                SetValue(ImageWidthProperty, value);
            }
        }

        /// <summary>
        /// Same NaN default and meaning as ImageWidth, applied to the height.
        /// </summary>
        public double ImageHeight
        {
            get
            {
                return (double)GetValue(ImageHeightProperty);
            }
            set
            {
                SetValue(ImageHeightProperty, value);
            }
        }

        /// <summary>
        /// Defaults to a CornerRadius of zero on every corner; this class only stores the value.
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
        /// Left null by default; OnApplyTemplate copies Background into it while it is still null,
        /// so it stays null only if Background is null too.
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
        /// Padding given to one edge of PART_TXT, default 6. It is read only in OnApplyTemplate, so
        /// a change after the template is applied does not move the text.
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
        /// The getter uses as, so an unset value reads as null. OnApplyTemplate tests for that null
        /// before copying Foreground in.
        /// </summary>
        public Brush ForegroundDisable
        {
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
        /// Same null handling as ForegroundDisable, and it is also filled from Foreground when
        /// unset.
        /// </summary>
        public Brush ForegroundMouseOver
        {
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
        /// ImageButton의 이미지와 텍스트의 배치를 얻거나 설정합니다.
        /// </summary>
        public ImageButtonTextLocation TextLocation
        {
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
        /// ImageButton의 텍스트 값을 얻거나 설정합니다.
        /// </summary>
        public string Text
        {
            // Registered with string.Empty as its default, so an unset Text reads as an empty
            // string, not null.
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
        /// ImageButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceDefault
        {
            // Also the fallback source: when this is non-null, OnApplyTemplate copies it into
            // ImageSourceOver and ImageSourceDisabled if they are unset.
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
        /// 마우스가 오버되었을때 표시할 ImageButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceOver
        {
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
        /// 컨트롤이 Disabled 되었을때 표시할 ImageButton의 이미지 값을 얻거나 설정합니다.
        /// </summary>
        public ImageSource ImageSourceDisabled
        {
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
        /// 내장 템플릿 구조에서 발생되는 이벤트를 처리하는 코드를 작성할 수 있는 메소드를 제공합니다.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The image fallbacks apply only when a default image exists. With ImageSourceDefault
            // null, a set ImageSourceOver or ImageSourceDisabled is left as it is and unset ones
            // stay null. The copies are local values made once, so replacing ImageSourceDefault
            // later does not update them.
            if (ImageSourceDefault != null)
            {
                if (ImageSourceOver == null)
                    ImageSourceOver = ImageSourceDefault;
                if (ImageSourceDisabled == null)
                    ImageSourceDisabled = ImageSourceDefault;
            }

            // Brush fallbacks copy whatever Background and Foreground hold at this moment,
            // including values from a style. A brush changed afterwards is not copied again,
            // because the target is then non-null.
            if (BackgroundMouseOver == null)
                BackgroundMouseOver = Background;

            if (ForegroundDisable == null)
                ForegroundDisable = Foreground;

            if (ForegroundMouseOver == null)
                ForegroundMouseOver = Foreground;

            if (GetTemplateChild("PART_TXT") is TextBlock textBlock)
            {
                // Pads only the edge opposite the named location. For TextMargin 6, Right gives
                // Thickness(6,0,0,0), a 6-unit gap on the text's left edge, and Top gives
                // Thickness(0,0,0,6), a gap below it. Any other enum value leaves the template's
                // own margin.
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
        /// Makes WPF look up the default style keyed by typeof(ImageButton) instead of Button's
        /// style; without it the control would render with Button's template.
        /// </summary>
        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
    }
}
