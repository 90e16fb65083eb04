namespace Dratanor.ConnectionManager.Core.Validation
{
    // The name rule of SecretFolderValidator (written from its caller): a folder name holds no path separator,
    // as the tree builds a folder's path from the names.
    public static class ValidationExpressions
    {
        public static string SecretNameExpression = @"^[^\\/]*$";
    }
}
