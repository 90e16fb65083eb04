using System;

namespace Dratanor.ConnectionManager.Core.AppAttributes
{
    /// <summary>The managers that take part in locking the application (SecretServerSecretManager).</summary>
    public enum AppLockManagerTypes
    {
        SecretServerSecretManager,
    }

    /// <summary>Marks a manager class with its <see cref="AppLockManagerTypes"/>.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AppLockManagerAttribute : Attribute
    {
        public AppLockManagerAttribute(AppLockManagerTypes type)
        {
            Type = type;
        }

        public AppLockManagerTypes Type { get; }
    }
}
