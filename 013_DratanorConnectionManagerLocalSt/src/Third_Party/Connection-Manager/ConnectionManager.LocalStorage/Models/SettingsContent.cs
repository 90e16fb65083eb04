/*
 * Holds a version string, an optional OS type and user settings; the empty constructor leaves all
 * three null.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using System;

namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    internal sealed class SettingsContent
    {
        public SettingsContent()
        {
            
        }

        public string Version { get; set; }        
        public OsType? OsType { get; set; }
        public UserSettings UserSettings { get; set; }      
    }
}
