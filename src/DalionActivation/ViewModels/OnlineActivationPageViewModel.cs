/*
 * Runs online activation as a two-step wizard: an activation code form, then key selection, where
 * Next performs the activation. The product number and activation code are kept in fields between
 * steps so that Back refills the form. Activation reads the key's C2V, or the device fingerprint
 * for a new key, and sends it with the code to EmsProxyService. The returned V2C is applied
 * through LmService, and the updated C2V is read and sent back with Update. On success the stored
 * codes are cleared and the key list is refreshed.
 */
using Caliburn.Micro;
using Caldato.Sentinel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Caldato.DalionActivation.ViewModels
{
    /// <summary>
    /// Онлайн активация (С интернетом) с проверкой уникальности и обновлением данных на сервере лицензирования
    /// </summary>
    public class OnlineActivationPageViewModel : PageViewModel
    {
        private LmService _lmService;
        private EmsProxyService _emsProxyService;

        /// <summary>
        /// Both fields are null until the first successful form step. They are copied into a fresh
        /// form every time ShowActivationCode runs and reset to empty after a successful
        /// activation.
        /// </summary>
        private string _productNumber;
        private string _activationCode;

        public OnlineActivationPageViewModel()
        {
            DisplayName = "Активация лицензии";

            _lmService = IoC.Get<LmService>();
            _emsProxyService = IoC.Get<EmsProxyService>();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();            
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            ShowActivationCode();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }        

        private void ShowActivationCode()
        {
            NavigateBackVisibility = Visibility.Hidden;
            NavigateNextLabel = "Далее";
            NavigateNextVisibility = Visibility.Visible;
            NavigateNextAction = () =>
            {
                ShowSelectKeys();
            };
            
            // A new form is built each time, prefilled from the stored fields.
            var child = new ActivationCodeViewModel()
            {
                ProductNumber = _productNumber,
                ActivationKey = _activationCode
            };
            
            ActivateItem(child);
        }

        private void ShowSelectKeys()
        {
            // Relies on ActivationCodeViewModel being the active child. ShowActivationCode sets
            // that up before it assigns this method as the Next action.
            var actCode = ActiveItem as ActivationCodeViewModel;
            actCode.Validate();
            // Any Error other than the empty string, null included, keeps the user on the form.
            if (actCode.Error != string.Empty)
            {
                return;
            }

            // The values are stored only after validation passes, so ActivateAsync parses values
            // that have passed the form's checks.
            _productNumber = actCode.ProductNumber;
            _activationCode = actCode.ActivationKey;

           
            NavigateBackLabel = "Назад";
            NavigateBackVisibility = Visibility.Visible;
            NavigateBackAction = () =>
            {
                ShowActivationCode();
            };

            NavigateNextLabel = "Активировать";
            NavigateNextVisibility = Visibility.Visible;
            NavigateNextAction = () =>
            {
                ActivateAsync();
            };

            ActivateItem(new SelectKeyViewModel(GetKeysAsync, true, true)
            {
                HelpMessage = "Выберите ключ, в который будет записана лицензия."
            });
        }

        /// <summary>
        /// This is async void, so every failure ends in the catch and is shown as a toast. That
        /// includes a FormatException from Guid.Parse of the code or ulong.Parse of the product
        /// number.
        /// </summary>
        private async void ActivateAsync()
        {
            IsBusy = true;

            try
            {
                KeyViewModel selectedKey = (ActiveItem as SelectKeyViewModel).SelectedKey;
                if (selectedKey == null)
                {
                    throw new Exception("Выберете ключ из списка");
                }

                string message = "";
                string messageCaption = "";

                
                Key key = selectedKey.Key;
                if (key.IsNewKey())
                {
                    // Новый ключ SL
                    message = "Вы уверены, что хотите создать новый программный ключ и записать в него лицензию?";
                    messageCaption = "Активировать?";
                }
                else
                {
                    messageCaption = "Активировать";
                    switch (key.Type)
                    {
                        case KeyType.Hardware:
                            message = string.Format("Вы уверены, что хотите записать лицензию в аппаратный ключ № {0}?", key.Number);
                            break;
                        case KeyType.Software:
                        case KeyType.SoftwareAdminMode:
                        case KeyType.SoftwareUserMode:
                            message = string.Format("Вы уверены, что хотите записать лицензию в программный ключ № {0}?", key.Number);
                            break;
                    }
                }

                if (MessageBox.Show(message, messageCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    // The early return skips the IsBusy reset at the end of the method, so IsBusy
                    // is cleared here.
                    IsBusy = false;
                    return;
                }

                // The order is: read the key data, activate on the server, apply the V2C, read the
                // updated C2V, then report it with Update. The second C2V read must follow
                // UpdateAsync so that the server receives the key state after the license was
                // written.
                string C2V = "";
                Result result = Result.Success;

                if (key.IsNewKey())
                {                   
                    // Получение данных о ключевом устройстве
                    result = await _lmService.GetFingerprintAsync();
                    EnsureResult(result);

                    C2V = (result as LmFingerprintResult).Fingerprint;
                }
                else
                {
                    // Получение данных о ключевом устройстве
                    result = await _lmService.GetC2VAsync(key.Number);
                    EnsureResult(result);

                    C2V = (result as LmC2VResult).C2V;
                }

                // Отправка данных о устройстве на сервер лицензирования
                result = await _emsProxyService.Activate(new ProductKey(Guid.Parse(_activationCode)), ulong.Parse(_productNumber), C2V);
                EnsureResult(result);

                // The server answer carries both the V2C and the key it targets. key is replaced
                // with that key, so for a new key the later C2V read and the success message use
                // the number from the server.
                var V2C = (result as EmsProxyActivationResult).V2C;
                key = (result as EmsProxyActivationResult).Key;

                result = await _lmService.UpdateAsync(V2C);
                EnsureResult(result);

                result = await _lmService.GetC2VAsync(key.Number);
                EnsureResult(result);

                C2V = (result as LmC2VResult).C2V;

                result = await _emsProxyService.Update(C2V);

                
                ShowSuccessMessage(string.Format("Лицензия записана в ключ № {0}.", key.Number));

                // Clearing the fields makes Back open an empty form for the next activation.
                _activationCode = string.Empty;
                _productNumber = string.Empty;

                (ActiveItem as SelectKeyViewModel).RefreshKeysAsync();
            }            
            catch (Exception e)
            {
                ShowErrorMessage(e);
            }

            IsBusy = false;
        }        

        /// <summary>
        /// Feeds the key list screen. On any failure it shows the error and returns an empty list
        /// instead of throwing.
        /// </summary>
        private async Task<IList<Key>> GetKeysAsync()
        {
            IsBusy = true;

            IList<Key> keys;
            try
            {
                var res = await _lmService.FindKeysAsync();
                EnsureResult(res);

                keys = res.Keys;                
            }
            catch (Exception e)
            {
                keys = new List<Key>();
                ShowErrorMessage(e);
            }
            IsBusy = false;

            return keys;
        }

        /// <summary>
        /// Turns a failed Result into an exception carrying the result's ToString text, which the
        /// caller's catch then shows.
        /// </summary>
        private void EnsureResult(Result result)
        {
            if (!result.Succeeded)
            {
                throw new Exception(result.ToString());
            }
        }
    }
}
