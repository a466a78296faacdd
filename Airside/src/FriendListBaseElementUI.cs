/*
 * Base for friend list rows. The PlayerName and PlayfabID properties keep the values for
 * subclasses. Setting PlayerName also writes the name label, while setting PlayfabID keeps the id
 * and blanks its label.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

public class FriendListBaseElementUI : MonoBehaviour
{
    public Text playerName;
    public Text playfabID;

    private string _playerNameData;
    private string _playfabIDData;

    protected virtual void Awake()
    {
        this.CheckReferenceSet(playerName);
        this.CheckReferenceSet(playfabID);

        // Both values start empty until a subclass assigns friend data.
        _playerNameData = string.Empty;
        _playfabIDData = string.Empty;
    }
    protected string PlayerName 
    { 
        get
        {
            return _playerNameData;
        }
        set
        {
            _playerNameData = value;
            playerName.text = value;
        }
    }

    protected string PlayfabID
    {
        get
        {
            return _playfabIDData;
        }
        set
        {
            _playfabIDData = value;
            // The id label is blanked; the id stays only in the field, where subclasses read it
            // for invite, uninvite and view calls.
            playfabID.text = string.Empty;
        }
    }
}
