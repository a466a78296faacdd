/*
 * Shows the plane model matching AirportManager's active plane index and puts the active skin
 * texture on the material at that index. If either array is too short for the index, an error is
 * logged and the first visual is activated instead.
 */
using UnityEngine;

public class BGPlaneVisual : MonoBehaviour
{
    public GameObject[] PlaneVisuals;

    public Material[] PlaneMaterials;

    //------------------------------------------------------------------------------------//

    private void Start()
    {
        if (PlaneMaterials.Length <= AirportManager.Instance.CurrentActivePlaneIndex 
            ||  PlaneVisuals.Length <= AirportManager.Instance.CurrentActivePlaneIndex)
        {
            TORBENIADebug.LogError("BGPlaneVisuals.Start Planes in baggage game are not set correctly using default jumbo/skin");

            PlaneVisuals[0].SetActive(true);
            return;
        }

        // Materials and visuals are paired by index, so both arrays must be ordered alike.
        Material material = PlaneMaterials[AirportManager.Instance.CurrentActivePlaneIndex];

        
        // Activates only the visual at the active index and deactivates the rest.
        for (int i = 0; i < PlaneVisuals.Length; i++)
        {
            PlaneVisuals[i].SetActive(i == AirportManager.Instance.CurrentActivePlaneIndex);
        }

        // The skin is chosen by CurrentActivePlaneSkin from the active plane's Skins.
        Texture mainTexture = AirportManager.Instance.CurrentActivePlane.Skins[AirportManager.Instance.CurrentActivePlaneSkin];

        material.mainTexture = mainTexture;
    }

}
