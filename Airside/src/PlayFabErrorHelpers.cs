using System.Collections.Generic;
using System.Text;
using PlayFab;

/// <summary>
/// Formats a PlayFab error for the log.
/// </summary>
public static class PlayFabErrorHelpers
{
    /// <summary>
    /// The error code and message, followed by every detail the server sent, e.g.
    /// "InvalidParams: Invalid input parameters (Email: Email address is not valid.)".
    /// </summary>
    public static string ToDetailedString(this PlayFabError error)
    {
        if (error == null)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        builder.AppendFormat("{0}: {1}", error.Error, error.ErrorMessage);

        if (error.ErrorDetails != null && error.ErrorDetails.Count > 0)
        {
            var details = new List<string>();
            foreach (KeyValuePair<string, List<string>> detail in error.ErrorDetails)
            {
                details.Add(string.Format("{0}: {1}", detail.Key, string.Join(" ", detail.Value.ToArray())));
            }
            builder.AppendFormat(" ({0})", string.Join("; ", details.ToArray()));
        }

        return builder.ToString();
    }
}
