/*
 * Home page that creates a new HomeViewModel and makes it its active child on every activation;
 * its DisplayName is set to null.
 */
using Caldato.Sentinel;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Caldato.DalionActivation.ViewModels
{
    /// <summary>
    /// Домашняя страница
    /// </summary>
    public class HomePageViewModel : PageViewModel
    {        
        public HomePageViewModel()
        {
            DisplayName = null;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            ActivateItem(new HomeViewModel());
        }
    }
}
