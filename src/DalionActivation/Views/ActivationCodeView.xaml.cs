using System.Windows;
using System.Windows.Controls;

namespace Caldato.DalionActivation.Views
{
    /// <summary>
    /// Логика взаимодействия для ActivationCodeView.xaml
    /// </summary>
    public partial class ActivationCodeView : UserControl
    {
        /// <summary>
        /// The text boxes are bound by name with Caliburn.Micro's default binding, which turns on
        /// ValidatesOnDataErrors for the IDataErrorInfo model that Validate() relies on.
        /// </summary>
        public ActivationCodeView()
        {
            InitializeComponent();
        }
    }
}
