/*
 * Page that updates a chosen key through a server. UpdateKeyAsync reads the key's C2V from the
 * license manager and sends it to the EMS proxy. It then applies the V2C that comes back and sends
 * a fresh C2V as confirmation. Both services are resolved through Caliburn.Micro IoC, and
 * GetKeysAsync fills the key list, which includes the hardware tab.
 */
using Caliburn.Micro;
using Caldato.Sentinel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Caldato.DalionActivation.ViewModels
{
    public class UpdatePageViewModel : PageViewModel
    {
        private LmService _lmService;
        private EmsProxyService _emsProxyService;

        public UpdatePageViewModel()
        {
            DisplayName = "Обновление ключа";
            _lmService = IoC.Get<LmService>();
            _emsProxyService = IoC.Get<EmsProxyService>();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            
            ShowSelectKeys();
        }
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }
        
        private void ShowSelectKeys()
        {
            NavigateBackLabel = "Назад";
            // Back is hidden, and only Next, labelled for updating, is offered.
            NavigateBackVisibility = System.Windows.Visibility.Hidden;
            NavigateNextLabel = "Обновить";
            NavigateNextVisibility = System.Windows.Visibility.Visible;
            NavigateNextAction = () =>
            {
                UpdateKeyAsync();
            };
            var view = new SelectKeyViewModel(GetKeysAsync,
                    addNewSoftwareKey: false,
                    showHardwareKeys: true)
            {
                HelpMessage = "Для обновления ключа выберите его и нажмите кнопку «Обновить»."
            };
            ActivateItem(view);
        }
        private async void UpdateKeyAsync()
        {
            IsBusy = true;
            try
            {
                // выбранный ключ
                var key = (ActiveItem as SelectKeyViewModel).SelectedKey;
                if (key == null)
                {
                    throw new Exception("Выберете ключ из списка.");
                }
                var realKey = key.Key;

                Result result = Result.Success;
                // данные о ключе
                result = await _lmService.GetC2VAsync(realKey.Number);
                EnsureResult(result);
                var c2v = (result as LmC2VResult).C2V;

                // проверяем, есть ли обновления
                result = await _emsProxyService.Update(c2v);
                // A failed result whose first error code is NoUpdates is not treated as an error,
                // and an info message is shown instead.
                if (!result.Succeeded &&
                    result.Errors.FirstOrDefault().Code == "NoUpdates")
                {
                    ShowInfoMessage("Нет доступных обновлений для ключа.");
                    // Cleared here because the return skips the reset at the end.
                    IsBusy = false;
                    return;
                }
                EnsureResult(result);
                var v2c = (result as EmsProxyActivationResult).V2C;
                // The key is replaced by the one the server returns, so the confirmation and the
                // final message use its number.
                realKey = (result as EmsProxyActivationResult).Key;

                // применяем обновление в сенсинеле
                result = await _lmService.UpdateAsync(v2c);
                // The V2C is applied locally, and only after this succeeds is a new C2V read for
                // the confirmation.
                EnsureResult(result);

                // отправляем на сервер подтверждение об установке обновлений
                result = await _lmService.GetC2VAsync(realKey.Number);
                EnsureResult(result);
                c2v = (result as LmC2VResult).C2V;
                result = await _emsProxyService.Update(c2v);

                ShowSuccessMessage(string.Format("Обновление ключа {0} успешно завершено",
                    realKey.Number));
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            IsBusy = false;
        }
        /// <summary>
        /// On failure it shows the error and gives the picker an empty list, and IsBusy is cleared
        /// either way.
        /// </summary>
        private async Task<IList<Key>> GetKeysAsync()
        {
            IsBusy = true;
            IList<Key> keys;
            try
            {
                // получаем список ключей
                var findKeysResult = await _lmService.FindKeysAsync();
                EnsureResult(findKeysResult);
                keys = findKeysResult.Keys;
            }
            catch (Exception ex)
            {
                keys = new List<Key>();
                ShowErrorMessage(ex);
            }
            IsBusy = false;
            return keys;
        }
        /// <summary>
        /// Turns a failed result into an exception whose message is the result's text, for the
        /// caller's catch to show.
        /// </summary>
        private void EnsureResult(Result result)
        {
            if(!result.Succeeded)
            {
                throw new Exception(result.ToString());
            }
        }
    }
}
