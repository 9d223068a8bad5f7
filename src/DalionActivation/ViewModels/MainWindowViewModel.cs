/*
 * Top-level conductor, exported through MEF, that owns all pages and keeps exactly one active at a
 * time. The constructor fills Items in a fixed order, and activation opens the last item.
 */
using System.Windows;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using Caldato.Sentinel;

using System.Collections.Generic;

namespace Caldato.DalionActivation.ViewModels
{
    /// <summary>
    /// Главное окно 
    /// </summary>
    [Export]
    public class MainWindowViewModel : Conductor<PageViewModel>.Collection.OneActive
    {
        public MainWindowViewModel()
        {
            DisplayName = "Утилита лицензирования Далион";

            Items.AddRange(new List<PageViewModel>()
            {                                              
                new OnlineActivationPageViewModel(),
                new RehostPageViewModel(),
                new UpdatePageViewModel(),
                new OfflineActivationPageViewModel(),
                new AboutPageViewModel(),

                new HomePageViewModel(),
            });

        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // The last item is the HomePageViewModel, so the window opens on the home page. Adding
            // pages after it would change the start page.
            ActivateItem(Items[Items.Count - 1]);
        }
    }
}
