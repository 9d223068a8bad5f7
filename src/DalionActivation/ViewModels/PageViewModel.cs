/*
 * Base class for the wizard pages: a Conductor<object> with one active child screen, plus bindable
 * state for a shared navigation bar and a busy indicator. Subclasses assign NavigateNextAction and
 * NavigateBackAction, along with labels and visibilities, for each step. NavigateNext and
 * NavigateBack just call the current action, and the Can-properties follow whether an action is
 * set. IsBusy drives BusyVisibility and IsContentEnabled. The Show methods send their text to the
 * toast Notifier resolved from IoC.
 */
using Caliburn.Micro;
using System;
using System.Windows;

using ToastNotifications;
using ToastNotifications.Messages;

namespace Caldato.DalionActivation.ViewModels
{
    /// <summary>
    /// Базовая модель страниц
    /// </summary>
    public class PageViewModel : Conductor<object>
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Toast notifier taken from the IoC container; all Show methods go through it.
        /// </summary>
        private readonly Notifier _notifier;

        private System.Action _navigateNextAction;
        private System.Action _navigateBackAction;        

        private Visibility _navigateNextVisibility;
        private string _navigateNextLabel;
        private Visibility _navigateBackVisibility;
        private string _navigateBackLabel;

        private bool _isBusy;
        public PageViewModel()
        {
            _windowManager = IoC.Get<IWindowManager>();
            _notifier = IoC.Get<Notifier>();
           
            // Default title. Derived constructors run after this one and set their own
            // DisplayName.
            DisplayName = "Заголовок страницы";            

            NavigateNextLabel = "Далее";
            NavigateBackLabel = "Назад";

            // Both buttons start out Collapsed; the pages later switch them between Visible and
            // Hidden.
            NavigateBackVisibility = Visibility.Collapsed;
            NavigateNextVisibility = Visibility.Collapsed;
        }

        public System.Action NavigateNextAction
        {
            get
            {
                return _navigateNextAction;
            }
            set
            {
                // Every change also re-raises CanNavigateNext, which is true only while an action
                // is set. Under Caliburn.Micro's Can-prefix convention it guards NavigateNext.
                if(_navigateNextAction != value)
                {
                    _navigateNextAction = value;
                    NotifyOfPropertyChange(() => NavigateNextAction);
                    NotifyOfPropertyChange(() => CanNavigateNext);
                }
            }
        }

        public System.Action NavigateBackAction
        {
            get
            {
                return _navigateBackAction;
            }
            set
            {
                // Every change also re-raises CanNavigateBack, which is true only while an action
                // is set.
                if (_navigateBackAction != value)
                {
                    _navigateBackAction = value;
                    NotifyOfPropertyChange(() => NavigateBackAction);
                    NotifyOfPropertyChange(() => CanNavigateBack);
                }
            }
        }

        public Visibility NavigateNextVisibility
        {
            get
            {
                return _navigateNextVisibility;
            }
            set
            {
                // Like the other setters, this raises a change notification only when the value
                // actually differs, so assigning the same value again does nothing.
                if (_navigateNextVisibility != value)
                {
                    _navigateNextVisibility = value;
                    NotifyOfPropertyChange(() => NavigateNextVisibility);                    
                }
            }
        }

        public string NavigateNextLabel
        {
            get
            {
                return _navigateNextLabel;
            }
            set
            {
                if (_navigateNextLabel != value)
                {
                    _navigateNextLabel = value;
                    NotifyOfPropertyChange(() => NavigateNextLabel);
                }
            }
        }

        public Visibility NavigateBackVisibility
        {
            get
            {
                return _navigateBackVisibility;
            }
            set
            {
                if (_navigateBackVisibility != value)
                {
                    _navigateBackVisibility = value;
                    NotifyOfPropertyChange(() => NavigateBackVisibility);                    
                }
            }
        }

        public string NavigateBackLabel
        {
            get
            {
                return _navigateBackLabel;
            }
            set
            {
                if (_navigateBackLabel != value)
                {
                    _navigateBackLabel = value;
                    NotifyOfPropertyChange(() => NavigateBackLabel);
                }
            }
        }        

        public bool CanNavigateNext
        {
            get
            {
                return NavigateNextAction != null;
            }
        }

        public bool CanNavigateBack
        {
            get
            {
                return NavigateBackAction != null;
            }
        }

        /// <summary>
        /// Invokes the current step's action; when none is set, nothing happens.
        /// </summary>
        public void NavigateNext()
        {
            NavigateNextAction?.Invoke();
        }

        public void NavigateBack()
        {
            NavigateBackAction?.Invoke();
        }

        /// <summary>
        /// The inverse of IsBusy, used to disable the content while work runs. It has no setter, so
        /// its notification is raised from the IsBusy setter.
        /// </summary>
        public bool IsContentEnabled
        {
            get
            {
                return !IsBusy;
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if(_isBusy != value)
                {
                    _isBusy = value;
                    NotifyOfPropertyChange(() => IsBusy);
                    // BusyVisibility and IsContentEnabled are computed from _isBusy, so their
                    // change events must be raised here, or bound views would not update.
                    NotifyOfPropertyChange(() => BusyVisibility);

                    NotifyOfPropertyChange(() => IsContentEnabled);
                }
            }
        }

        public Visibility BusyVisibility
        {
            get
            {
                // Uses Hidden rather than Collapsed when idle.
                return _isBusy ? Visibility.Visible : Visibility.Hidden;
            }
        }

        //
        // Показываем ошибки/сообщения об успехе
        //
        public void ShowErrorMessage(Exception e)
        {
            // Only one level of InnerException is appended: an outer message "A" with an inner
            // message "B" gives "A\nB".
            string message = e.Message;
            if (e.InnerException != null)
            {
                // For a failed DNS lookup, only the outer message is shown, without the inner
                // text.
                if (e.InnerException is System.Net.WebException &&
                    (e.InnerException as System.Net.WebException).Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                {
                    ShowErrorMessage(message);
                    return;
                }

                message += "\n" + e.InnerException.Message;
            }

            ShowErrorMessage(message);
        }

        public void ShowErrorMessage(string message)
        {
            _notifier.ShowError(message);                                    
        }

        public void ShowSuccessMessage(string message)
        {
            _notifier.ShowSuccess(message);
        }

        public void ShowInfoMessage(string message)
        {
            _notifier.ShowInformation(message);
        }
    }
}
