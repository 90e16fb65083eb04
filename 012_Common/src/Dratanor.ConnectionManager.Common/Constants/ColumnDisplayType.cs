namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum ColumnDisplayType
    {
        TEXT,
        PASSWORD,
        LINK
    }
}
