/*
 * Browser kinds given distinct bit values, so they can be combined as flags.
 */
namespace Dratanor.ConnectionManager.WebPasswords.Common
{
    public enum BrowserTypesEnum
    {
        Unknown = 0
       ,Chrome  = 1
       ,Edge    = 2
       ,Firefox = 4
    }
}
