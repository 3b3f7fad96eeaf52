/*
 * A view model with nothing beyond what BaseViewModel provides.
 */
namespace SydeLix.MultiFamily.ViewModels
{
    public class ViewPageNavigationVIewModel : BaseViewModel
    {
        public ViewPageNavigationVIewModel() { }
    }
}
