namespace Caldato.Sentinel
{
    public enum KeyType
    {
        Hardware,                           //Аппаратный ключ
        Software,                           //Программный ключ        
        SoftwareAdminMode,                  //Программный ключ в режиме администрирования лицензий
        SoftwareUserMode,                   //Программный ключ в пользовательском режиме (посредством Sentinel LDK End-UserRuntime)
        Unknown,                            //Неизвествный тип
    };

    public enum RegistrationRequireds
    {
        /// <summary>
        /// Members take implicit values 0, 1, 2 as the comments state, so reordering or inserting
        /// changes them.
        /// </summary>
        NotRequired,    //Не требуется (0)
        Desired,        //Желательно (1)
        Mandatory       //Обязательно (2)
    };
}
