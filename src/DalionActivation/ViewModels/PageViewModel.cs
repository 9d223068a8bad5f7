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
        private readonly Notifier _notifier;

        private System.Action _navigteNextAction;
        private System.Action _navigteBackAction;        

        private Visibility _navigteNextVisibility;
        private string _navigteNextLabel;
        private Visibility _navigteBackVisibility;
        private string _navigteBackLabel;

        private bool _isBusy;
        /// <summary>
        /// The navigation buttons start collapsed. Each page shows them and assigns their actions
        /// for its current step.
        /// </summary>
        public PageViewModel()
        {
            _windowManager = IoC.Get<IWindowManager>();
            _notifier = IoC.Get<Notifier>();
           
            DisplayName = "Заголовок страницы";            

            NavigteNextLabel = "Далее";
            NavigteBackLabel = "Назад";

            NavigteBackVisibility = Visibility.Collapsed;
            NavigteNextVisibility = Visibility.Collapsed;
        }

        public System.Action NavigteNextAction
        {
            get
            {
                return _navigteNextAction;
            }
            set
            {
                // Every change also re-raises CanNavigteNext, which is true only while an action
                // is set. Under Caliburn.Micro's Can-prefix convention it guards NavigteNext.
                if(_navigteNextAction != value)
                {
                    _navigteNextAction = value;
                    NotifyOfPropertyChange(() => NavigteNextAction);
                    NotifyOfPropertyChange(() => CanNavigteNext);
                }
            }
        }

        public System.Action NavigteBackAction
        {
            get
            {
                return _navigteBackAction;
            }
            set
            {
                // Every change also re-raises CanNavigteBack, which is true only while an action
                // is set.
                if (_navigteBackAction != value)
                {
                    _navigteBackAction = value;
                    NotifyOfPropertyChange(() => NavigteBackAction);
                    NotifyOfPropertyChange(() => CanNavigteBack);
                }
            }
        }

        public Visibility NavigteNextVisibility
        {
            get
            {
                return _navigteNextVisibility;
            }
            set
            {
                if (_navigteNextVisibility != value)
                {
                    _navigteNextVisibility = value;
                    NotifyOfPropertyChange(() => NavigteNextVisibility);                    
                }
            }
        }

        public string NavigteNextLabel
        {
            get
            {
                return _navigteNextLabel;
            }
            set
            {
                if (_navigteNextLabel != value)
                {
                    _navigteNextLabel = value;
                    NotifyOfPropertyChange(() => NavigteNextLabel);
                }
            }
        }

        public Visibility NavigteBackVisibility
        {
            get
            {
                return _navigteBackVisibility;
            }
            set
            {
                if (_navigteBackVisibility != value)
                {
                    _navigteBackVisibility = value;
                    NotifyOfPropertyChange(() => NavigteBackVisibility);                    
                }
            }
        }

        public string NavigteBackLabel
        {
            get
            {
                return _navigteBackLabel;
            }
            set
            {
                if (_navigteBackLabel != value)
                {
                    _navigteBackLabel = value;
                    NotifyOfPropertyChange(() => NavigteBackLabel);
                }
            }
        }        

        public bool CanNavigteNext
        {
            get
            {
                return NavigteNextAction != null;
            }
        }

        public bool CanNavigteBack
        {
            get
            {
                return NavigteBackAction != null;
            }
        }

        /// <summary>
        /// Does nothing when no action is set.
        /// </summary>
        public void NavigteNext()
        {
            NavigteNextAction?.Invoke();
        }

        public void NavigteBack()
        {
            NavigteBackAction?.Invoke();
        }

        public bool IsContentEnabled
        {
            get
            {
                return !IsBusy;
            }
        }

        /// <summary>
        /// Every change also notifies BusyVisibility and IsContentEnabled, which both derive from
        /// it, so they switch together.
        /// </summary>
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
                    NotifyOfPropertyChange(() => BusyVisibility);

                    NotifyOfPropertyChange(() => IsContentEnabled);
                }
            }
        }

        public Visibility BusyVisibility
        {
            get
            {
                // Hidden rather than Collapsed, so the indicator keeps its layout space.
                return _isBusy ? Visibility.Visible : Visibility.Hidden;
            }
        }

        //
        // Показываем ошибки/сообщения об успехе
        //
        public void ShowErrorMessage(Exception e)
        {
            // Adds the inner message on a new line, e.g. "Request failed\nTimeout". For a
            // name-resolution failure only the outer message is shown.
            string message = e.Message;
            if (e.InnerException != null)
            {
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
