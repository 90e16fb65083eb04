/*
 * Defines the MvvmCross application, whose initialization registers AppStart as the custom startup
 * that picks the first screen.
 */
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core
{
    public class App : MvxApplication
    {
        public App()
        {
        }

        public override void Initialize()
        {
            RegisterCustomAppStart<AppStart>();
        }
    }
}
namespace A
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
