/*
 * Exception for navigation members that are not supported; CallerMemberName fills in the caller's
 * name, giving "Method X is not supported".
 */
using MvvmCross.Exceptions;

#nullable enable
namespace MvvmCross.Navigation
{
    public class MvxNotSupportedNavigationException
        : MvxException
    {
        public MvxNotSupportedNavigationException([System.Runtime.CompilerServices.CallerMemberName] string? method = null)
            : base("Method " + method + " is not supported")
        {
        }
    }
}
