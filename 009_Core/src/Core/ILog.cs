/*
 * Logging contract with info, debug and error-with-exception levels.
 */
using System;

namespace Dratanor.ConnectionManager.WebPasswords.Core
{
    public interface ILog
	{
        void Info(string message);

        void Debug(string message);

        void Error(string message, Exception ex);
    }
}
