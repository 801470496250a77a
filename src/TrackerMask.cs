/// <summary>
/// Members are distinct powers of two, so they combine as flags.
/// </summary>
[System.Flags]
public enum TrackerMask
{
	Facebook = 1,
	AMPLITUDE = 2,
	MAT = 4,
	AppsFlyer = 8
}
