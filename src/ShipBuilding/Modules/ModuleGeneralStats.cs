namespace ShipBuilding.Modules
{
	// A five-dot rating: dots 0 up to the value are lit; Off hides the row.
	public enum ModuleGeneralStats
	{
		Off = -1,
		One,
		Two,
		Three,
		Four,
		Five
	}
}
