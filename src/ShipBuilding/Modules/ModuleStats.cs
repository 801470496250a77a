namespace ShipBuilding.Modules
{
	// How well a weapon does against armor and shields, or a defense against each weapon category.
	public enum ModuleStats
	{
		Useless,
		Weak,
		Average,
		Good,
		Excellent,
		Perfect
	}
}
