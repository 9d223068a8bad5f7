/*
 * Key picker shown inside a page, holding the tab names and the keys for the selected tab, which
 * come from a callback the page passes in. When the view is ready, keys are fetched once to choose
 * the first tab. Each tab change then reloads the keys through RefreshKeysAsync, which filters
 * them by tab, sorts them by number and selects a lone entry.
 */
using Caliburn.Micro;
using Caldato.Sentinel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Caldato.DalionActivation.ViewModels
{
    public class SelectKeyViewModel : ViewAware
    {
        private Func<Task<IList<Key>>> _getKeys;
        /// <summary>
        /// When true, a new software key entry is appended to the software tab on each refresh.
        /// </summary>
        private bool _addNewSoftwareKey;
        private string _helpMessage;
        private string _selectedTabItem;
        private KeyViewModel _selectedKey;

        public IObservableCollection<string> TabItems { get; } = new BindableCollection<string>();
        public IObservableCollection<KeyViewModel> Keys { get; } = new BindableCollection<KeyViewModel>();

        public SelectKeyViewModel(Func<Task<IList<Key>>> getKeys,
            bool addNewSoftwareKey,
            bool showHardwareKeys)
        {
            _getKeys = getKeys;
            _addNewSoftwareKey = addNewSoftwareKey;
            // The software tab always exists and comes first. The hardware tab is added only on
            // request, so looking up a tab by name may find nothing.
            TabItems.Add("Программные ключи");
            if (showHardwareKeys)
            {
                TabItems.Add("Аппаратные ключи");
            }
        }
        public string HelpMessage
        {
            get
            {
                return _helpMessage;
            }
            set
            {
                if(_helpMessage != value)
                {
                    _helpMessage = value;
                    NotifyOfPropertyChange(() => HelpMessage);
                }
            }
        }
        public string SelectedTabItem
        {
            get
            {
                return _selectedTabItem;
            }
            set
            {
                if(_selectedTabItem != value)
                {
                    _selectedTabItem = value;
                    NotifyOfPropertyChange(() => SelectedTabItem);
                    // Only a real change reloads; setting the same tab again keeps the current
                    // list and selection.
                    RefreshKeysAsync();
                }
            }
        }
        public KeyViewModel SelectedKey
        {
            get
            {
                return _selectedKey;
            }
            set
            {
                if(_selectedKey != value)
                {
                    _selectedKey = value;
                    NotifyOfPropertyChange(() => SelectedKey);
                }
            }
        }
        protected override async void OnViewReady(object view)
        {
            base.OnViewReady(view);

            // открываем таб аппаратных ключей, если у пользователя есть хотя бы один аппаратный ключ
            var keys = await _getKeys();
            // These keys serve only to choose the tab, because the refresh started by the
            // assignment below fetches them again.
            var hasHardwareKeys = keys.FirstOrDefault(k => k.Type == KeyType.Hardware) != null;
            var tab = TabItems.FirstOrDefault(t => t == "Аппаратные ключи");
            if (hasHardwareKeys && tab != null)
            {
                SelectedTabItem = tab;
            }
            else
            {
                // With no hardware keys or no hardware tab, the first tab, which is software, is
                // chosen.
                SelectedTabItem = TabItems.FirstOrDefault();
            }
        }
        public async void RefreshKeysAsync()
        {
            // Emptying the list before the await keeps the old tab's keys from showing while the
            // new ones load.
            Keys.Clear();

            SelectedKey = null;
            var keys = (await _getKeys()).OrderBy(f => f.Number).ToList();

            // A reload that overlapped this one may have filled the list and chosen a key
            // meanwhile; both are reset again so that only this reload's keys are shown.
            Keys.Clear();
            SelectedKey = null;

            // отображаем аппаратные ключи
            if (SelectedTabItem == "Аппаратные ключи")
            {
                // The hardware tab shows only Hardware keys, and every other type, unknown ones
                // included, goes to the software tab.
                Keys.AddRange(keys.Where(k => k.Type == KeyType.Hardware).Select(k => new KeyViewModel(k)));
            }
            // отображаем программные ключи
            else
            {
                // добавляем новый программный ключ если указано отображать
                if (_addNewSoftwareKey)
                {
                    // Added after sorting, so the new key entry is always last.
                    keys.Add(Key.NewSoftwareKey());
                }

                // отображаем все программные ключи
                Keys.AddRange(keys.Where(k => k.Type != KeyType.Hardware).Select(k => new KeyViewModel(k)));
            }

            // если ключ в списке один - предварительно его выбираем
            if (Keys.Count == 1)
            {
                // A lone entry, such as the new key by itself, is preselected so the user can go
                // on without clicking it.
                SelectedKey = Keys.First();
            }
        }

    }
}
