/*
 * Draws a magenta sphere gizmo of radius 1 at this position.
 */
using UnityEngine;

public class TORBENIAWayPoint : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, 1f);
    }
}
