// A module's category; Ballistic, Missile and Energy (the bits of 7) are the weapons, Weapons, Defense and Utility
// group the categories for the tech tree and the module picker.
[System.Flags]
public enum ModuleCategories
{
	Ballistic = 1,
	Missile = 2,
	Energy = 4,
	Armor = 8,
	Shield = 16,
	Engine = 32,
	Power = 64,
	Support = 128,
	System = 256,
	Weapons = Ballistic | Missile | Energy,
	Defense = Armor | Shield,
	Utility = Engine | Power | Support | System,
	All = Weapons | Defense | Utility
}
