using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для PageView.xaml
    /// </summary>
    public partial class PageView : UserControl
    {
        /// <summary>
        /// Named elements bind by Caliburn convention to same-named page view model members.
        /// </summary>
        public PageView()
        {
            InitializeComponent();
        }
    }
}
