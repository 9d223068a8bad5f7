/*
 * Wizard page that moves a license between computers by exchanging files. It starts on an action
 * screen with three callbacks. One saves this computer's host id to an .id file. One picks a
 * software key and turns a target's .id file into an .h2h transfer file. One applies an .h2h file
 * received here. Each step sets the shared Back and Next buttons and then activates its child
 * screen. Service results go through EnsureResult, whose exception is shown by the step's catch,
 * and IsBusy is raised for the length of each step.
 */
using Caliburn.Micro;
using Caldato.Sentinel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Caldato.DalionActivation.ViewModels
{
    public class RehostPageViewModel : PageViewModel
    {
        private LmService _lmService;

        public RehostPageViewModel()
        {
            DisplayName = "Перенос лицензии";
            // Resolved through the Caliburn.Micro IoC locator when the page is built.
            _lmService = IoC.Get<LmService>();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Показываем страницу выбора действия
            ShowSelectRehostAction();
        }
        private void ShowSelectRehostAction()
        {
            NavigateBackLabel = "Назад";
            NavigateBackVisibility = Visibility.Hidden;
            NavigateBackAction = () =>
            {
                ShowSelectRehostAction();
            };
            NavigateNextLabel = "Далее";
            NavigateNextVisibility = Visibility.Hidden;
            NavigateNextAction = () =>
            {
                CreateH2H();
            };
            // The second button opens the key list and does not create a file at once; the file is
            // made by Next on that list.
            ActivateItem(new SelectRehostActionViewModel(
                createId : CreateId,
                createH2H : ShowSelectKeys,
                applyH2H : ApplyH2H));
        }
        /// <summary>
        /// Runs as async void from a button callback, so the catch keeps failures from escaping and
        /// lets IsBusy be cleared at the end.
        /// </summary>
        private async void CreateId()
        {
            IsBusy = true;
            try
            {
                var result = await _lmService.GetHostIdAsync();
                // Throws on a failed result, so the file below is written only after success.
                EnsureResult(result);
                // формируем файл запроса
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                {
                    FileName = string.Format("{0}.id", result.HostName),
                    Filter = "ID файл (*.ID)|*.ID",
                    AddExtension = true,
                    DefaultExt = "ID"
                };
                // The suggested name is the host name plus .id. Cancelling the dialog writes
                // nothing and shows no message.
                var showResult = saveFileDialog.ShowDialog();
                if (showResult == true)
                {
                    File.WriteAllText(saveFileDialog.FileName, result.HostId);
                    ShowSuccessMessage(string.Format("ID файл сформирован: {0}", saveFileDialog.FileName));
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            IsBusy = false;
        }
        private void ShowSelectKeys()
        {
            NavigateBackLabel = "Назад";
            NavigateBackVisibility = Visibility.Visible;
            NavigateBackAction = () =>
            {
                ShowSelectRehostAction();
            };
            NavigateNextLabel = "Создать файл";
            NavigateNextVisibility = Visibility.Visible;
            NavigateNextAction = () =>
            {
                CreateH2H();
            };
            // Hardware keys are hidden and no new-key entry is offered, so only existing software
            // keys can be moved.
            var view = new SelectKeyViewModel(GetKeysAsync,
                    addNewSoftwareKey: false,
                    showHardwareKeys: false)
            {
                HelpMessage = "Выберите ключ для переноса."
            };
            ActivateItem(view);
        }
        private async void CreateH2H()
        {
            IsBusy = true;
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = "ID файл (*.ID)|*.ID",
                    AddExtension = true,
                    DefaultExt = "ID"
                };
                // The selection is checked before any dialog opens. With no key chosen, the thrown
                // message is shown as the error.
                var key = (ActiveItem as SelectKeyViewModel).SelectedKey;
                if (key == null)
                {
                    throw new Exception("Выберете ключ из списка.");
                }

                var showResult = openFileDialog.ShowDialog();
                if (showResult == true)
                {
                    var id = File.ReadAllText(openFileDialog.FileName);

                    // создаем файл переноса
                    var realKey = key.Key;

                    // The name is the key number, or newkey for a new key, followed by the local
                    // time, for example 123-yyyyMMddHHmmss.h2h.
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                    {
                        FileName = string.Format("{0}-{1}.h2h",
                        realKey.IsNewKey() ? "newkey" : realKey.Number.ToString(),
                        DateTime.Now.ToString("yyyyMMddHHmmss")),
                        Filter = "H2H файл (*.H2H)|*.H2H",
                        AddExtension = true,
                        DefaultExt = "H2H"
                    };
                    showResult = saveFileDialog.ShowDialog();
                    if (showResult == true)
                    {
                        // The service is called only after both dialogs are confirmed, so
                        // cancelling either one requests nothing.
                        var result = await _lmService.GetH2HAsync(id, realKey.Number);
                        EnsureResult(result);
                        File.WriteAllText(saveFileDialog.FileName, result.H2H);
                        ShowSuccessMessage(string.Format("Файл переноса сформирован: {0}.", saveFileDialog.FileName));
                        // After success the wizard returns to the action screen.
                        ShowSelectRehostAction();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            IsBusy = false;
        }
        private async void ApplyH2H()
        {
            IsBusy = true;
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = "H2H файл (*.H2H)|*.H2H",
                    AddExtension = true,
                    DefaultExt = "H2H"
                };
                var showResult = openFileDialog.ShowDialog();
                if (showResult == true)
                {
                    // The file text goes to the same UpdateAsync call that the update page uses
                    // for V2C data.
                    var h2h = File.ReadAllText(openFileDialog.FileName);

                    // применяем файл переноса
                    var result = await _lmService.UpdateAsync(h2h);
                    EnsureResult(result);

                    ShowSuccessMessage("Перенос лицензии выполнен успешно.");
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            IsBusy = false;
        }
        /// <summary>
        /// Key source for the key list. On any failure it shows the error and returns an empty
        /// list, so the list stays empty.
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
        /// The exception message is the result's ToString text, which is what the user sees.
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
