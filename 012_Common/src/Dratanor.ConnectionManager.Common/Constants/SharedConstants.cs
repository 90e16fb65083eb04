namespace Dratanor.ConnectionManager.Common
{
    /// <summary>
    /// Field names that the entity lists sort and map on.
    /// </summary>
    public static class SharedConstants
    {
        public const string MappingFieldId = "Id";
        public const string MappingFieldFileId = "FileId";
        public const string MappingFieldHasDependency = "HasDependency";
    }
}
