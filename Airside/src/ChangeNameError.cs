/// <summary>
/// Why a chosen user name was refused. Each member's name is also the localisation term of its
/// message.
/// </summary>
public enum ChangeNameError
{
    UsernameTooShort,
    UsernameTooLong,
    UsernameInappropriate,
    UsernameUnavailable
}
