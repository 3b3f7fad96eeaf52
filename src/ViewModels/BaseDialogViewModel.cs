/*
 * Base for dialog view models: Close stores the result and raises RequestClose, and Dispose
 * detaches every subscribed handler.
 */
using GalaSoft.MvvmLight;
using System;

namespace SydeLix.MultiFamily.ViewModels
{
    public abstract class BaseDialogViewModel : ViewModelBase
    {
        public string DialogTitle { get; set; }

        public event EventHandler RequestClose;

        public void Close(bool result)
        {
            DialogResult = result;
            // Handlers get EventArgs.Empty when the result is true and null when it is false.
            RequestClose?.Invoke(this, result ? EventArgs.Empty : null);
        }

        public bool? DialogResult{ get; internal set; }

        public void Dispose()
        {
           if (RequestClose != null)
            {
                foreach (EventHandler d in RequestClose.GetInvocationList())
                {
                    RequestClose -= d;
                }
            }
        }
    }
}
