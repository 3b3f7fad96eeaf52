/*
 * Radio button whose template draws an image and text for each state. It exposes separate images
 * for the normal, hover, disabled and checked states, plus hover-checked and disabled-checked,
 * along with brushes for each state's text, a corner radius, an image size, and the text's side
 * and gap. The properties are plain dependency properties with no change callbacks, so
 * OnApplyTemplate holds all the logic. It fills unset hover and disabled images from
 * ImageSourceDefault, and unset hover background and text brushes from Background and Foreground.
 * It then sets the margin of the PART_TXT text block from TextLocation and TextMargin. These
 * fallbacks are written as local values when the template is applied, so changing the source
 * properties later does not update them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    public class ImageRadioButton : RadioButton
    {
        /// <summary>
        /// Defaults to the empty string, unlike the Brush and ImageSource properties below, which
        /// default to null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageRadioButton), new PropertyMetadata(string.Empty));
        /// <summary>
        /// 默认状态的图片
        /// </summary>
        public static readonly DependencyProperty ImageSourceDefaultProperty = DependencyProperty.Register("ImageSourceDefault", typeof(ImageSource), typeof(ImageRadioButton));
        /// <summary>
        /// 鼠标悬停的图片
        /// </summary>
        public static readonly DependencyProperty ImageSourceOverProperty = DependencyProperty.Register("ImageSourceOver", typeof(ImageSource), typeof(ImageRadioButton));

        /// <summary>
        /// 按钮失效的图片
        /// </summary>
        public static readonly DependencyProperty ImageSourceDisabledProperty = DependencyProperty.Register("ImageSourceDisabled", typeof(ImageSource), typeof(ImageRadioButton));
        /// <summary>
        /// 选中状态时的图片
        /// </summary>
        public static readonly DependencyProperty ImageSourceCheckedProperty = DependencyProperty.Register("ImageSourceChecked", typeof(ImageSource), typeof(ImageRadioButton));
        /// <summary>
        /// 选中状态时鼠标悬停的图片
        /// </summary>
        public static readonly DependencyProperty ImageSourceOverCheckedProperty = DependencyProperty.Register("ImageSourceOverChecked", typeof(ImageSource), typeof(ImageRadioButton));
        /// <summary>
        /// 选中状态时鼠标失效的图片
        /// </summary>
        public static readonly DependencyProperty ImageSourceDisabledCheckedProperty = DependencyProperty.Register("ImageSourceDisabledChecked", typeof(ImageSource), typeof(ImageRadioButton));

        /// <summary>
        /// 文本的显示位置（默认为右边）
        /// </summary>
        public static readonly DependencyProperty TextLocationProperty = DependencyProperty.Register("TextLocation", typeof(ImageButtonTextLocation), typeof(ImageRadioButton), new PropertyMetadata(ImageButtonTextLocation.Right));

        /// <summary>
        /// 按钮失效时的文本颜色
        /// </summary>
        public static readonly DependencyProperty ForegroundDisableProperty = DependencyProperty.Register("ForegroundDisable", typeof(Brush), typeof(ImageRadioButton));
        /// <summary>
        /// 鼠标悬停的文本颜色
        /// </summary>
        public static readonly DependencyProperty ForegroundMouseOverProperty = DependencyProperty.Register("ForegroundMouseOver", typeof(Brush), typeof(ImageRadioButton));
        /// <summary>
        /// 选中状态的文本颜色
        /// </summary>
        public static readonly DependencyProperty ForegroundCheckedProperty = DependencyProperty.Register("ForegroundChecked", typeof(Brush), typeof(ImageRadioButton));


        /// <summary>
        /// 图片与文本之前的间距值
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register("TextMargin", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(6d));

        /// <summary>
        /// 按钮的圆角属性
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ImageRadioButton), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));

        /// <summary>
        /// 鼠标悬停时的背景颜色
        /// </summary>
        public static readonly DependencyProperty BackgroundMouseOverProperty = DependencyProperty.Register("BackgroundMouseOver", typeof(Brush), typeof(ImageRadioButton));

        /// <summary>
        /// 图片的宽度
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(double.NaN));

        /// <summary>
        /// 图片的高度
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(double.NaN));
        /// <summary>
        /// Makes WPF apply the style keyed by ImageRadioButton; PART_TXT is looked up in the
        /// template that style supplies.
        /// </summary>
        static ImageRadioButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
        }

        /// <summary>
        /// Defaults to NaN, WPF's value for automatic size, until a width is set.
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
        /// Has the same NaN default as ImageWidth.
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
        /// Defaults to zero on all four corners.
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
        /// Null unless set; when still null at template time, OnApplyTemplate copies Background
        /// into it.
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
        /// A gap in device-independent units, defaulting to 6, which OnApplyTemplate places on the
        /// side of the text opposite TextLocation.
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
        /// The getters use as, so an unset value reads as null, which is what OnApplyTemplate tests
        /// for before copying Foreground in.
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
        /// Falls back to Foreground when it is null at template time.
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
        /// Falls back to Foreground when it is null at template time.
        /// </summary>
        public Brush ForegroundChecked
        {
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
        /// Defaults to Right; any value outside the four handled cases leaves the text margin
        /// untouched.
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
        /// Returns null only if null is set explicitly, since the default is the empty string.
        /// </summary>
        public string Text
        {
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
        /// The root of the image fallbacks; while it is null, OnApplyTemplate leaves every other
        /// image as it is.
        /// </summary>
        public ImageSource ImageSourceDefault
        {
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
        /// Takes ImageSourceDefault when unset at template time.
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
        /// Takes ImageSourceDefault when unset at template time.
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
        /// OnApplyTemplate never fills this one, so it stays null unless set.
        /// </summary>
        public ImageSource ImageSourceChecked
        {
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
        /// Falls back to ImageSourceOver, which by then holds either the caller's hover image or
        /// the default.
        /// </summary>
        public ImageSource ImageSourceOverChecked
        {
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
        /// Falls back to ImageSourceDisabled, which by then holds either the caller's disabled
        /// image or the default.
        /// </summary>
        public ImageSource ImageSourceDisabledChecked
        {
            get
            {
                return GetValue(ImageSourceDisabledCheckedProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceDisabledCheckedProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            // Base runs first so that GetTemplateChild below searches the newly applied template.
            base.OnApplyTemplate();
            // Image fallbacks apply only when a default image exists. For example, with only
            // ImageSourceDefault set, the hover, disabled, hover-checked and disabled-checked
            // images all end up as that image.
            if (ImageSourceDefault != null)
            {
                if (ImageSourceOver == null)
                {
                    ImageSourceOver = ImageSourceDefault;
                }

                if (ImageSourceDisabled == null)
                {
                    ImageSourceDisabled = ImageSourceDefault;
                }

                // This runs after the hover fallback above, and the order matters: the
                // hover-checked image inherits a hover image the caller set rather than the
                // default.
                if (ImageSourceOverChecked == null)
                {
                    if (ImageSourceOver != null)
                    {
                        ImageSourceOverChecked = ImageSourceOver;
                    }
                    else
                    {
                        ImageSourceOverChecked = ImageSourceDefault;
                    }
                }

                if (ImageSourceDisabledChecked == null)
                {
                    if (ImageSourceDisabled != null)
                    {
                        ImageSourceDisabledChecked = ImageSourceDisabled;
                    }
                    else
                    {
                        ImageSourceDisabledChecked = ImageSourceDefault;
                    }
                }

            }
            // The brush fallbacks are independent of the image ones and run whether or not a
            // default image is set.
            if (BackgroundMouseOver == null)
            {
                BackgroundMouseOver = Background;
            }


            if (ForegroundDisable == null)
            {
                ForegroundDisable = Foreground;
            }

            if (ForegroundMouseOver == null)
            {
                ForegroundMouseOver = Foreground;
            }

            if (ForegroundChecked == null)
            {
                ForegroundChecked = Foreground;
            }

            TextBlock txtLabel = GetTemplateChild("PART_TXT") as TextBlock;
            // PART_TXT is optional; without it the margin step is skipped.
            if (txtLabel != null)
            {
                // The margin goes on the side opposite TextLocation. For example, with TextMargin
                // 6 and Right the margin is (6,0,0,0), a gap on the text's left; with Top it is
                // (0,0,0,6).
                switch (TextLocation)
                {
                    case ImageButtonTextLocation.Right:
                        txtLabel.Margin = new Thickness(TextMargin, 0, 0, 0);
                        break;
                    case ImageButtonTextLocation.Left:
                        txtLabel.Margin = new Thickness(0, 0, TextMargin, 0);
                        break;
                    case ImageButtonTextLocation.Bottom:
                        txtLabel.Margin = new Thickness(0, TextMargin, 0, 0);
                        break;
                    case ImageButtonTextLocation.Top:
                        txtLabel.Margin = new Thickness(0, 0, 0, TextMargin);
                        break;
                    default:
                        break;
                }
            }

        }
    }


}
