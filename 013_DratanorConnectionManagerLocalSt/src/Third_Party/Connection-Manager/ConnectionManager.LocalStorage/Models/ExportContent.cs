/*
 * Defines the shapes used for export and import. ExportContent holds a schema version and lists of
 * ExportFolder and ExportSecret entries. Folders and secrets both carry a ParentFolderId string,
 * and folders also have their own Id. Each entry may carry ExportCredentials, which give a
 * credentials type, a server URL, secret id and name, a user name and password, and two template
 * name strings. Secrets also give a computer name, a port held as a string, and their own user
 * name and password. ExportOptions has one ExportPassword flag, and ImportOptions has no members.
 * No constructor sets anything, so every list and nested object starts null.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using System;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    internal sealed class ExportContent
    {
        public ExportContent()
        {
        }

        public string SchemaVersion { get; set; }

        public List<ExportFolder> Folders { get; set; }

        public List<ExportSecret> Secrets { get; set; }
    }

    internal sealed class ExportCredentials
    {
        public ExportCredentials()
        {
        }

        public CredentialsType Type { get; set; }

        public string SecretServerUrl { get; set; }

        public string SecretId { get; set; }

        public string SecretName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string SecretTemplateName { get; set; }

        public string SecretTempleteName { get; set; }
    }

    internal sealed class ExportFolder
    {
        public ExportFolder()
        {
        }

        public string Id { get; set; }

        public string ParentFolderId { get; set; }

        public string Name { get; set; }

        public ExportCredentials Credentials { get; set; }
    }

    public class ExportOptions
    {
        public ExportOptions()
        {
        }

        public bool ExportPassword { get; set; }
    }

    internal sealed class ExportSecret
    {
        public ExportSecret()
        {
        }

        public string Name { get; set; }

        public SecretType Type { get; set; }

        public string ParentFolderId { get; set; }

        public string ComputerName { get; set; }

        public string Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public ExportCredentials Credentials { get; set; }

    }

    public class ImportOptions
    {
        public ImportOptions()
        {

        }
    }
}
