namespace Dratanor.ConnectionManager.Core.Utils
{
    // The type test the tree's handlers use (written from its callers).
    public static class Check
    {
        public static bool That<T>(object value, out T result)
        {
            if (value is T typed)
            {
                result = typed;
                return true;
            }

            result = default;
            return false;
        }
    }
}
