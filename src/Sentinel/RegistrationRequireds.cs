namespace Caldato.Sentinel
{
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
