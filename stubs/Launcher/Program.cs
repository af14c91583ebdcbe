// Stand-in for Android's launcher: opens the app's launcher activity on the stand-in phone,
// whose console screen then reads commands from standard input.
using System.Reflection;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            Phone.Screen.Run(Assembly.Load(new AssemblyName("ReliefCenetersApp.Droid")));
        }
    }
}
