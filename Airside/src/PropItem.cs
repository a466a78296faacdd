/*
 * Checks in Awake that a prop store item is set up to be worn and unequipped, logging an error for
 * each missing piece. The checks cover a prop item class, an attachment joint, and a BoxCollider
 * and Rigidbody in the children. The found collider is made a trigger and the rigid body is frozen
 * and kinematic, so physics does not move the prop. GetJointName builds the rig bone name the
 * joint is looked up by.
 */
using UnityEngine;


public class PropItem : StoreDisplayItem
{
    //---------------------------------------------------------------------
    // Public fields
    //---------------------------------------------------------------------

    public BodyJoint JointType;
    
    //---------------------------------------------------------------------
    // Public methods
    //---------------------------------------------------------------------

    public string GetJointName()
    {
        // Formats the joint by its enum name, so a member named Spine gives "mixamorig:Spine".
        return string.Format("mixamorig:{0}", JointType);
    }

    protected override void Awake()
    {
        // InventoryItem's Awake runs first, and the checks below then read its itemId and
        // itemClass.
        base.Awake();

        // Every check only logs; the prop still finishes Awake when one fails.
        if (!InventoryHelpers.PropItemValues.Contains(itemClass))
        {
            TORBENIADebug.LogErrorFormat("PropItem.Awake - Prop '{0}' is setup with the wrong item class '{1}', make sure a prop item class is used", itemId, itemClass);
        }

        // Validate that the JointType is set for props
        if (JointType == BodyJoint.NONE)
        {
            TORBENIADebug.LogErrorFormat("PropItem.Awake - Prop '{0}' does not have an attachment joint setup", itemId);
        }

        // Validate if box-collider is setup, since required for props
        BoxCollider boxCollider = GetComponentInChildren<BoxCollider>();
        if (boxCollider == null)
        {
            TORBENIADebug.LogErrorFormat("PropItem.Awake - Prop '{0}' does not have a box-collider setup in its child transforms - this is required to be able to unequip the prop", itemId);
        }
        else
        {
            // A trigger collider still reports hits but does not push other colliders.
            boxCollider.isTrigger = true;
        }

        // Validate if rigid body is setup, since required for props
        Rigidbody rigidBody = GetComponentInChildren<Rigidbody>();
        if (rigidBody == null)
        {
            TORBENIADebug.LogErrorFormat("PropItem.Awake - Prop '{0}' does not have a rigid body setup in its child transforms - this is required to be able to unequip the prop", itemId);
        }
        else
        {
            // Kinematic, no gravity and all constraints frozen keep physics from moving the prop
            // while it is attached.
            rigidBody.isKinematic = true;
            rigidBody.useGravity = false;
            rigidBody.constraints = RigidbodyConstraints.FreezeAll;
        }
    }
}
