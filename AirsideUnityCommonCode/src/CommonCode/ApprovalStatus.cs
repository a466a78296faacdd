namespace TORBENIA.Airside.CommonCode
{
    /// <summary>
    /// Parental approval status of an account. The server stores it by name (read-only data
    /// "AccountStatus") and the client parses that name back, so the members keep the server's
    /// spelling.
    /// </summary>
    public enum ApprovalStatus
    {
        /// <summary>Not yet known on this client.</summary>
        NotSet = 0,
        /// <summary>Waiting for the parent's consent; the account is deleted when the time runs out.</summary>
        Unapproved,
        /// <summary>The parent consented: the approval-gated features are open.</summary>
        Approved,
        /// <summary>Approved, but the user name was refused and must be changed.</summary>
        ApprovedWithProfanity,
        /// <summary>Approved with a verified name, which other players may see.</summary>
        Verified,
        /// <summary>An account kept for testing.</summary>
        test_user
    }
}
