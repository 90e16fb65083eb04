/*
 * Gives the world (Everyone) SID full control of one file, merged with the file's existing access
 * rules and written back.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    public class FileAccessManager : IFileAccessManager
    {
        public void GrantFullFileAccess(string filePath)
        {
            // WorldSid covers every account; the allow rule is added to the ACL read from the file
            // rather than replacing it.
            FileSystemAccessRule accessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
            FileInfo fileInfo = new FileInfo(filePath);
            var fileSecurity = fileInfo.GetAccessControl(AccessControlSections.All);
            fileSecurity.AddAccessRule(accessRule);
            fileInfo.SetAccessControl(fileSecurity);
        }
    }
}
