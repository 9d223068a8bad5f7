/*
 * Holds the product number and activation key that the user types, and reports their errors
 * through IDataErrorInfo. Checks run only inside Validate, which sets a flag and raises change
 * notices so that a bound view reads the indexer again. At any other time the indexer returns an
 * empty string. The number must parse as an unsigned 64-bit value with no spaces, and the key must
 * parse as a GUID.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel;
using System.Linq;

namespace Caldato.DalionActivation.ViewModels
{
    public class ActivationCodeViewModel : ViewAware, IDataErrorInfo
    {
        private string _productNumber;
        private string _activationKey;
        private bool _validate;
        /// <summary>
        /// Last result stored by the indexer, which Validate reads right after a notice to decide
        /// whether to go on.
        /// </summary>
        private string _error = string.Empty;
        public ActivationCodeViewModel()
        {
            ProductNumber = null;
            ActivationKey = null;
        }
        public string ProductNumber
        {
            get
            {
                return _productNumber;
            }
            set
            {
                if (_productNumber != value)
                {
                    _productNumber = value;
                    NotifyOfPropertyChange(() => ProductNumber);
                }
            }
        }
        public string ActivationKey
        {
            get
            {
                return _activationKey;
            }
            set
            {
                if (_activationKey != value)
                {
                    _activationKey = value;
                    NotifyOfPropertyChange(() => ActivationKey);
                }
            }
        }
        public string this[string propertyName]
        {
            get
            {
                // Reset on every read, so a field that is now valid clears the error left by an
                // earlier check.
                _error = string.Empty;
                if (_validate)
                {
                    switch (propertyName)
                    {
                        case "ProductNumber":
                            _error = ValidateProductNumber();
                            break;
                        case "ActivationKey":
                            _error = ValidateActivationKey();
                            break;

                    }
                }
                return _error;
            }
        }
        public string Error
        {
            get
            {
                return _error;
            }
        }
        public void Validate()
        {
            _validate = true;
            NotifyOfPropertyChange(() => ProductNumber);
            // Stops at the first bad field so that only one error is shown, and the key is checked
            // only after the number passes. The flag is cleared on both paths.
            if (_error != string.Empty)
            {
                _validate = false;
                return;
            }
            NotifyOfPropertyChange(() => ActivationKey);
            _validate = false;
        }
        private string ValidateProductNumber()
        {
            // Null, empty and a value of six spaces all count as not entered.
            if (ProductNumber == null || ProductNumber == string.Empty || ProductNumber == "      ")
            {
                return "Не указан номер программного продукта";
            }
            ulong productNumber;
            // Spaces are rejected outright, and the parse then rejects letters, signs and values
            // above the 64-bit limit. So 12345678 passes, while 1234 678 and -1 fail.
            if (ProductNumber.Contains(" ") ||
                !ulong.TryParse(ProductNumber, out productNumber))
            {
                return "Неверный номер программного продукта\nНомер должен содержать 8 цифр";
            }
            return string.Empty;

        }
        private string ValidateActivationKey()
        {
            // A blank made of spaces laid out in GUID groups also counts as not entered.
            if (ActivationKey == null || ActivationKey == string.Empty || ActivationKey == "        -    -    -    -            ")
            {
                return "Не указан код активации";
            }
            Guid activationKey;
            if (!Guid.TryParse(ActivationKey, out activationKey))
            {
                return "Неверный код активации!\nКод активации должен содержать цифры и буквы латинского алфавита.";
            }
            return string.Empty;
        }

    }
}
