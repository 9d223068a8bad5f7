/*
 * Wraps a key model as display text. DisplayName joins the number and the type label, so a
 * hardware key numbered 123 reads as 123 followed by the hardware label in brackets.
 */
using Caldato.Sentinel;
using System;

namespace Caldato.DalionActivation.ViewModels
{
    public class KeyViewModel
    {
        public Key Key { get; private set; }
        public KeyViewModel(Key model)
        {
            Key = model;
        }
        public string Number
        {
            get
            {
                // A number of zero is shown as the new software key label instead of 0.
                if (Key.Number == 0)
                {
                    return "Новый программный ключ";
                }
                return Key.Number.ToString();
            }
        }
        public string Type
        {
            get
            {
                switch (Key.Type)
                {
                    case KeyType.Hardware:
                        return "Аппаратный";
                    case KeyType.Software:
                        return "Программный";
                    case KeyType.SoftwareAdminMode:
                        return "Программный (Режим администратора)";
                    case KeyType.SoftwareUserMode:
                        return "Программный (Режим пользователя)";
                    // Any other enum value gets the unknown-type label instead of throwing.
                    default:
                        return "Неизвестный тип ключа";
                }
            }
        }
        public string DisplayName
        {
            get
            {
                return string.Format("{0} ({1})", Number, Type);
            }
        }
    }
}
