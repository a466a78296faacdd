/*
 * Holds a reference to the localised days-left-to-approve text component and has no behaviour of
 * its own.
 */
using UnityEngine;

public class FeatureUnavailableInSmartphone : MonoBehaviour {

    public Localise DaysLeftToApproveText;
}
