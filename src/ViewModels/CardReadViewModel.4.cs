using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using Serilog;
using System.Windows;
using static Enums;

namespace SydeLix.MultiFamily.ViewModels
{
    public partial class CardReadViewModel : BaseDialogViewModel
    {
    }
}
