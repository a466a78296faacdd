// Stand-in for the Internet Reachability Verifier asset (InternetReachabilityVerifier): there is no
// captive-portal check to make here, so the network is reported reachable (NetVerified) once the
// component wakes; a status change goes out through statusChangedDelegate.
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status
    {
        Offline,
        PendingVerification,
        Error,
        Mismatch,
        NetVerified
    }

    public delegate void StatusChangedDelegate(Status newStatus);

    public StatusChangedDelegate statusChangedDelegate;

    private static InternetReachabilityVerifier _instance;
    private Status _status = Status.PendingVerification;

    public static InternetReachabilityVerifier Instance
    {
        get
        {
            if (_instance == null) _instance = FindObjectOfType<InternetReachabilityVerifier>();
            return _instance;
        }
    }

    public Status status
    {
        get { return _status; }
        private set
        {
            if (_status == value) return;
            _status = value;
            if (statusChangedDelegate != null) statusChangedDelegate(value);
        }
    }

    private void Awake()
    {
        _instance = this;
        status = Status.NetVerified;
    }
}
