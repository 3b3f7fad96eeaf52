using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;
using System.Diagnostics;
using static Enums;

namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// Service page view model: a link to the service site.
    /// </summary>
    public class GlobalServiceViewModel : BaseViewModel
    {
        public string Url => Global.UrlService;

        private RelayCommand _OpenCommand;
        /// <summary>
        /// Process.Start on a URL string depends on shell execution, so the link opens in the
        /// system's default handler for that address.
        /// </summary>
        public RelayCommand OpenCommand => _OpenCommand ?? (_OpenCommand = new RelayCommand(() => Process.Start(Url)));
    }
}
