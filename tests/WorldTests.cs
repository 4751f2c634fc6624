/*
 * Checks the five-by-five area lookup for positive and negative coordinates, the clearing of a box
 * of blocks and objects, and the parent test between nested inventories. PlaceAt installs a fresh
 * object manager in the service holder, while the block set in World is static and shared by every
 * test.
 */
using System.Linq;

using Eco.Core.IoC;
using Eco.Gameplay.Items;
using Eco.Gameplay.Objects;
using Eco.Shared.Math;
using Eco.World;
using Xunit;

namespace ModUtils.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// 12 and 3 give a start of (10, 0); -3 gives -5, not 0, so a negative coordinate rounds
        /// down to its cell.
        /// </summary>
        [Theory]
        [InlineData(12, 3, 10, 0)]
        [InlineData(-3, 7, -5, 5)]
        public void APositionLiesInItsFiveByFiveCell(int x, int y, int startX, int startY)
        {
            var area = worldUtils.getAreaFromPos(new Vector2i(x, y));
            // The end is the start plus 5 on both axes, e.g. (10, 0) to (15, 5).
            Assert.Equal(new WorldArea(new Vector2i(startX, startY), new Vector2i(startX + 5, startY + 5)), area);
        }

        static WorldObjectManager PlaceAt(params Vector3i[] positions)
        {
            var manager = new WorldObjectManager();
            // ClearArea is expected to find the objects through this holder, so it must be set
            // before clearing.
            ServiceHolder<IWorldObjectManager>.Obj = manager;
            foreach (var pos in positions)
            {
                World.SetBlock(pos);
                manager.Add(new WorldObject(pos));
            }
            return manager;
        }

        [Fact]
        public void ClearingABoxTakesWhatLiesOnItsBoundsAndLeavesWhatLiesOutside()
        {
            Vector3i start = new Vector3i(10, 10, 10), end = new Vector3i(12, 12, 12);
            // pastEnd lies one step past end on x and beforeStart one step before start on y, just
            // outside the box.
            Vector3i pastEnd = new Vector3i(13, 12, 12), beforeStart = new Vector3i(10, 9, 10);
            var manager = PlaceAt(start, end, pastEnd, beforeStart);

            worldUtils.ClearArea(start, end);

            // Only the two outside objects stay, in the order they were added.
            Assert.Equal(new[] { pastEnd, beforeStart }, manager.All.Select(o => o.Position3i));
            Assert.False(World.HasBlock(start) || World.HasBlock(end));
            Assert.True(World.HasBlock(pastEnd) && World.HasBlock(beforeStart));
        }

        [Fact]
        public void AnInventoryIsParentOfItselfAndOfWhatLiesBelowIt()
        {
            var backpack = new Inventory();
            var pouch = new Inventory { Parent = new Inventory { Parent = backpack } };

            // An inventory counts as its own parent, and the backpack is found two Parent links
            // above the pouch.
            Assert.True(inventoryUtils.IsParentOf(pouch, pouch));
            Assert.True(inventoryUtils.IsParentOf(backpack, pouch));
            Assert.False(inventoryUtils.IsParentOf(pouch, backpack));
        }
    }
}
