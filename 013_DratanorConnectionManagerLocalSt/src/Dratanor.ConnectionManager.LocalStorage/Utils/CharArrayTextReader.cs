using System;
using System.IO;

namespace Dratanor.ConnectionManager.LocalStorage.Utils
{
    /// <summary>
    /// Reads JSON text straight from a char array, so the decrypted content never becomes a string.
    /// </summary>
    internal sealed class CharArrayTextReader : TextReader
    {
        private readonly char[] _buffer;
        private int _position;

        public CharArrayTextReader(char[] buffer)
        {
            _buffer = buffer;
        }

        public override int Peek() => _position < _buffer.Length ? _buffer[_position] : -1;

        public override int Read() => _position < _buffer.Length ? _buffer[_position++] : -1;

        public override int Read(char[] buffer, int index, int count)
        {
            var read = Math.Min(count, _buffer.Length - _position);
            Array.Copy(_buffer, _position, buffer, index, read);
            _position += read;
            return read;
        }
    }
}
