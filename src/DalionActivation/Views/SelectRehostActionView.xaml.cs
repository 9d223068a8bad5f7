/*
 * Code-behind for the rehost action view, whose constructor only loads the matching XAML markup
 * and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для SelectRehostActionView.xaml
    /// </summary>
    public partial class SelectRehostActionView : UserControl
    {
        public SelectRehostActionView()
        {
            InitializeComponent();
        }
    }
}
