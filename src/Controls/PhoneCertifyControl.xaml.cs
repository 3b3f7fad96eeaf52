/*
 * Runs phone-number certification in two steps: Request_Click sends a verification code for the
 * chosen country and number, then Btn_commit_Click exchanges the typed code for a verification
 * token and hands it to CompletedCommand. Loaded fills the country list, clears the inputs, builds
 * a one-second DispatcherTimer and applies the appearance properties, and Unloaded stops and drops
 * that timer. After a successful request, _remainTime and the timer drive a countdown, and the
 * request, country and phone inputs stay locked until it ends or a commit succeeds. Failures show
 * inline text in emptyName or tbk_errorCertify, or a generic PopupManager error.
 */
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Service;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SydeLix.MultiFamily.Controls
{
    /// <summary>
    /// PhoneCertifyControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PhoneCertifyControl : UserControl
    {
        /// <summary>
        /// Copied to btn_commit only in the Loaded handler and only when not blank, so setting it
        /// later does not change the button.
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(PhoneCertifyControl));

        public string ButtonText { get => GetValue(ButtonTextProperty) as string; set => SetValue(ButtonTextProperty, value); }

        /// <summary>
        /// Executed after a successful commit with a Tuple whose first item is the verification
        /// token and whose second is the parsed phone number.
        /// </summary>
        public static readonly DependencyProperty CompletedCommandProperty = DependencyProperty.Register("CompletedCommand", typeof(ICommand), typeof(PhoneCertifyControl));

        public ICommand CompletedCommand { get => GetValue(CompletedCommandProperty) as ICommand; set => SetValue(CompletedCommandProperty, value); }

        /// <summary>
        /// Passed on to the verification-code request, and also picks which inline message a 422
        /// failure shows.
        /// </summary>
        public static readonly DependencyProperty IsNeedSignUpProperty = DependencyProperty.Register("IsNeedSignUp", typeof(bool), typeof(PhoneCertifyControl));

        public bool IsNeedSignUp { get => (bool)GetValue(IsNeedSignUpProperty); set => SetValue(IsNeedSignUpProperty, value); }

        /// <summary>
        /// The NaN default means unset; any other value becomes btn_commit's MinWidth and
        /// right-aligns it, but only when Loaded runs.
        /// </summary>
        public static readonly DependencyProperty ButtonWidthProperty = DependencyProperty.Register("ButtonWidth", typeof(double), typeof(PhoneCertifyControl), new PropertyMetadata(double.NaN));

        public double ButtonWidth { get => (double)GetValue(ButtonWidthProperty); set => SetValue(ButtonWidthProperty, value); }

        /// <summary>
        /// Like ButtonText, ButtonWidth and CommitButtonStyle, this is read only once, in the
        /// Loaded handler.
        /// </summary>
        public static readonly DependencyProperty IsVisibleTitleProperty = DependencyProperty.Register("IsVisibleTitle", typeof(bool), typeof(PhoneCertifyControl));

        public bool IsVisibleTitle { get => (bool)GetValue(IsVisibleTitleProperty); set => SetValue(IsVisibleTitleProperty, value); }

        public static readonly DependencyProperty CommitButtonStyleProperty = DependencyProperty.Register("CommitButtonStyle", typeof(System.Windows.Style), typeof(PhoneCertifyControl));

        public Style CommitButtonStyle { get => (Style)GetValue(CommitButtonStyleProperty); set => SetValue(CommitButtonStyleProperty, value); }

        /// <summary>
        /// Time left on the current code: two minutes after a successful request, one second less
        /// on each tick, and zero after a successful commit.
        /// </summary>
        private TimeSpan _remainTime;
        /// <summary>
        /// Created anew on every Loaded and set to null on Unloaded, so the click and tick handlers
        /// rely on the control being loaded.
        /// </summary>
        private DispatcherTimer _timer;

        public PhoneCertifyControl()
        {
            InitializeComponent();
            Loaded += PhoneCertifyControl_Loaded;
            Unloaded += PhoneCertifyControl_Unloaded;


        }

        private void PhoneCertifyControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        private void PhoneCertifyControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(ButtonText))
            {
                btn_commit.Content = ButtonText;
            }

            var service = CommonServiceLocator.ServiceLocator.Current.GetInstance<BindingDataService>();
            combo_country.ItemsSource = service.Countries;
            // Preselects the country whose code equals the current culture's two-letter region,
            // e.g. culture ko-KR gives KR; First throws if no country has that code.
            combo_country.SelectedValue = service.Countries.First(it => it._code.Equals(new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName));
            tbx_phone.Text = string.Empty;
            tbx_input.Text = string.Empty;
            btn_Request.Content = Properties.Resources.RequestCertify;
            // The timer is only configured here; it starts when a code request succeeds.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += _timer_Tick;
            // double.Equals treats NaN as equal to NaN, so this branch runs only when ButtonWidth
            // was given a real value.
            if(!ButtonWidth.Equals(double.NaN))
            {
                btn_commit.MinWidth = ButtonWidth;
                btn_commit.HorizontalAlignment = HorizontalAlignment.Right;
            }
            if(IsVisibleTitle)
            {
                tbk_title.Visibility = Visibility.Visible;
            }
            else
            {
                tbk_title.Visibility = Visibility.Collapsed;
            }

            if(CommitButtonStyle != null) 
            {
                btn_commit.Style = CommitButtonStyle;
            }
        }

        /// <summary>
        /// Parses the number the same way as Request_Click, requires a code, then asks the server
        /// for a token that expires three minutes from now.
        /// </summary>
        private async void Btn_commit_Click(object sender, RoutedEventArgs e)
        {
            emptyName.Text = string.Empty;
            string phone;
            if(!Util.PhoneNumberParse((combo_country.SelectedValue as Models.Country)._code, tbx_phone.Text, out phone, true))
            {
                emptyName.Text = Properties.Resources.PhoneNumberWrong;
                return;
            }

            if(string.IsNullOrWhiteSpace(tbx_input.Text))
            {
                tbk_errorCertify.Text = Properties.Resources.EmptyCode;
                tbk_errorCertify.Visibility = Visibility.Visible;
                return;
            }

            var exp = DateTime.Now.AddMinutes(3);
            var response = await ServerManager.GetInstance().RequestVerificationToken(phone, tbx_input.Text.Trim(), exp);
            if (response?.IsSuccessful==true)
            {
                string token;
                try
                {
                    // SelectToken with errorWhenNoMatch set throws when verification_token is
                    // absent, so a successful reply without it ends in the catch below.
                    token = JObject.Parse(response.Content).SelectToken("verification_token", true).ToString();
                }
                catch(Exception ex)
                {
                    L.Error(L.T.APP, ex.Message);
                    PopupManager.Instance.ShowError();
                    return;
                }

                // Puts the control back to its idle state before notifying the owner: countdown
                // cleared and stopped, inputs unlocked, error text hidden.
                _remainTime = new TimeSpan();
                tbk_time.Text = string.Empty;
                btn_Request.IsEnabled = true;
                combo_country.IsEnabled = true;
                tbx_phone.IsEnabled = true;
                tbk_errorCertify.Visibility = Visibility.Collapsed;
                _timer.Stop();
                CompletedCommand?.Execute(new Tuple<string, string>(token, phone));
                PopupManager.Instance.ShowMessage(Properties.Resources.CertifyComplete, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }
            else
            {
                // An unsuccessful or missing reply leaves the countdown running, so the user can
                // retype the code while it is still valid.
                tbk_errorCertify.Text = Properties.Resources.ErrorCertify;

                tbk_errorCertify.Visibility = Visibility.Visible;
            }
        }



        /// <summary>
        /// ValidInput only checks that a phone text and a country are present; PhoneNumberParse
        /// then checks the number for the selected country.
        /// </summary>
        private async void Request_Click(object sender, RoutedEventArgs e)
        {
            if (ValidInput())
            {
                string phone;
                if (!Util.PhoneNumberParse((combo_country.SelectedValue as Models.Country)._code, tbx_phone.Text, out phone, true))
                {
                    emptyName.Text = Properties.Resources.PhoneNumberWrong;
                    return;
                }
                // One value sets both the server expiry and the countdown, e.g. 2 gives expireAt
                // two minutes from now and a display starting at 02:00.
                int timeout = 2; //2mins
                var expireAt = DateTime.Now.AddMinutes(timeout);
                var response =  await ServerManager.GetInstance().RequestVerificationCode(phone, expireAt, false, IsNeedSignUp);

                if(response?.IsSuccessful==true)
                {
                    _remainTime = TimeSpan.FromMinutes(timeout);
                    _timer.Start();
                    tbk_time.Text = $"{Properties.Resources.RemainTime} : {_remainTime.ToString("mm")}:{_remainTime.ToString("ss")}";
                    // The request button, country and phone stay disabled until _timer_Tick
                    // reaches zero or a commit succeeds.
                    btn_Request.IsEnabled = false;
                    combo_country.IsEnabled = false;
                    tbx_phone.IsEnabled = false;
                    tbk_errorCertify.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The failure body is read as a ResponseMessage so that its Code can select
                    // the message below.
                    var rm = ServerManager.JsonDeserialize<ResponseMessage>(response?.Content);

                    // Status 422 shows as an inline number message; which one depends on
                    // IsNeedSignUp. Every other failure, a missing reply included, shows a
                    // generic error popup.
                    if(rm?.Code == "422") 
                    {
                        if(!IsNeedSignUp)
                        {
                            emptyName.Text = Properties.Resources.ExistPhoneNumber;
                        }
                        else
                        {
                            emptyName.Text = Properties.Resources.ErrorPhoneNumber;
                        }
                        
                    }
                    else
                    {
                        PopupManager.Instance.ShowError();
                    }
                }                
            }
        }

        /// <summary>
        /// Each tick takes one second off and redraws mm:ss; from 2:00 the first tick shows 01:59,
        /// and the 120th reaches zero and unlocks the inputs.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            _remainTime = _remainTime.Add(TimeSpan.FromSeconds(-1));
            tbk_time.Text = $"{Properties.Resources.RemainTime} : {_remainTime.ToString("mm")}:{_remainTime.ToString("ss")}";
            // The exact comparison holds because only whole seconds are taken from a whole number
            // of minutes.
            if (_remainTime.TotalSeconds == 0)
            {
                _timer.Stop();
                // After expiry the button shows the RequestVerify text, not the RequestCertify
                // text set in Loaded.
                btn_Request.Content = Properties.Resources.RequestVerify;
                btn_Request.IsEnabled = true;
                combo_country.IsEnabled = true;
                tbx_phone.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clears the inline message first, so a passing check also removes an earlier error.
        /// </summary>
        private bool ValidInput()
        {
            emptyName.Text = string.Empty;
            if (string.IsNullOrWhiteSpace(tbx_phone.Text) || combo_country.SelectedItem == null)
            {
                emptyName.Text = Properties.Resources.EmptyPhone;
                return false;
            }

            return true;
        }
    }
}
