/*
 * Builds the Error values EmsService returns, and overriding either virtual method changes their
 * codes or text.
 */
namespace Caldato.Sentinel
{
    public class EmsErrorDescriber
    {
        public virtual Error DefaultError() => new Error { Code = "DefaultError", Description = "Неизвестная ошибка" };

        public virtual Error EmsError(string message) => new Error { Code = "EmsError", Description = message };
    }
}
