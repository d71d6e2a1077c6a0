/*
 * A gift of some amount of one booster type. CreateRandomInventory asks the game controller for
 * the type, and Apply adds the amount to the inventory.
 */
using UnityEngine;

public class RegularGiftUnit {

    public readonly int amount;
    public readonly InventoryType inventoryType;

    public RegularGiftUnit(InventoryType inventoryType, int amount)
    {
        this.inventoryType = inventoryType;
        this.amount = amount;
    }

    public static RegularGiftUnit CreateInventory(InventoryType inventoryType, int amount)
    {
        return new RegularGiftUnit(inventoryType, amount);
    }

    public static RegularGiftUnit CreateRandomInventory(int amount)
    {
        InventoryType inventoryType = CommonSpace.instance.gameController.GetRandomGiftBooster();
        return CreateInventory(inventoryType, amount);
    }

    public override string ToString()
    {
        return string.Format("GiftUnit[{0}:{1}]", this.inventoryType.ToString(), this.amount);
    }

    public bool Apply(bool withInventoryEvent)
    {
        // Nothing is added for a zero or negative amount, and the false result stops
        // AssignCurrentGift from marking the gift as given.
        if (this.amount > 0)
        {
            Inventory.instance.AddAndSave(this.inventoryType, this.amount, withInventoryEvent);
            return true;
        }
        return false;
    }
}
