/*
 * Maps a position to the 5x5 world area that contains it, and clears a box of world objects and
 * blocks.
 */
using Eco.Core.IoC;
using Eco.Gameplay.Economy;
using Eco.Gameplay.Objects;
using Eco.Gameplay.Players;
using Eco.Shared;
using Eco.Shared.Math;
using Eco.World;
using System;

namespace ModUtils
{
    public class worldUtils
    {
        public static WorldArea getAreaFromPos(Vector2i pos)
        {

            // Math.Floor rounds negatives down, so the cell start stays at or below the
            // coordinate. For (7,-3), 7 gives 5 and -3 gives -5, producing an area from (5,-5) to
            // (10,0).
            int x = ((int)Math.Floor(pos.X / 5d)) * 5;
            int y = ((int)Math.Floor(pos.Y / 5d)) * 5;

            return new WorldArea(new Vector2i(x, y), new Vector2i(x + 5, y + 5));
        }

        public static void ClearArea(Vector3i startPos, Vector3i endPos)
        {
            // An object is destroyed when its position lies within the inclusive bounds on every
            // axis, which needs startPos no greater than endPos on each axis. Blocks are deleted
            // afterwards.
            foreach (var worldObject in ServiceHolder<IWorldObjectManager>.Obj.All)
            {
                if (worldObject.Position3i.x >= startPos.x && worldObject.Position3i.x <= endPos.x)
                {
                    if (worldObject.Position3i.y >= startPos.y && worldObject.Position3i.y <= endPos.y)
                    {
                        if (worldObject.Position3i.z >= startPos.z && worldObject.Position3i.z <= endPos.z)
                        {
                            worldObject.Destroy();
                        }
                    }
                }
            }
            
            foreach (var pos in Vector3i.XYZIterInclusive(startPos, endPos))
            {
                World.DeleteBlock(pos);
            }
        }
    }
}
