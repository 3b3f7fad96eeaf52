using GalaSoft.MvvmLight;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// Help page view model; it adds nothing to BaseViewModel.
    /// </summary>
    public class GlobalHelpViewModel : BaseViewModel
    {
    }
}
