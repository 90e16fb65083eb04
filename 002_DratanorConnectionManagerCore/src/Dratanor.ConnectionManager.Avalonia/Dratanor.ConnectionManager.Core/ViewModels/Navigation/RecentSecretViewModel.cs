/*
 * Plain data holder for one recent-secret entry: the recent secret record plus its name,
 * connection time, secret type, and connection source and type strings. None of the setters raise
 * property-changed notifications. Values must therefore be filled in before a view binds to them,
 * because later changes will not show.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class RecentSecretViewModel : MvxViewModel
    {
        private RecentSecret _recentSecret;
        private string _name;
        private DateTime _connectedOn;
        private SecretType _type;
        private string _connectionSource;
        private string _connectionType;

        public RecentSecretViewModel()
        {
        }

        /// <summary>
        /// Stored as given; the other properties are separate fields and are not derived from this
        /// record.
        /// </summary>
        public RecentSecret Secret
        {
            get => _recentSecret;
            set => _recentSecret = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public DateTime ConnectedOn
        {
            get => _connectedOn;
            set => _connectedOn = value;
        }

        public SecretType Type
        {
            get => _type;
            set => _type = value;
        }

        public string ConnectionSource
        {
            get => _connectionSource;
            set => _connectionSource = value;
        }

        public string ConnectionType
        {
            get => _connectionType;
            set => _connectionType = value;
        }
    }
}
