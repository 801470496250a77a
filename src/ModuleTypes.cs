// The kinds of module a blueprint cell accepts (Blueprint.grid); a module fits a cell that accepts its type.
[System.Flags]
public enum ModuleTypes
{
	Gun = 1,
	Defence = 2,
	Engine = 4
}
