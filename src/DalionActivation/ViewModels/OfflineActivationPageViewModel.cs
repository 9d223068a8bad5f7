/*
 * Drives the offline license flow through child screens. Activation shows a choice screen that
 * receives two callbacks. One leads to key selection, where Next writes a C2V request file for the
 * chosen key; the other picks a V2C file and applies it to a key through LmService. Each step sets
 * the shared navigation buttons of PageViewModel before activating its child. The async handlers
 * set IsBusy around their work and report errors as toasts instead of throwing.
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
    /// Запись лицензии в ключ при отсутсвии интернет-подключения
    /// </summary>
    public class OfflineActivationPageViewModel : PageViewModel
    {
        /// <summary>
        /// Resolved once from the IoC container in the constructor.
        /// </summary>
        private LmService _lmService;

        public OfflineActivationPageViewModel()
        {
            DisplayName = "Сервисные возможности";

            _lmService = IoC.Get<LmService>();
        }

        protected override void OnActivate()
        {
            base.OnActivate();              

            ShowSelectOfflineAction();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }

        private void ShowSelectOfflineAction()
        {
            // The first step hides both navigation buttons. The choice screen gets the next steps
            // as the ShowSelectKeys and ApplyV2C callbacks.
            NavigateBackVisibility = Visibility.Hidden;
            NavigateNextVisibility = Visibility.Hidden;

            var child = new SelectOfflineActionViewModel(ShowSelectKeys, ApplyV2C);
            ActivateItem(child);
        }        

        private void ShowSelectKeys()
        {
            NavigateBackLabel = "Назад";
            NavigateBackVisibility = Visibility.Visible;
            // Back returns to the choice screen, which hides both buttons again.
            NavigateBackAction = () => {
                ShowSelectOfflineAction();
            };            

            NavigateNextLabel = "Создать C2V файл";
            NavigateNextVisibility = Visibility.Visible;
            NavigateNextAction = () => {
                CreateC2V();
            };

            // Keys are loaded through GetKeysAsync, which yields an empty list on failure.
            ActivateItem(new SelectKeyViewModel(GetKeysAsync, true, true));
        }

        /// <summary>
        /// This is async void, so every failure has to be caught inside. The catch shows it as a
        /// toast, and IsBusy is cleared after it whether the work succeeded or failed.
        /// </summary>
        private async void CreateC2V()
        {
            IsBusy = true;

            try
            {              
                // This cast holds only while SelectKeyViewModel is the active child.
                // ShowSelectKeys sets that up before it assigns this action.
                KeyViewModel selectedKey = (ActiveItem as SelectKeyViewModel).SelectedKey;
                // Throws into the catch below so that the prompt appears as an error toast.
                if (selectedKey == null)
                {
                    throw new Exception("Выберете ключ из списка");
                }                              

                Key key = selectedKey.Key;

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // For key 12345 the name is "12345-" plus a yyyyMMddHHmmss stamp (24-hour clock)
                // plus ".c2v".
                dlg.FileName = string.Format("{0}-{1}.c2v", (key.IsNewKey() ? "newkey" : key.Number.ToString()), DateTime.Now.ToString("yyyyMMddHHmmss"));
                dlg.Filter = "C2V файл (*.C2V)|*.C2V";
                dlg.AddExtension = true;
                dlg.DefaultExt = "C2V";

                // Cancelling the dialog leaves the page as it is and only clears IsBusy.
                if (dlg.ShowDialog() == true)
                {
                    string c2v = "";
                    Result result = Result.Success;

                    // A new key has no number yet, so the device fingerprint is written instead of
                    // a key C2V. In that case the file name starts with "newkey".
                    if (key.IsNewKey())
                    {
                        result = await _lmService.GetFingerprintAsync();
                        EnsureResult(result);

                        c2v = (result as LmFingerprintResult).Fingerprint;
                    }
                    else
                    { 
                        result = await _lmService.GetC2VAsync(key.Number);
                        EnsureResult(result);

                        c2v = (result as LmC2VResult).C2V;
                    }

                    System.IO.File.WriteAllText(dlg.FileName, c2v);

                    ShowSuccessMessage(string.Format("C2V запрос сформирован: {0}", dlg.FileName));

                    // Возвращаемся к началу операции
                    ShowSelectOfflineAction();
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e);
            }

            IsBusy = false;
        }
        /// <summary>
        /// Reads the chosen V2C file as text and applies it through LmService.UpdateAsync. It does
        /// not change the active child, so the page stays where it was.
        /// </summary>
        public async void ApplyV2C() 
        {
            IsBusy = true;

            try
            {            
                
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = "V2C файл (*.V2C)|*.V2C";
                dlg.AddExtension = true;                
                dlg.DefaultExt = "V2C";

                if (dlg.ShowDialog() == true)
                {
                    string v2c = System.IO.File.ReadAllText(dlg.FileName);
                    Result result = await _lmService.UpdateAsync(v2c);
                    EnsureResult(result);

                    ShowSuccessMessage("Активация ключа успешно завершена");
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage(e);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Feeds the key list screen. On any failure it shows the error and returns an empty list,
        /// so the list screen receives a list object rather than an exception.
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
        /// Turns a failed Result into an exception whose message is the result's ToString. That way
        /// the callers' single catch handles service failures and local errors alike.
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
