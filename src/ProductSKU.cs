/*
 * Holds store product identifiers for lives and for nine booster slots, each slot with a plain and
 * a _moves variant. A static constructor collects every public constant by reflection into a set
 * that IsValid checks. GetSkuForInventory maps seven inventory types to their slots, and SKUToType
 * turns an identifier back into a lives flag, a moves flag, an inventory type and a count.
 */
using System.Collections.Generic;
using System.Reflection;

/** Description of constants for googple play store */
public class ProductSKU {
  public const string SKU_LIVES = "lives";
  public const string SKU_BOOSTER_01 = "booster_01";
  public const string SKU_BOOSTER_02 = "booster_02";
  public const string SKU_BOOSTER_03 = "booster_03";
  public const string SKU_BOOSTER_04 = "booster_04";
  public const string SKU_BOOSTER_05 = "booster_05";
  public const string SKU_BOOSTER_06 = "booster_06";
  public const string SKU_BOOSTER_07 = "booster_07";
  public const string SKU_BOOSTER_08 = "booster_08";
  public const string SKU_BOOSTER_09 = "booster_09";

  public const string SKU_BOOSTER_01_MOVES = "booster_01_moves";
  public const string SKU_BOOSTER_02_MOVES = "booster_02_moves";
  public const string SKU_BOOSTER_03_MOVES = "booster_03_moves";
  public const string SKU_BOOSTER_04_MOVES = "booster_04_moves";
  public const string SKU_BOOSTER_05_MOVES = "booster_05_moves";
  public const string SKU_BOOSTER_06_MOVES = "booster_06_moves";
  public const string SKU_BOOSTER_07_MOVES = "booster_07_moves";
  public const string SKU_BOOSTER_08_MOVES = "booster_08_moves";
  public const string SKU_BOOSTER_09_MOVES = "booster_09_moves";

  private static HashSet<string> s_skuSet;

  static ProductSKU() {
    s_skuSet = new HashSet<string>();
    FieldInfo[] fields = typeof(ProductSKU).GetFields();
    foreach (FieldInfo field in fields) {
      // IsLiteral keeps only const fields; GetFields returns public fields only, so the private
      // set itself is never read.
      if (field.IsLiteral)
        s_skuSet.Add(field.GetRawConstantValue().ToString());
    }
  }

  public static string GetSkuForInventory(InventoryType type, bool withMoves) {
    switch (type) {
    case InventoryType.Hammer: return withMoves ? ProductSKU.SKU_BOOSTER_01_MOVES : ProductSKU.SKU_BOOSTER_01;
    case InventoryType.Bomb: return withMoves ? ProductSKU.SKU_BOOSTER_02_MOVES : ProductSKU.SKU_BOOSTER_02;
    case InventoryType.Lightning: return withMoves ? ProductSKU.SKU_BOOSTER_03_MOVES : ProductSKU.SKU_BOOSTER_03;
    case InventoryType.SuperBrush: return withMoves ? ProductSKU.SKU_BOOSTER_05_MOVES : ProductSKU.SKU_BOOSTER_05;
    case InventoryType.Swap: return withMoves ? ProductSKU.SKU_BOOSTER_07_MOVES : ProductSKU.SKU_BOOSTER_07;
    case InventoryType.Teleport: return withMoves ? ProductSKU.SKU_BOOSTER_08_MOVES : ProductSKU.SKU_BOOSTER_08;
    case InventoryType.Reducer: return withMoves ? ProductSKU.SKU_BOOSTER_09_MOVES : ProductSKU.SKU_BOOSTER_09;
    // Other types get an empty string, which Buy treats as a failed purchase; no type here maps to
    // booster_04 or booster_06.
    default: return string.Empty;
    }
  }

  public static string GetSkuForLives() {
    return ProductSKU.SKU_LIVES;
  }

  /** Is sku valid? */
  public static bool IsValid(string sku) {
    return s_skuSet.Contains(sku);
  }

  public static void SKUToType(string sku, out bool isLife, out bool isMoves, out InventoryType inventoryType, out int count) {
    // Assigned before the branch because out parameters need a value on every path; Invisibility
    // remains for lives and for invalid identifiers.
    inventoryType = InventoryType.Invisibility;
    if (IsValid(sku)) {
      isLife = sku == GetSkuForLives();
      isMoves = sku.EndsWith("_moves");
      int value = 0;
      // The two digits after booster_ are cast straight to the enum; for example, booster_03_moves
      // gives (InventoryType)3 with isMoves true.
      if (sku.StartsWith("booster_") && int.TryParse(sku.Substring("booster_".Length, 2), out value))
        inventoryType = (InventoryType)value;
      // Every valid identifier, lives included, reports a count of 3, while invalid ones report 0.
      count = 3;
    }
    else {
      isLife = false;
      isMoves = false;
      count = 0;
    }
  }
}
