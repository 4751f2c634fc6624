/*
 * Provides world helpers: mapping a 2D position to the 5 by 5 area cell that contains it, and
 * clearing an inclusive 3D box of both world objects and blocks.
 */
using System;
using Eco.Shared.Math;
using Eco.Gameplay.Objects;
using Eco.Core.IoC;
using Eco.World;

namespace ModUtils
{
    public class worldUtils
    {
        /// <summary>
        /// Gets the area containing a position.
        /// </summary>
        /// <param name="pos">World position</param>
        public static WorldArea getAreaFromPos(Vector2i pos)
        {
            // Dividing as a double and flooring rounds negatives down rather than toward zero. For
            // example, position (-3, 7) gives floor(-0.6) = -1, so -5, and floor(1.4) = 1, so 5,
            // which yields the area (-5, 5) to (0, 10).
            int AreaX = (int)Math.Floor((double)pos.X / 5) * 5;
            int AreaY = (int)Math.Floor((double)pos.Y / 5) * 5;
            return new WorldArea(new Vector2i(AreaX, AreaY), new Vector2i(AreaX+5, AreaY+5));
        }

        /// <summary>
        /// Destroys all blocks and objects in a designated area
        /// </summary>
        /// <param name="startPos">Corner of area inclusive</param>
        /// <param name="endPos">Corner of area inclusive</param>
        public static void ClearArea(Vector3i startPos, Vector3i endPos)
        {
            // Each axis is tested inclusively against startPos as the lower bound and endPos as
            // the upper bound. An object is destroyed only when all three coordinates fall inside.
            foreach (var worldObject in ServiceHolder<IWorldObjectManager>.Obj.All)
            {
                if (worldObject.Position3i.x >= startPos.x && worldObject.Position3i.x <= endPos.x
                    && worldObject.Position3i.y >= startPos.y && worldObject.Position3i.y <= endPos.y
                    && worldObject.Position3i.z >= startPos.z && worldObject.Position3i.z <= endPos.z) worldObject.Destroy();
            }

            // Blocks are deleted after the objects in the same box have been destroyed.
            foreach(Vector3i pos in Vector3i.XYZIterInclusive(startPos, endPos)) {
                World.DeleteBlock(pos);
            }
        }
    }
}
