/*
 * Internal exception that carries a message and, optionally, an inner exception, with no other
 * data.
 */
using System;

namespace Dratanor.ConnectionManager.Wpf.Exceptions
{
	internal class FingerprintMismatchException : Exception
	{
		public FingerprintMismatchException(string message) : base(message) { }

		public FingerprintMismatchException(string message, System.Exception exception) : base(message, exception) { }
	}
}
