/*
 * Defines the exception type for AVBlocks code, which falls back to a fixed message when none is
 * given.
 */
using System;

namespace Zendedex.Video.AVBlocks.Common
{
    public class AvBlocksException : Exception
    {
        public AvBlocksException() : base("AVBlocks Exception")
        {
        }

        public AvBlocksException(string message) : base(message)
        {
        }

        public AvBlocksException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
