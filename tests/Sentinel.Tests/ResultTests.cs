/*
 * Checks the text of a failed Result: the Ошибка: prefix, then each error's description in order,
 * joined by newlines.
 */
using Caldato.Sentinel;
using Xunit;

namespace Caldato.Sentinel.Tests
{
    public class ResultTests
    {
        [Fact]
        public void FailedResultTextListsEveryErrorAfterThePrefix()
        {
            var result = Result.Failed(
                new Error { Code = "A", Description = "первая" },
                new Error { Code = "B", Description = "вторая" });

            // The codes A and B do not appear in the text; only the descriptions do.
            Assert.Equal("Ошибка: первая\nвторая", result.ToString());
        }
    }
}
