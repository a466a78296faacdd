using System;

//Base class for all messages we want to send. So far, simple - only has a type defined through .Type.
public class CommMessageBase
{
    /// <summary>
    /// The first four bytes of every message. The receiver uses it to pick the message class.
    /// </summary>
    public CommUtil.CommMessageType Type { get; protected set; }

    //Constructor for derived messages that set their own type. Used when sending messages.
    protected CommMessageBase() { }

    //Constructor to parse bytes. Used when receiving packed messages.
    public CommMessageBase(byte[] bytes)
    {
        // Calls the virtual Deserialize, so a derived override runs before the derived
        // constructor's body. Overrides must rely only on the bytes, not on state set in a
        // constructor.
        Deserialize(bytes);
    }

    //Serialize the class into bytes.
    public virtual byte[] Serialize()
    {
        // Derived classes append their fields after these 4 bytes.
        return BitConverter.GetBytes((int)Type);
    }

    //Deserialize a class from bytes. Returns number of bytes read from array.
    protected virtual int Deserialize(byte[] bytes)
    {
        Type = (CommUtil.CommMessageType)BitConverter.ToInt32(bytes, 0);
        // Derived reads start at offset 4.
        return sizeof(int);
    }
}
