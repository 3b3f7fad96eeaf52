using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using System.Diagnostics;

namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// Help page view model: a link to the help site.
    /// </summary>
    public class GlobalHelpViewModel : BaseViewModel
    {
        public string Url => Global.UrlHelp;

        private RelayCommand _OpenCommand;
        public RelayCommand OpenCommand => _OpenCommand ?? (_OpenCommand = new RelayCommand(() => Process.Start(Url)));
    }
}
