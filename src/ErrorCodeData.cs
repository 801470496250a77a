/// <summary>
/// Integer error codes as named constants, so callers can compare a returned code with a name
/// instead of a bare number. Session-not-found is the only negative value; the rest run from 1 to
/// 17, with nothing at 0.
/// </summary>
public class ErrorCodeData
{
	public const int SESSION_NOT_FOUND_CODE = -1;
	public const int INVALID_PARAMETERS = 1;
	public const int NOT_ENOUGH_CURRENCY = 2;
	public const int UNEXPECTED_SERVER_ERROR = 3;
	public const int REQUIREMENTS_NOT_MET = 4;
	public const int BLUEPRINT_DOES_NOT_EXIST = 5;
	public const int INVALID_SLOT = 6;
	public const int NO_DEVELOPER_ACCESS = 7;
	public const int MODULE_DOES_NOT_EXIST = 8;
	public const int BLUEPRINT_DIFFERENT_FROM_SERVER = 9;
	public const int INVALID_NICK = 10;
	public const int NICK_TAKEN = 11;
	public const int SHIP_IN_REPAIR = 12;
	public const int CONFIG_IS_OUTDATED = 13;
	public const int MAINTENANCE = 14;
	public const int FACEBOOK_TOKEN_NOT_VALID = 15;
	public const int BATTLE_ALREADY_REGISTERED = 16;
	public const int FACEBOOK_ACCOUNT_DOES_NOT_EXIST = 17;
}
