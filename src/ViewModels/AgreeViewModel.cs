/*
 * Runs an agreement dialog with two consent checkboxes (IsChecked1, IsChecked2), a select-all
 * toggle kept in step with them, and a popup that shows the terms or privacy document. AllChecked
 * and the two flags update each other through their setters and VerifyAllCheck, and inequality
 * guards stop the back-and-forth. AgreeOpenCommand fills the popup and records which documents
 * were viewed, which ViewAll reports. CommitCommand closes the dialog with true only while both
 * boxes are checked.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Properties;

namespace SydeLix.MultiFamily.ViewModels
{
	/// <summary>
	/// Language flag, checkbox state, viewed-document state, popup content, and commands that are
	/// built lazily and cached.
	/// </summary>
	public class AgreeViewModel : BaseDialogViewModel
	{
		private bool _languageKo;
        private bool _AllChecked;
        private bool _IsChecked1;
        private bool _ViewTerms;
        private bool _IsChecked2;
        private bool _ViewPrivacy;
        private bool _IsOpen;
        private string _AgreeTitle;
        private string _AgreeText;
        private bool _IsEabledAgree = true;
        private RelayCommand _PopupCloseCommand;
        private RelayCommand<object> _AgreeOpenCommand;
        private RelayCommand<object> _CommitCommand;
        private RelayCommand _AllCheckCommand;
        
        public bool AllChecked
        {
        	get { return _AllChecked; }
        	set
        	{
        		// The guard keeps the mutual updates with VerifyAllCheck from looping.
        		if(_AllChecked != value)
        		{
	        		// On true, IsChecked2 is set first, so AllChecked briefly falls back to false
	        		// until IsChecked1 is set and VerifyAllCheck sets it to true again.
	        		Set(ref _AllChecked, value, false, "AllChecked");
	        		if(value)
	        		{
	        			if(!IsChecked1 || !IsChecked2)
	        				IsChecked1 = IsChecked2 = true;
	        		}
	        		else
	        		{
		        		// Clearing both only when both are set matters when VerifyAllCheck drops
		        		// AllChecked after one box is unchecked: the other box keeps its state.
		        		if(IsChecked1 && IsChecked2)
		        			IsChecked1 = IsChecked2= false;
	        		}
        		}
        	}
        }
        
		/// <summary>
		/// Computed and never stored, so the ViewTerms and ViewPrivacy setters raise its change
		/// notice.
		/// </summary>
		public bool ViewAll
		{
			get { return ViewTerms && ViewPrivacy; }
		}
		
		public bool IsChecked1
		{
			get { return _IsChecked1; }
			set 
			{
				if(_IsChecked1 != value)
				{
					Set(ref _IsChecked1, value, false, "IsChecked1");
					VerifyAllCheck();
				}
			}
		}
		public bool ViewTerms
		{
			get { return _ViewTerms; }
			set
			{
				if(_ViewTerms != value)
				{
					Set(ref _ViewTerms, value, false, "ViewTerms");
					RaisePropertyChanged("ViewAll");
				}
			}
		}
		
		public bool IsChecked2
		{
			get { return _IsChecked2; }
			set 
			{
				if(_IsChecked2 != value)
				{
					Set(ref _IsChecked2, value, false, "IsChecked2");
					VerifyAllCheck();
				}
			}
		}
		public bool ViewPrivacy
		{
			get { return _ViewPrivacy; }
			set
			{
				if(_ViewPrivacy != value)
				{
					Set(ref _ViewPrivacy, value, false, "ViewPrivacy");
					RaisePropertyChanged("ViewAll");
				}
			}
		}
		
		public bool IsEnabledAgree
		{
			get { return _IsEabledAgree; }
			set { Set(ref _IsEabledAgree, value, false, "IsEnabledAgree"); }
		}
		
		public bool IsOpen
		{
			get { return _IsOpen; }
			set{ Set(ref _IsOpen, value, false, "IsOpen"); }
		}
		
		public string AgreeTitle
		{
			get { return _AgreeTitle; }
			set { Set(ref _AgreeTitle, value, false, "AgreeTitle"); }
		}
		
		public string AgreeText
		{
			get { return _AgreeText; }
			set { Set(ref _AgreeText, value, false, "AgreeText"); }
		}
		
		public AgreeViewModel()
		{
			var culture = new System.Globalization.CultureInfo(Settings.Default.Language);
			// Any culture whose two-letter code is "ko" picks the Korean documents. Every other
			// culture uses English.
			_languageKo = culture.TwoLetterISOLanguageName.ToLower().Equals("ko");
		}
        
		public ICommand PopupCloseCommand
		{
			get { return (_PopupCloseCommand = _PopupCloseCommand ?? new RelayCommand(() => Execute_PopupCloseCommand(), false)); }
		}
		
		private void Execute_PopupCloseCommand()
		{
			IsOpen = false;
		}
		
		public ICommand AgreeOpenCommand
		{
			get { return (_AgreeOpenCommand = _AgreeOpenCommand ?? new RelayCommand<object>((args) => Execute_AgreeOpenCommand(args), false)); }
		}
		
		/// <summary>
		/// param must not be null. "1" shows the terms and "2" the privacy text. Any other value
		/// opens the popup with the previous title and text.
		/// </summary>
		private void Execute_AgreeOpenCommand(object param)
		{
			IsOpen = true;
			if(param.ToString() == "1")
			{
				ViewTerms = true;
				AgreeTitle = Resources.Terms1;
				// AgreeText holds a resource name for an RTF document, not the text itself.
				if(_languageKo)
					AgreeText = @"SydeLix.MultiFamily.Resources.Oval_Terms_ko.rtf";
				else
					AgreeText = @"SydeLix.MultiFamily.Resources.Oval_Terms_en.rtf";
			}
			else if(param.ToString() == "2")
			{
				ViewPrivacy = true;
				AgreeTitle = Resources.Terms2;
				if(_languageKo)
					AgreeText = @"SydeLix.MultiFamily.Resources.Oval_Privacy_ko.rtf";
				else
					AgreeText = @"SydeLix.MultiFamily.Resources.Oval_Privacy_en.rtf";
			}
		}
		
		public ICommand CommitCommand
		{
			get { return (_CommitCommand = _CommitCommand ?? new RelayCommand<object>((args) => Execute_CommitCommand(args), false)); }
		}
		
		private void Execute_CommitCommand(object args)
		{
			IsEnabledAgree = false;
			// If a box is missing, the button stays disabled until VerifyAllCheck re-enables it
			// once both are checked.
			if(IsChecked1 && IsChecked2)
			{
				IsEnabledAgree = true;
				// The dialog closes with a true result.
				Close(true);
			}
			else
				IsEnabledAgree = false;
		}
		
		public ICommand AllCheckCommand
		{
			get { return (_AllCheckCommand = _AllCheckCommand ?? new RelayCommand(() => Execute_AllCheckCommand(), false)); }
		}
        
		private void Execute_AllCheckCommand()
		{
			// Toggles on the current AllChecked: both boxes set, or both cleared. The checkbox
			// setters then update AllChecked.
			if(!AllChecked)
			{
				IsChecked1 = true;
				IsChecked2 = true;
			}
			else
			{
				IsChecked1 = false;
				IsChecked2 = false;
			}
		}
		
		private void VerifyAllCheck()
		{
			if(IsChecked1 && IsChecked2)
			{
				AllChecked = true;
				// The button is only re-enabled here, never disabled.
				IsEnabledAgree = true;
			}
			else
				AllChecked = false;
		}
	}
}
