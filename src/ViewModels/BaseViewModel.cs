/*
 * Base view model that gets the shared BindingDataService from SimpleIoc and forwards IsBusy to
 * MainViewModel.IsLoading through the service locator, so all views share one loading flag. It
 * also provides a display name for the current property's country.
 */
using System;
using System.Linq;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels
{
	public class BaseViewModel : ViewModelBase
	{
		private BindingDataService _bindingSvc;
		private string _ViewTitle;
		
		public BaseViewModel()
		{
			BindingSvc = SimpleIoc.Default.GetInstance<BindingDataService>();
		}
		
		/// <summary>
		/// Stores nothing itself. Each get or set resolves MainViewModel, which must be registered.
		/// </summary>
		public bool IsBusy
		{
			get 
			{ 
				var mainVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<MainViewModel>();
				return mainVM.IsLoading; 
			}
			set 
			{
				var mainVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<MainViewModel>();
				mainVM.IsLoading = value;
			}
		}

		/// <summary>
		/// Empty hook for derived view models to override.
		/// </summary>
		public virtual void InitData()
		{
		}
		
		public PopupManager PopupManagerInstance
		{
			get { return PopupManager.Instance; }
		}
		
		public BindingDataService BindingSvc
		{
			get { return _bindingSvc; }
			set { Set(ref _bindingSvc, value, false, "BindingSvc"); }
		}
		
		public string ViewTitle
		{
			get { return _ViewTitle; }
			set { Set(ref _ViewTitle, value, false, "ViewTitle"); }
		}
		
		/// <summary>
		/// Returns the name of the country whose code matches CurrentProperty.Country. Returns null
		/// when there is no current property or no country matches.
		/// </summary>
		public string CurrentPropertyCountryDisplay
		{
			get
			{
				if(BindingSvc.CurrentProperty != null)
				{
					var country = BindingSvc.Countries.FirstOrDefault(it => it._code.Equals(BindingSvc.CurrentProperty.Country));
					if(country != null)
						return country._name;
				}
				return null;
			}
		}
	}
}
