/*
 * Code-behind for the main window, a MahApps Metro window, whose constructor only loads the XAML
 * markup.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : MetroWindow
    {
        public MainWindowView()
        {
            InitializeComponent();
        }
    }
}
