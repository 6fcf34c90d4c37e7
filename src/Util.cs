/*
 * Platform flags fixed to report Windows, plus a task that has already completed.
 */
using System.Threading.Tasks;

namespace Privobex.Agents
{
    internal static class Util
    {
        public static bool IsWindows => true;
        public static bool IsLinux => false;
        public static Task CompletedTask => Task.FromResult((object)null);
    }
}
