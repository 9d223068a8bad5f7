using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Message and DisplayName are bound by Caliburn.Micro naming convention.
        /// </summary>
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
