/*
 * Stand-in for the game server: logging, localized strings, plugin interfaces, the service holder
 * and the math types, as far as the library uses them. The log is the server console.
 */
using System;
using System.Collections.Generic;

using Eco.Shared.Localization;

namespace Eco.Shared.Localization
{
    public readonly record struct LocString(string Text)
    {
        public override string ToString() => Text;
    }

    public static class Localizer
    {
        public static LocString DoStr(string text) => new LocString(text);
    }
}

namespace Eco.Shared.Utils
{
    public static class Log
    {
        public static void WriteWarningLine(LocString message) => Console.WriteLine(message);
        public static void WriteWarning(LocString message) => Console.Write(message);
        public static void WriteWarningLineLocStr(string message) => Console.WriteLine(message);
    }
}

namespace Eco.Core.Plugins.Interfaces
{
    public interface IModKitPlugin
    {
        string GetStatus();
    }

    public interface IServerPlugin { }
}

namespace Eco.Core.IoC
{
    /// <summary>Holds the service of type T that the server sets at start.</summary>
    public static class ServiceHolder<T>
    {
        public static T Obj { get; set; }
    }
}

namespace Eco.Shared.Math
{
    public readonly record struct Vector2i(int X, int Y);

    public readonly record struct Vector3i(int x, int y, int z)
    {
        /// <summary>Every position of the box from start to end, both ends included.</summary>
        public static IEnumerable<Vector3i> XYZIterInclusive(Vector3i start, Vector3i end)
        {
            for (int x = start.x; x <= end.x; x++)
                for (int y = start.y; y <= end.y; y++)
                    for (int z = start.z; z <= end.z; z++)
                        yield return new Vector3i(x, y, z);
        }
    }

    public readonly record struct WorldArea(Vector2i Start, Vector2i End);
}
