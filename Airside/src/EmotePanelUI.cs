/*
 * Panel of emote buttons. The first show through Toggle builds one button for every EmoteItem
 * resource; later shows and hides only switch the GameObject. Catalog holds the emote ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmotePanelUI : ButtonControlledScrollablePanel
{
    public bool Toggle
    {
        get { return gameObject.GetActive(); }
        set
        {
            if (value && !Loaded)
            {
                Populate(InventoryHelpers.InventoryItemClass.Emote);
                Loaded = true;
            }

            gameObject.SetActive(value);
        }
    }

    protected override void Populate(InventoryHelpers.InventoryItemClass inventoryClass)
    {
        EmoteItem[] allEmotes = EmoteHelper.GetAllResources();

        Catalog = new List<string>();
        for (int index = 0; index < allEmotes.Length; index++)
        {
            Catalog.Add(allEmotes[index].itemId);
        }

        // ScrollStep is computed from the total number of emotes, because every emote gets a
        // button.
        base.Populate(inventoryClass);

        for (var i = 0; i < Catalog.Count; ++i)
        {
            //instantiate
            var newMenuItemUI = Instantiate(ButtonTemplate).GetComponent<EmoteMenuItemUI>();

            //parse asset
            var resourcePath = EmoteHelper.GetResourcePath(Catalog[i]);
            // The asset is loaded again by its id path and handed to the button, which reads its
            // icon, costume set and collision type from it.
            var emoteItem = Resources.Load<EmoteItem>(resourcePath);

            newMenuItemUI.transform.SetParent(ContentTransform);
            // Scale is reset to one after reparenting so the parent's scale does not carry over.
            newMenuItemUI.transform.localScale = Vector3.one;

            //store data
            newMenuItemUI.Id = Catalog[i];
            newMenuItemUI.EmoteItem = emoteItem;

            //rename
            newMenuItemUI.name = emoteItem.itemId;
        }
    }
}
