using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    static class WindowsFormsFirst
    {
        /// <summary>
        /// As in the application, Windows Forms starts (and loads its GTK 2) before OpenCV (which brings
        /// GTK 3): the other order stops Mono's Windows Forms with "GTK+ 2.x symbols detected".
        /// </summary>
        [ModuleInitializer]
        internal static void Start()
        {
            new Form().Dispose();
        }
    }
}
