/*
 * Kinds of licence key that LmService.FindKeysAsync can report: one hardware kind, three software
 * modes, and Unknown for anything it does not recognise.
 */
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
}
