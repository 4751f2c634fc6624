/*
 * Reports whether inventory is inventoryChild itself or one of its ancestors, by recursively
 * following Parent links until it finds a match or a null parent.
 */
using Eco.Gameplay.Items;

namespace ModUtils
{
    public class inventoryUtils
    {
        public static bool IsParentOf(Inventory inventory, Inventory inventoryChild)
        {
            if (inventory == inventoryChild)
            {
                return true;
            }

            if (inventoryChild.Parent != null)
            {
                return IsParentOf(inventory, inventoryChild.Parent);
            }

            return false;
        }
    }
}
