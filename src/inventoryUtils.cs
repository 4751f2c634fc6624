/*
 * Walks up the child's Parent chain and returns true when the given inventory is the child itself
 * or any of its ancestors, or false once the root is passed.
 */
using Eco.Gameplay.Items;

namespace ModUtils
{
    public class inventoryUtils
    {
        static public bool IsParentOf(Inventory inventory, Inventory inventoryChild)
        {
            if (inventory == inventoryChild) return true;
            else if(inventoryChild.Parent != null) return IsParentOf(inventory, inventoryChild.Parent);
            return false;
        }
    }
}
