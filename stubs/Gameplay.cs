/*
 * Stand-in for the game server: inventories, world objects with the server's object manager, and
 * the world's blocks.
 */
using System.Collections.Generic;

using Eco.Shared.Math;

namespace Eco.Gameplay.Items
{
    public class Inventory
    {
        public Inventory Parent { get; set; }
    }
}

namespace Eco.Gameplay.Objects
{
    public interface IWorldObjectManager
    {
        IEnumerable<WorldObject> All { get; }
    }

    public class WorldObject
    {
        internal WorldObjectManager Manager;
        public Vector3i Position3i { get; }

        public WorldObject(Vector3i position) { Position3i = position; }

        /// <summary>Takes the object out of the world.</summary>
        public void Destroy()
        {
            Manager?.Objects.Remove(this);
            Manager = null;
        }
    }

    /// <summary>The server's manager that holds the world's objects.</summary>
    public class WorldObjectManager : IWorldObjectManager
    {
        internal readonly List<WorldObject> Objects = new List<WorldObject>();

        // A copy, so that objects can be destroyed while All is enumerated.
        public IEnumerable<WorldObject> All => Objects.ToArray();

        public void Add(WorldObject worldObject)
        {
            worldObject.Manager = this;
            Objects.Add(worldObject);
        }
    }
}

namespace Eco.World
{
    /// <summary>The world's blocks by position.</summary>
    public static class World
    {
        static readonly HashSet<Vector3i> blocks = new HashSet<Vector3i>();

        public static void SetBlock(Vector3i pos) => blocks.Add(pos);
        public static bool HasBlock(Vector3i pos) => blocks.Contains(pos);
        public static void DeleteBlock(Vector3i pos) => blocks.Remove(pos);
    }
}
