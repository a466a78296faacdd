/*
 * Holds an avatar's appearance: gender, hair and skin color ids, and an item id for each
 * customisation class. It moves that data between three forms: PlayFab user data records
 * (UpdateCharacterData), a compact byte layout (SerializeToBytes and DeserializeFromBytes), and a
 * debug string. The byte layout is an int gender, the hair string, the skin string, an int count,
 * then count pairs of an int class and a string id, with strings in SerializationHelpers' format.
 * Writer and reader must keep exactly this order. Missing user data keys fall back to defaults.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

public class CharacterVisualData
{
    public enum CharacterGender
    {
        Male = 0,
        Female = 1,
    }

    public CharacterGender characterGender;
    public string HairColorItemId { get; set; }
    public string SkinColorItemId { get; set; }
    /// <summary>
    /// ToString and SerializeToBytes enumerate this without a null check, so it must be assigned,
    /// by UpdateCharacterData or DeserializeFromBytes, before either is called.
    /// </summary>
    public Dictionary<InventoryHelpers.InventoryItemClass, string> CustomisationItemIds { get; set; } // this is not filled in character creation for first time

    private const CharacterGender DEFAULT_GENDER = CharacterGender.Male;
    private const string DEFAULT_HAIR_COLOR_ITEM_ID = "Avatar_HairColor_Black";
    private const string DEFAULT_SKIN_COLOR_ITEM_ID = "Avatar_SkinColor_1";

    /// <summary>
    /// These key strings name the PlayFab user data entries for colors and gender; customisation
    /// items are keyed by their enum name instead.
    /// </summary>
    public const string HAIR_COLOR_ITEM_ID_KEY = "HairColorItemId";
    public const string SKIN_COLOR_ITEM_ID_KEY = "SkinColorItemId";

    public const string GENDER_KEY = "Gender";

    public override string ToString()
    {
        string stringOutput = string.Format("Gender: {0} - Skin: {1} - Hair Color: {2}.", characterGender, SkinColorItemId, HairColorItemId);
        foreach (var itemId in CustomisationItemIds)
        {
            stringOutput += string.Format(" - {0}: {1}", itemId.Key, itemId.Value);
        }
        return stringOutput;
    }

    public byte[] SerializeToBytes()
    {
        // BitConverter writes in the platform's byte order, and DeserializeFromBytes reads it back
        // the same way.
        byte[] characterGenderBytes = BitConverter.GetBytes((int)characterGender);
        byte[] hairColorItemIdBytes = SerializationHelpers.SerializeToBytes(HairColorItemId);
        byte[] skinColorItemIdBytes = SerializationHelpers.SerializeToBytes(SkinColorItemId);

        // Null or empty ids are dropped first, so the count written equals the pairs that follow.
        // For example, 5 classes with 2 empty ids write a count of 3.
        Dictionary<InventoryHelpers.InventoryItemClass, string> filteredCustomisationItemIds = new Dictionary<InventoryHelpers.InventoryItemClass, string>();
        foreach (var customisationItemId in CustomisationItemIds)
        {
            if (!string.IsNullOrEmpty(customisationItemId.Value))
            {
                filteredCustomisationItemIds.Add(customisationItemId.Key, customisationItemId.Value);
            }
        }
        byte[] customisationItemIdsCountBytes = BitConverter.GetBytes(filteredCustomisationItemIds.Count);
        // Concat is lazy; no bytes are copied until ToArray at the end.
        IEnumerable<byte> customisationItemIdsBytes = characterGenderBytes.Concat(hairColorItemIdBytes).Concat(skinColorItemIdBytes).Concat(customisationItemIdsCountBytes);

        foreach (var itemClassIdValuePair in filteredCustomisationItemIds)
        {
            byte[] inventoryItemClassBytes = BitConverter.GetBytes((int)itemClassIdValuePair.Key);
            byte[] itemIDBytes = SerializationHelpers.SerializeToBytes(itemClassIdValuePair.Value);

            customisationItemIdsBytes = customisationItemIdsBytes.Concat(inventoryItemClassBytes).Concat(itemIDBytes);
        }

        return customisationItemIdsBytes.ToArray();
    }

    /// <summary>
    /// bytesIndex is advanced past every field read, so the caller can keep reading later data from
    /// the same buffer at the returned position.
    /// </summary>
    public static CharacterVisualData DeserializeFromBytes(byte[] bytes, ref int bytesIndex)
    {
        CharacterVisualData characterVisualData = new CharacterVisualData();

        characterVisualData.characterGender = (CharacterGender)BitConverter.ToInt32(bytes, bytesIndex);
        bytesIndex += sizeof(int);

        characterVisualData.HairColorItemId = SerializationHelpers.DeserializeToString(bytes, ref bytesIndex);
        characterVisualData.SkinColorItemId = SerializationHelpers.DeserializeToString(bytes, ref bytesIndex);

        int customisationItemIdsCount = BitConverter.ToInt32(bytes, bytesIndex);
        bytesIndex += sizeof(int);
        characterVisualData.CustomisationItemIds = new Dictionary<InventoryHelpers.InventoryItemClass, string>();
        for (int i = 0; i < customisationItemIdsCount; i++)
        {
            InventoryHelpers.InventoryItemClass itemClass = (InventoryHelpers.InventoryItemClass)BitConverter.ToInt32(bytes, bytesIndex);
            bytesIndex += sizeof(int);

            string itemID = SerializationHelpers.DeserializeToString(bytes, ref bytesIndex);
            // Dictionary.Add throws on a repeated class. Output of SerializeToBytes cannot repeat
            // one, because it was written from a dictionary.
            characterVisualData.CustomisationItemIds.Add(itemClass, itemID);
        }

        return characterVisualData;
    }

    public void UpdateCharacterData(Dictionary<string, UserDataRecord> userData)
    {
        UpdateGenderData(userData);
        UpdateHairData(userData);
        UpdateSkinColorData(userData);
        // Gender is read first because the customisation defaults depend on it.
        UpdateCustomisationItemData(userData, characterGender);
    }

    private void UpdateGenderData(Dictionary<string, UserDataRecord> userData)
    {
        if (userData.ContainsKey(GENDER_KEY))
        {
            // Enum.Parse accepts a name such as "Female" or a numeric string such as "1"; an
            // unrecognised value throws.
            characterGender = (CharacterGender)Enum.Parse(typeof(CharacterGender), userData[GENDER_KEY].Value);
        }
        else
        {
            characterGender = DEFAULT_GENDER;
            TORBENIADebug.LogWarning("CharacterVisualData.UpdateGenderData() - No gender data found - set Default.");
        }
    }

    private void UpdateHairData(Dictionary<string, UserDataRecord> userData)
    {
        if (userData.ContainsKey(HAIR_COLOR_ITEM_ID_KEY))
        {
            HairColorItemId = userData[HAIR_COLOR_ITEM_ID_KEY].Value;
        }
        else
        {
            HairColorItemId = DEFAULT_HAIR_COLOR_ITEM_ID;
            TORBENIADebug.LogWarning("CharacterVisualData.UpdateHairData() - No hair item found - set Default.");
        }
    }

    private void UpdateSkinColorData(Dictionary<string, UserDataRecord> userData)
    {
        if (userData.ContainsKey(SKIN_COLOR_ITEM_ID_KEY))
        {
            SkinColorItemId = userData[SKIN_COLOR_ITEM_ID_KEY].Value;
        }
        else
        {
            SkinColorItemId = DEFAULT_SKIN_COLOR_ITEM_ID;
            TORBENIADebug.LogWarning("CharacterVisualData.UpdateSkinColorData() - No hair item found - set Default.");
        }
    }

    private void UpdateCustomisationItemData(Dictionary<string, UserDataRecord> userData, CharacterGender characterGender)
    {
        CustomisationItemIds = new Dictionary<InventoryHelpers.InventoryItemClass, string>();

        // Only classes in CustomisationItemValues are read, each looked up by its enum name as the
        // user data key.
        foreach (var itemClass in InventoryHelpers.CustomisationItemValues)
        {
            string itemClassName = itemClass.ToString();

            if (userData.ContainsKey(itemClassName))
            {
                CustomisationItemIds.Add(itemClass, userData[itemClassName].Value);
            }
            else
            {
                // Falls back to the default set for the gender; a class missing there gets no
                // entry at all rather than an empty one.
                var defaultItems = new Dictionary<InventoryHelpers.InventoryItemClass, string>(characterGender == CharacterGender.Male ? GameConstants.DefaultBoyItems : GameConstants.DefaultGirlItems);
                if (defaultItems.ContainsKey(itemClass))
                {
                    CustomisationItemIds.Add(itemClass, defaultItems[itemClass]);
                }
            }
        }
    }


}
