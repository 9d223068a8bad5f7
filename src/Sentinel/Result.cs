/*
 * Carries success or failure with a list of Error values, and defines the VendorCode base used by
 * the vendor-code classes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Caldato.Sentinel
{
    public class Result
    {
        /// <summary>
        /// This is one shared instance, so every Result.Success is the same object and its error
        /// list must stay empty.
        /// </summary>
        private static readonly Result _success = new Result() { Succeeded = true };

        protected List<Error> _errors = new List<Error>();

        public bool Succeeded { get; protected set; }

        public IEnumerable<Error> Errors => _errors;

        public static Result Success => _success;

        public static Result Failed(params Error[] errors)
        {
            var result = new Result() { Succeeded = false };

            if (errors != null)
            {
                result._errors.AddRange(errors);
            }

            return result;
        }

        public override string ToString()
        {
            if (!Succeeded)
            {
                // Joins descriptions with newlines after the prefix, so errors "a" and "b" give
                // the prefix then "a\nb". A failure with no errors yields only the prefix.
                return $"Ошибка: {string.Join("\n", Errors.Select(x => x.Description).ToList())}";
            }

            return "Успешно";
        }
    }

    public class VendorCode
    {
        public VendorCode(string code) => Code = code;

        public string Code { get; private set; }
    }
}
