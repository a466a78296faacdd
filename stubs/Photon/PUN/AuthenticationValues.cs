// Stand-in for Photon PUN classic (AuthenticationValues, CustomAuthenticationType): who the client says it is
// when it connects. Photon Chat takes the same values (the game hands both services an AuthenticationValues).
using System.Collections.Generic;

public enum CustomAuthenticationType : byte
{
    None,
    Custom
}

public class AuthenticationValues
{
    // The parameters the client sends along for the authentication provider (name, value), in order.
    internal readonly List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();

    public CustomAuthenticationType AuthType { get; set; }
    public string UserId { get; set; }

    public void AddAuthParameter(string key, string value)
    {
        Parameters.Add(new KeyValuePair<string, string>(key, value));
    }

    internal string GetParameter(string key)
    {
        foreach (KeyValuePair<string, string> parameter in Parameters)
        {
            if (parameter.Key == key)
            {
                return parameter.Value;
            }
        }
        return null;
    }

    public override string ToString()
    {
        return string.Format("AuthenticationValues UserId: {0}, AuthType: {1}", UserId, AuthType);
    }
}
