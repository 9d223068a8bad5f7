using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для SelectKeyView.xaml
    /// </summary>
    public partial class SelectKeyView : UserControl
    {
        /// <summary>
        /// TabItems binds its selection to SelectedTabItem and Keys to SelectedKey by Caliburn.Micro's
        /// naming convention.
        /// </summary>
        public SelectKeyView()
        {
            InitializeComponent();
        }
    }
}
