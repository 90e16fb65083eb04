/*
 * Minimal precondition check: a false condition throws a plain Exception whose message carries the
 * given condition name.
 */
using System;

namespace Zendedex.ImageDifference
{
    internal static class ContractSlim
    {
        public static void Assume( bool condition, string conditionName )
        {
            if ( !condition )
            {
                throw new Exception( "Condition violated: " + conditionName );
            }
        }
    }
}
