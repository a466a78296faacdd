/*
 * Combines the skinned meshes of a character's body-item children into one skinned mesh on this
 * object. It uses one texture atlas, one mask atlas and a single material whose shader colours
 * skin and hair. Awake creates that material and maps bone names and body-item slots, and Start
 * performs the first merge. RebuildCharacter and the Replace methods swap body items, which
 * require a new merge, and props, which are separate mesh renderers attached to joints and need no
 * merge. The rebuilding flag blocks overlapping rebuilds; Merge clears it, and so does a rebuild
 * that ends without merging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TORBENIA.UnityExtensions;
using static InventoryHelpers;
using UnityEngine;

public class SkinnedMeshCombiner : MonoBehaviour
{
    const string SKIN_COLOR_SHADER_PROPERTY_NAME = "_RColor";
    const string CLOTHES_COLOR_SHADER_PROPERTY_NAME = "_GColor";
    const string HAIR_COLOR_SHADER_PROPERTY_NAME = "_BColor";
    const string MASK_TEXTURE_SHADER_PROPERTY_NAME = "_MaskTex";
    const string MASKED_UNLIT_TEXTURE_SHADER_NAME = "Custom/MaskedUnlitRimShader";
    const string MIXAMORIG_ROOT_TRANSFORM_NAME = "mixamorig:Hips";
    const string INVISIBILITY_PROPERTY = "_RimToggle";

    /// <summary>
    /// Every transform under it, itself included, is indexed by name. Bones from each part are then
    /// resolved against this skeleton by name.
    /// </summary>
    public Transform rootBone;
    /// <summary>
    /// Holds one skinned renderer per body-item slot. Merge combines all of them in dictionary
    /// enumeration order.
    /// </summary>
    public Dictionary<InventoryItemClass, SkinnedMeshRenderer> skinnedMeshRenderers;
    /// <summary>
    /// Holds prop renderers by slot. A value is null after its prop has been removed.
    /// </summary>
    public Dictionary<InventoryItemClass, MeshRenderer> meshRenderers;
    /// <summary>
    /// The default skin tone is RGB (240, 175, 132) scaled to the 0–1 range.
    /// </summary>
    public Color skinTone = new Color(240.0f / 255.0f, 175.0f / 255.0f, 132.0f / 255.0f);
    public Color hairColor = Color.black;
    public LayerName layerName = LayerName.Avatar;
    /// <summary>
    /// Holds the item id per slot for both body and prop slots. Ids are compared ignoring case, and
    /// a null or empty id marks a prop slot that was emptied.
    /// </summary>
    public Dictionary<InventoryItemClass, string> equippedBodyItems = new Dictionary<InventoryItemClass, string>(CustomisationItemValues.Count);

    bool _isRebuildingCharacter;
    /// <summary>
    /// Created in SetSkinTone and shared by the main renderer. It owns the packed atlas and mask
    /// textures, which Merge destroys and replaces.
    /// </summary>
    Material _combinedMaterial;
    SkinnedMeshRenderer _mainSkinnedMeshRenderer;
    Dictionary<string, Transform> _mainCharacterBones;

    void Awake()
    {
        skinnedMeshRenderers = new Dictionary<InventoryItemClass, SkinnedMeshRenderer>();
        meshRenderers = new Dictionary<InventoryItemClass, MeshRenderer>();

        // SetSkinTone creates _combinedMaterial, so it must run before SetHairColor.
        SetSkinTone(skinTone);
        SetHairColor(hairColor);

        _mainSkinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        // Bones are mapped before the renderers are read, because Merge resolves every bone
        // through this map.
        InitializeBones();
        InitializeSkinnedMeshRenderers();
    }

    void Start()
    {
        Merge();

        if (gameObject.IsPlayerAvatar())
        {
            BuffManager.Instance.SpawnBuffs();
        }
    }

    public bool IsRebuildingCharacter
    {
        get
        {
            return _isRebuildingCharacter;
        }
    }

    /// <summary>
    /// Applies an outfit in three passes. Body items whose id differs from the equipped one are
    /// rebuilt, props are created or replaced, and the listed prop slots are emptied. Only a
    /// changed body item triggers Merge. Because the body contains no yield return, the whole
    /// rebuild finishes on the first step of the coroutine.
    /// </summary>
    public IEnumerator RebuildCharacter(List<BodyItem> updatedBodyItems, List<PropItem> updatedPropItems, List<InventoryItemClass> removedPropItemClasses)
    {
        // A call made while a rebuild is running returns at once, and its changes are dropped.
        if (_isRebuildingCharacter)
        {
            yield break;
        }

        _isRebuildingCharacter = true;
        bool shouldMerge = false;

        foreach (var currentBodyItem in updatedBodyItems)
        {
            if (currentBodyItem == null)
            {
                TORBENIADebug.Log(string.Format("SkinnedMeshCombiner.RebuildCharacter() - No item for a slot."));
            }
            else
            {
                // The comparison ignores case: an equipped id "Hair_01" against an incoming
                // "hair_01" counts as unchanged and is skipped.
                if (equippedBodyItems.ContainsKey(currentBodyItem.itemClass) &&
                    string.Compare(equippedBodyItems[currentBodyItem.itemClass], currentBodyItem.itemId, true) == 0)
                {
                    continue;
                }

                shouldMerge = true;
                CreateBodyItem(currentBodyItem);
            }
        }

        foreach (var currentPropItem in updatedPropItems)
        {
            if (currentPropItem == null)
            {
                // Empty slots will be populated with a null object, so should be safe to ignore them.
            }
            else if (equippedBodyItems.ContainsKey(currentPropItem.itemClass))
            {
                // A null or empty recorded id means RemovePropItem emptied the slot, so the prop
                // is equipped fresh.
                if (string.IsNullOrEmpty(equippedBodyItems[currentPropItem.itemClass]))
                {
                    TORBENIADebug.LogFormat("SkinnedMeshCombiner.RebuildCharacter - Equipping object at prop slot {0} with: {1}.", currentPropItem.itemClass, currentPropItem.itemId);
                    CreatePropItem(currentPropItem);
                }
                else if (string.Compare(equippedBodyItems[currentPropItem.itemClass], currentPropItem.itemId, true) == 0)
                {
                    TORBENIADebug.LogFormat("SkinnedMeshCombiner.RebuildCharacter - Item at prop slot: {0} - {1} was not replaced - keep old reference.", currentPropItem.itemClass, currentPropItem.itemId);
                }
                else
                {
                    TORBENIADebug.LogFormat("SkinnedMeshCombiner.RebuildCharacter - Replacing object at prop slot {0} with: {1}. Old one was: {2}.", currentPropItem.itemClass, currentPropItem.itemId, equippedBodyItems[currentPropItem.itemClass]);
                    CreatePropItem(currentPropItem);
                }
            }
            else
            {
                TORBENIADebug.LogFormat("SkinnedMeshCombiner.RebuildCharacter - Equipping object at prop slot {0} with: {1}.", currentPropItem.itemClass, currentPropItem.itemId);
                CreatePropItem(currentPropItem);
            }
        }

        // A slot that was never recorded, or was already emptied, is skipped with a log message.
        foreach (var currentPropItemClass in removedPropItemClasses)
        {
            // If the item does not exist in our character OR it exists but the item Id is empty.
            if (!equippedBodyItems.ContainsKey(currentPropItemClass) ||
                (equippedBodyItems.ContainsKey(currentPropItemClass) && string.IsNullOrEmpty(equippedBodyItems[currentPropItemClass])))
            {
                TORBENIADebug.LogFormat("SkinnedMeshCombiner.RebuildCharacter - Cannot remove prop item at slot {0} because the slot is not equipped.", currentPropItemClass);
                continue;
            }

            RemovePropItem(currentPropItemClass);
        }

        // Merge clears the rebuilding flag itself, so the reset below matters only when nothing
        // was merged.
        if (shouldMerge)
        {
            Merge();
            yield break;
        }

        _isRebuildingCharacter = false;
    }

    /// <summary>
    /// Replaces the item even when the same id is already equipped, and does not check the
    /// rebuilding flag. Merge then clears that flag.
    /// </summary>
    public void ReplaceSingleBodyItem(BodyItem currentBodyItem)
    {
        CreateBodyItem(currentBodyItem);
        Merge();
    }

    /// <summary>
    /// Props are not part of the combined mesh, so no merge follows.
    /// </summary>
    public void ReplaceSinglePropItem(PropItem currentPropItem)
    {
        CreatePropItem(currentPropItem);
    }

    /// <summary>
    /// Before the material exists, the colour is stored in the field for Awake to apply. After
    /// that, the colour goes straight to the material and the field keeps its old value.
    /// </summary>
    public void UpdateSkinTone(Color newSkinTone)
    {
        if (_combinedMaterial == null)
        {
            skinTone = newSkinTone;
            return;
        }

        _combinedMaterial.SetColor(SKIN_COLOR_SHADER_PROPERTY_NAME, newSkinTone);
    }

    public void UpdateHairColor(Color newHairColor)
    {
        if (_combinedMaterial == null)
        {
            hairColor = newHairColor;
            return;
        }

        _combinedMaterial.SetColor(HAIR_COLOR_SHADER_PROPERTY_NAME, newHairColor);
    }

    /// <summary>
    /// Flips the rim toggle on the body material and then writes the new state to every prop. Props
    /// therefore follow the body rather than being flipped one by one. Slots left null by
    /// RemovePropItem are skipped.
    /// </summary>
    public void ToggleInvisibility()
    {
        bool currentInvisibility = GetCurrentInvisState(_combinedMaterial);

        _combinedMaterial.SetFloat(INVISIBILITY_PROPERTY, currentInvisibility ? 0 : 1);

        foreach (var currentMeshRenderer in meshRenderers)
        {
            if (currentMeshRenderer.Value == null)
            {
                continue;
            }

            UpdateInvisState(currentMeshRenderer.Value.sharedMaterial, !currentInvisibility);
        }
    }

    /// <summary>
    /// Each child skinned renderer goes to the slot of the nearest BodyItem on itself or a parent,
    /// and renderers with no such BodyItem are skipped. A later renderer in a slot that is already
    /// filled replaces the earlier one.
    /// </summary>
    void InitializeSkinnedMeshRenderers()
    {
        var currentSkinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var currentSkinnedMeshRenderer in currentSkinnedMeshRenderers)
        {
            var currentBodyItem = currentSkinnedMeshRenderer.GetComponentInParent<BodyItem>();
            if (currentBodyItem == null)
            {
                continue;
            }

            if (skinnedMeshRenderers.ContainsKey(currentBodyItem.itemClass))
            {
                skinnedMeshRenderers[currentBodyItem.itemClass] = currentSkinnedMeshRenderer;
            }
            else
            {
                skinnedMeshRenderers.Add(currentBodyItem.itemClass, currentSkinnedMeshRenderer);
            }

            equippedBodyItems.Add(currentBodyItem.itemClass, currentBodyItem.itemId);
        }

        // If this object had no skinned renderer, one is added so that Merge has a target.
        if (_mainSkinnedMeshRenderer == null)
        {
            _mainSkinnedMeshRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
        }
    }

    void InitializeBones()
    {
        var bones = rootBone.GetComponentsInChildren<Transform>();
        _mainCharacterBones = new Dictionary<string, Transform>(bones.Length);
        foreach (var currentBone in bones)
        {
            _mainCharacterBones.Add(currentBone.name, currentBone);
        }
    }

    /// <summary>
    /// Also creates the combined material, named after this object. Calling it again would replace
    /// the material and its textures.
    /// </summary>
    void SetSkinTone(Color newSkinTone)
    {
        _combinedMaterial = new Material(Shader.Find(MASKED_UNLIT_TEXTURE_SHADER_NAME)) { name = gameObject.name };
        _combinedMaterial.SetColor(SKIN_COLOR_SHADER_PROPERTY_NAME, newSkinTone);
    }

    void SetHairColor(Color hairColor)
    {
        _combinedMaterial.SetColor(HAIR_COLOR_SHADER_PROPERTY_NAME, hairColor);
    }

    /// <summary>
    /// Rebuilds the combined mesh from all slot renderers. It collects bones and combine instances
    /// in slot order, packs the main and mask textures into atlases, and moves each mesh's UVs into
    /// its atlas rectangle. It then replaces the old mesh and textures on the main renderer. Slot
    /// renderers are disabled, so only the combined result is drawn.
    /// </summary>
    void Merge()
    {
        TORBENIADebug.Log(string.Format("SkinnedMeshCombiner.Merge() - Merging at {0}.", DateTime.Now));

        var uvLength = 0;
        var materialTextures = new List<Texture2D>();
        var materialMaskTextures = new List<Texture2D>();
        var bones = new List<Transform>();
        var combine = new List<CombineInstance>();
        var timing = Time.realtimeSinceStartup;

        // Collect information about all combined renderers.
        var currentVerticieUVCount = 0;

        foreach (var currentSkinnedMeshRenderer in skinnedMeshRenderers.Values)
        {
            uvLength += currentSkinnedMeshRenderer.sharedMesh.subMeshCount;
        }

        foreach (var currentSkinnedMeshRenderer in skinnedMeshRenderers.Values)
        {
            foreach (var currentBone in currentSkinnedMeshRenderer.bones)
            {
                // Each bone is matched by name to this character's skeleton. An unknown name logs
                // an error and adds null.
                bones.Add(GetBone(currentBone.name));
            }

            var currentSharedMaterial = currentSkinnedMeshRenderer.sharedMaterial;
            // Only renderers with a main texture add to the atlas. A mask is added only when that
            // material has a _MaskTex property, so the mask list can be shorter than the texture
            // list.
            if (currentSharedMaterial.mainTexture != null)
            {
                var currentTexture = currentSharedMaterial.mainTexture as Texture2D;
                materialTextures.Add(currentTexture);

                if (currentSharedMaterial.HasProperty(MASK_TEXTURE_SHADER_PROPERTY_NAME))
                {
                    materialMaskTextures.Add(currentSharedMaterial.GetTexture(MASK_TEXTURE_SHADER_PROPERTY_NAME) as Texture2D);
                }
            }

            // Store information about this verticie.
            var currentCombineInstance = new CombineInstance { mesh = currentSkinnedMeshRenderer.sharedMesh };
            // The running total sets the length of the combined UV array. With meshes of 300 and
            // 200 UVs, the second mesh's UVs start at index 300.
            currentVerticieUVCount += currentSkinnedMeshRenderer.sharedMesh.uv.Length;

            currentCombineInstance.transform = currentSkinnedMeshRenderer.transform.localToWorldMatrix;
            combine.Add(currentCombineInstance);

            // Disable the currently attached SkinnedMeshRenderer.
            currentSkinnedMeshRenderer.enabled = false;
        }

        // Create a texture.
        var packedTexture = new Texture2D(1024, 512);
        // Pack rects come back in the order of materialTextures, one per renderer with a texture;
        // the UV loop below advances through them only for renderers that have a main texture.
        var packedUVs = packedTexture.PackTextures(materialTextures.ToArray(), 0);

        // The previous atlas is destroyed before it is replaced, so repeated merges do not keep
        // old textures alive.
        if (_combinedMaterial.mainTexture != null)
        {
            Destroy(_combinedMaterial.mainTexture);
        }

        // PackTextures returns one rectangle per input in the atlas's 0–1 UV space and can resize
        // the atlas to fit. The 1024x512 size is only a starting point.
        _combinedMaterial.mainTexture = packedTexture;

        // Create a texture for Mask textures. NOTE:  This will create white sections if the masks are the same texture.  Playing around with Unity settings will likely fix this.
        var packedMaskTexture = new Texture2D(1024, 512);       
        packedMaskTexture.PackTextures(materialMaskTextures.ToArray(), 0);

        var currentMaterialMaskTexture = _combinedMaterial.GetTexture(MASK_TEXTURE_SHADER_PROPERTY_NAME);
        if (currentMaterialMaskTexture != null)
        {
            Destroy(currentMaterialMaskTexture);
        }

        _combinedMaterial.SetTexture(MASK_TEXTURE_SHADER_PROPERTY_NAME, packedMaskTexture);

        // The array is sized to the total UV count, so it lines up with the vertices of the
        // combined mesh. The combine list and this array follow the same dictionary order.
        var uvs = new Vector2[currentVerticieUVCount];

        // Adjust Meshes UVs to fit the Texture.
        var uvIndex = 0;
        var packedTexturesIndex = 0;
        foreach (var currentSkinnedMeshRenderer in skinnedMeshRenderers.Values)
        {
            var currentUV = currentSkinnedMeshRenderer.sharedMesh.uv;

            // Renderers without a main texture keep zero UVs but still advance uvIndex. This keeps
            // later meshes aligned with their own vertices and leaves packedTexturesIndex on the
            // next packed rectangle.
            if (currentSkinnedMeshRenderer.sharedMaterial.mainTexture == null)
            {
                uvIndex += currentUV.Length;
                continue;
            }

            for (var j = 0; j < currentUV.Length; j++)
            {
                // Each UV is scaled into its atlas rectangle: with xMin 0.5, xMax 1.0 and u = 0.2,
                // the new u is 0.6.
                uvs[j + uvIndex].x = Mathf.Lerp(packedUVs[packedTexturesIndex].xMin, packedUVs[packedTexturesIndex].xMax, currentUV[j].x);
                uvs[j + uvIndex].y = Mathf.Lerp(packedUVs[packedTexturesIndex].yMin, packedUVs[packedTexturesIndex].yMax, currentSkinnedMeshRenderer.sharedMesh.uv[j].y);
            }

            uvIndex += currentUV.Length;
            packedTexturesIndex++;
        }

        if (_mainSkinnedMeshRenderer.sharedMesh != null)
        {
            // The old combined mesh is destroyed before a new one is made, so no mesh is left
            // behind on each merge.
            Destroy(_mainSkinnedMeshRenderer.sharedMesh);
        }

        _mainSkinnedMeshRenderer.sharedMesh = new Mesh();
        // Merging submeshes leaves a single submesh that the one combined material covers. The
        // false argument makes CombineMeshes ignore the transform matrices set above, so vertices
        // keep each mesh's own coordinates.
        _mainSkinnedMeshRenderer.sharedMesh.CombineMeshes(combine.ToArray(), true, false);
        // The UVs are assigned after combining so they overwrite the UVs that CombineMeshes
        // copied.
        _mainSkinnedMeshRenderer.sharedMesh.uv = uvs;
        _mainSkinnedMeshRenderer.bones = bones.ToArray();
        _mainSkinnedMeshRenderer.sharedMaterial = _combinedMaterial;
        // Bounds are recalculated because the new mesh's geometry differs from whatever was there
        // before.
        _mainSkinnedMeshRenderer.sharedMesh.RecalculateBounds();

        // Change layer.
        gameObject.layer = LayerMask.NameToLayer(layerName.ToString());

        // Clearing the flag here ends any rebuild, including one started by RebuildCharacter.
        _isRebuildingCharacter = false;

        TORBENIADebug.Log("SkinnedMeshCombiner.Merge - Rebuilding character took: " + (Time.realtimeSinceStartup - timing) * 1000.0f + " ms");
    }

    /// <summary>
    /// Makes a recoloured copy of a renderer's texture, pixel by pixel. Where the mask is pure
    /// black, the original colour is kept. Pure red, green or blue take the material's skin,
    /// clothes or hair colour. Any other mask colour leaves the new pixel at its initial value.
    /// Both textures must be readable for GetPixel to work.
    /// </summary>
    Texture2D CreateTextureFromMaskAndShaderColors(SkinnedMeshRenderer currentSkinnedMeshRenderer)
    {
        var originalTexture = currentSkinnedMeshRenderer.GetComponent<Renderer>().material.mainTexture as Texture2D;
        var maskTexture = currentSkinnedMeshRenderer.material.GetTexture(MASK_TEXTURE_SHADER_PROPERTY_NAME) as Texture2D;

        if (originalTexture == null || maskTexture == null)
        {
            TORBENIADebug.LogError(string.Format("TEXTURE/ MASK TEXTURE CANNOT BE NULL ON: {0}", currentSkinnedMeshRenderer));
            return null;
        }

        var skinColor = currentSkinnedMeshRenderer.material.GetColor(SKIN_COLOR_SHADER_PROPERTY_NAME);
        var clothesColor = currentSkinnedMeshRenderer.material.GetColor(CLOTHES_COLOR_SHADER_PROPERTY_NAME);
        var hairColor = currentSkinnedMeshRenderer.material.GetColor(HAIR_COLOR_SHADER_PROPERTY_NAME);
        var textureToReturn = new Texture2D(originalTexture.width, originalTexture.height);

        for (var i = 0; i < originalTexture.width; i++)
        {
            for (var j = 0; j < originalTexture.height; j++)
            {
                var maskColor = maskTexture.GetPixel(i, j);

                if (maskColor == Color.black)
                {
                    textureToReturn.SetPixel(i, j, originalTexture.GetPixel(i, j));
                    continue;
                }

                if (maskColor == Color.red)
                {
                    textureToReturn.SetPixel(i, j, skinColor);
                }

                if (maskColor == Color.green)
                {
                    textureToReturn.SetPixel(i, j, clothesColor);
                }

                if (maskColor == Color.blue)
                {
                    textureToReturn.SetPixel(i, j, hairColor);
                }
            }
        }

        return textureToReturn;
    }

    /// <summary>
    /// Returns null after logging when the name is unknown, which puts a null entry in the combined
    /// bone list.
    /// </summary>
    Transform GetBone(string boneName)
    {
        if (_mainCharacterBones.ContainsKey(boneName))
        {
            return _mainCharacterBones[boneName];
        }

        TORBENIADebug.LogError(string.Format("Bone: {0} not found.", boneName));

        return null;
    }

    /// <summary>
    /// Instantiates the new item beside the current slot renderer's parent object, at zero local
    /// offset, and destroys that parent. It then records the new renderer and id. The slot must
    /// already exist in skinnedMeshRenderers, because the dictionary indexer throws on a missing
    /// key.
    /// </summary>
    void CreateBodyItem(BodyItem currentBodyItem)
    {
        var instantiatedGameoBject = Instantiate(currentBodyItem.gameObject);
        if (instantiatedGameoBject != null)
        {
            // Remove current item.
            var parentResource = skinnedMeshRenderers[currentBodyItem.itemClass].transform.parent;
            instantiatedGameoBject.name = currentBodyItem.itemId;
            instantiatedGameoBject.transform.SetParent(parentResource.parent);
            instantiatedGameoBject.transform.localPosition = Vector3.zero;
            instantiatedGameoBject.transform.localRotation = Quaternion.identity;

            // Destroy is deferred to the end of the frame. The old part still exists during this
            // call, but it is already out of the dictionary, so a Merge that follows ignores it.
            Destroy(parentResource.gameObject);

            skinnedMeshRenderers[currentBodyItem.itemClass] = instantiatedGameoBject.GetComponentInChildren<SkinnedMeshRenderer>();
            equippedBodyItems[currentBodyItem.itemClass] = currentBodyItem.itemId;
        }
    }

    /// <summary>
    /// Clones the prop and destroys the slot's previous prop. It attaches the clone to the named
    /// joint under the hips transform, which must be a direct child of this object, and copies the
    /// body's current invisibility state onto the clone.
    /// </summary>
    void CreatePropItem(PropItem currentPropItem)
    {
        var instantiatedGameoBject = Instantiate(currentPropItem.gameObject);
        if (instantiatedGameoBject != null)
        {
            instantiatedGameoBject.name = currentPropItem.itemId;

            if (meshRenderers.ContainsKey(currentPropItem.itemClass) && meshRenderers[currentPropItem.itemClass] != null)
            {
                // The renderer's parent object is the one destroyed, so a prop's MeshRenderer is
                // expected to sit on a child of the prop's root.
                Destroy(meshRenderers[currentPropItem.itemClass].transform.parent.gameObject);
            }

            var root = transform.Find(MIXAMORIG_ROOT_TRANSFORM_NAME);
            instantiatedGameoBject.transform.parent = root.FindInHierarchy(currentPropItem.GetJointName());
            // The source prop's own local position, rotation and scale become the clone's offset
            // from its joint.
            instantiatedGameoBject.transform.localPosition = currentPropItem.transform.localPosition;
            instantiatedGameoBject.transform.localRotation = currentPropItem.transform.localRotation;
            instantiatedGameoBject.transform.localScale = currentPropItem.transform.localScale;
            instantiatedGameoBject.SetLayerHierarchically(layerName.ToString());

            meshRenderers[currentPropItem.itemClass] = instantiatedGameoBject.GetComponentInChildren<MeshRenderer>();
            equippedBodyItems[currentPropItem.itemClass] = currentPropItem.itemId;

            var currentInvisibilityValue = GetCurrentInvisState(_combinedMaterial);
            // Reading material gives the clone its own material instance, which is then set to the
            // same rim state as the body.
            UpdateInvisState(meshRenderers[currentPropItem.itemClass].material, currentInvisibilityValue);
        }
    }

    /// <summary>
    /// Sets the renderer and id to null instead of removing the keys. RebuildCharacter and
    /// ToggleInvisibility read these nulls as an empty slot.
    /// </summary>
    void RemovePropItem(InventoryItemClass removedPropItemClass)
    {
        if (meshRenderers.ContainsKey(removedPropItemClass) && meshRenderers[removedPropItemClass] != null)
        {
            Destroy(meshRenderers[removedPropItemClass].transform.parent.gameObject);
        }

        meshRenderers[removedPropItemClass] = null;
        equippedBodyItems[removedPropItemClass] = null;
    }

    bool GetCurrentInvisState(Material material)
    {
        // The material counts as invisible only when the rim toggle float is exactly 1.
        return material.GetFloat(INVISIBILITY_PROPERTY) == 1;
    }

    void UpdateInvisState(Material material, bool currentInvisibility)
    {
        // The flag is the state to apply: true writes 1 and false writes 0.
        material.SetFloat(INVISIBILITY_PROPERTY, currentInvisibility ? 1 : 0);
    }
}
