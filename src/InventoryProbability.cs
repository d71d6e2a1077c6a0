/// <summary>
/// Pairs a probability weight with an optional, possibly null, inventory type.
/// </summary>
public struct InventoryProbability {
	public float probability;
	public InventoryType? type;

	public InventoryProbability(float Probability, InventoryType? Type) {
		probability = Probability;
		type = Type;
	}
}
