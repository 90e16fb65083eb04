/*
 * Pairs a Version string with a Content string; the empty constructor leaves both null.
 */
using System;

namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    internal class EncryptedContent
    {
        public EncryptedContent()
        {            
        }
        
        public string Version { get; set; }
        public string Content { get; set; }
    }
}
