/*
 * Pairs a short error code with a readable description for Result failures.
 */
namespace Caldato.Sentinel
{
    public class Error
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
