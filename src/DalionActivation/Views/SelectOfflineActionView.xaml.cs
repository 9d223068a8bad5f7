/*
 * Code-behind for the offline action view, whose constructor only loads the matching XAML markup
 * and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для SelectOfflineActionView.xaml
    /// </summary>
    public partial class SelectOfflineActionView : UserControl
    {
        public SelectOfflineActionView()
        {
            InitializeComponent();
        }
    }
}
