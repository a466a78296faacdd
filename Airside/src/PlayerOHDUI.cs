/*
 * Overhead display for a player, holding Inspector references to the name, chat message, chat
 * image, store-bubble and blob graphics. Awake throws on the first missing reference, checking
 * them in groups, so a misconfigured prefab fails immediately. Once every check passes, it hides
 * the blob image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerOHDUI : MonoBehaviour
{
    public Text PlayerNameText;
    public CanvasGroup PlayerNameCanvasGroup;

    public Text ChatMessageText;
    public CanvasGroup ChatMessageCanvasGroup;

    public Image ChatMessageImage;
    public CanvasGroup ChatMessageImageCanvasGroup;

    public Image StoreBubbleImage;
    public Image StoreBubbleOverlayImage;

    public Image PlayerBlobImage;

    private void Awake()
    {
        if (PlayerNameCanvasGroup == null || PlayerNameText == null)
        {
            throw new Exception("PlayerOHDUI prefab requires a PlayerNameCanvasGroup and a Text component.");
        }
        if (ChatMessageCanvasGroup == null || ChatMessageText == null)
        {
            throw new Exception("PlayerOHDUI prefab requires a ChatMessageCanvasGroup and a text component.");
        }
        if (ChatMessageImageCanvasGroup == null || ChatMessageImage == null)
        {
            throw new Exception("PlayerOHDUI prefab requires a ChatMessageCanvasGroup and an image component.");
        }
        if (StoreBubbleImage == null || StoreBubbleOverlayImage == null)
        {
            throw new Exception("PlayerOHDUI prefab requires a Store-Bubble Image and an Overlay Image component.");
        }
        if (PlayerBlobImage == null)
        {
            throw new Exception("PlayerOHDUI prefab requires a Player blob Image.");
        }
        // Only reached when every reference above is present, so the blob always starts hidden on
        // a valid prefab.
        PlayerBlobImage.enabled = false;
    }
}
