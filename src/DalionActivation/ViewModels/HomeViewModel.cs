/*
 * Start screen that sets the window title and exposes a fixed, read-only introductory message for
 * its view.
 */
using Caliburn.Micro;

namespace Caldato.DalionActivation.ViewModels
{
    public class HomeViewModel : Screen
    {
        public HomeViewModel()
        {
            DisplayName = "Утилита лицензирования";
        }

        public string Message { get; } = "Утилита предназначена для активации лицензий ПО ДАЛИОН и переноса программных ключей между компьютерами.\n\nДля продолжения выберите необходимый пункт меню.";
    }
}
