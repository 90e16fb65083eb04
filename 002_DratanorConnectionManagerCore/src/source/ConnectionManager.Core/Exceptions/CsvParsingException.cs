/*
 * Exception raised when CSV input cannot be parsed, with a fixed message.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.Core.Exceptions
{
    public class CsvParsingException : ConnectionManagerException
    {
        public CsvParsingException() : base("Unable to parse CSV File") { }
    }
}
