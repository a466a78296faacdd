using System;
using System.Collections.Generic;

using TORBENIA.Airside.CommonCode;

public class AccountStatusData
{
	#region Constructors
	/// <summary>
	/// Defaults give an account with no approval decision, no parent reminders and an unset
	/// creation date.
	/// </summary>
	public AccountStatusData()
	{
		ApprovalStatus = ApprovalStatus.NotSet;
		ParentReminderData = new Dictionary<long, bool>();
		// new DateTime() equals DateTime.MinValue, so an account without a stored date compares
		// earlier than any real creation date.
		CreationDate = new DateTime();
	}
	#endregion

    public ApprovalStatus ApprovalStatus { get; set; }
	
	/// <summary>
	/// Stores information regarding what Parent IDs the app/creature needs to ask for parental approval from for this player. 
	/// 
	/// The long is a Timestamp (the standard from XmlDateTimeSerializationMode.Utc) of the last reminder being sent.
	/// The bool indicates if the parent has responded to the reminder sent for this player.
	/// </summary>
	public Dictionary<long, bool> ParentReminderData { get; set; }

	/// <summary>
	/// This timestamp from all clients might matter, but
	/// will likely only be used to determine if this player
	/// account was created before Scout is released.
	/// </summary>
	public DateTime CreationDate { get; set; }
}
