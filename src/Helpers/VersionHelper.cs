using System.Reflection;

namespace CalleZo.Helpers;

public static class VersionHelper
{
    /// <summary>
    /// The program's version as "major.minor.build".
    /// </summary>
    public static string GetThreePartVersionString() => Assembly.GetExecutingAssembly().GetName().Version!.ToString(3);
}
