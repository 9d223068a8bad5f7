using System.Windows;

namespace Caldato.DalionActivation
{
    /// <summary>
    /// Логика взаимодействия для App.xaml. There is no StartupUri: the AppBootstrapper in the
    /// resources shows the main window.
    /// </summary>
    public partial class App : Application
    {
    }
}
