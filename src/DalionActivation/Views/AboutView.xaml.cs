using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Each TextBlock is bound by name to the same-named AboutViewModel member. A click on the
        /// address calls LinkClick with its text.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
