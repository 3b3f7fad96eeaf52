using GalaSoft.MvvmLight;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;
using static Enums;

namespace SydeLix.MultiFamily.ViewModels
{
    public class GlobalServiceViewModel : BaseViewModel
    {


    }
}
