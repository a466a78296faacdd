/*
 * Owns the top and bottom HUD panels found among its children and shows or hides them together.
 * The first time each panel is toggled, every element on it is made non-interactive. Emotes,
 * Lanyard and Smartphone are switched back on, and the spare-part display refreshed, whenever
 * player data arrives or the inventory changes. Chat and Map stay locked until other code enables
 * them, as MapButtonUI does for Map once connected.
 */
using System;
using UnityEngine;

using TORBENIA.UnityExtensions;

public class PlayerHUDUI : MonoBehaviour
{
    public PlayerHUDBottomBarPanelUI BottomBarPanelUI { get; private set; }
    public PlayerHUDTopBarPanelUI TopBarPanelUI { get; private set; }

    private bool _showingTopBarFirstTime;
    private bool _showingBottomBarFirstTime;
    private void Awake()
    {
        BottomBarPanelUI = GetComponentInChildren<PlayerHUDBottomBarPanelUI>();
        this.CheckReferenceSet(BottomBarPanelUI);
        TopBarPanelUI = GetComponentInChildren<PlayerHUDTopBarPanelUI>();
        this.CheckReferenceSet(TopBarPanelUI);
        _showingBottomBarFirstTime = true;
        _showingTopBarFirstTime = true;
    }

    private void Start()
    {
        // PlayerDataManager.Instance is dereferenced without a check, so it must exist by Start.
        // Unsubscribing in OnDestroy has the same need.
        PlayerDataManager.Instance.OnInventoryChanged += OnGetUserDataObtained;
        PlayerDataManager.Instance.OnGetUserDataObtained += OnGetUserDataObtained;
    }

    private void OnDestroy()
    {
        PlayerDataManager.Instance.OnInventoryChanged -= OnGetUserDataObtained;
        PlayerDataManager.Instance.OnGetUserDataObtained -= OnGetUserDataObtained;
    }

    public void ShowPlayerHUDUI(bool show)
    {        
        ToggleBottomBar(show);
        ToggleTopBar(show);
    }

    /// <summary>
    /// One handler serves both events, so an inventory change re-enables the same three bottom-bar
    /// elements as a full data load.
    /// </summary>
    private void OnGetUserDataObtained()
    {
        BottomBarPanelUI.ToggleElementInteraction(PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement.Emotes, true);
        BottomBarPanelUI.ToggleElementInteraction(PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement.Lanyard, true);
        BottomBarPanelUI.ToggleElementInteraction(PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement.Smartphone, true);

        TopBarPanelUI.SparePartUI.UpdatePartState();
    }
    private void ToggleBottomBar(bool show)
    {
        BottomBarPanelUI.gameObject.SetActive(show);

        // The lock applies on the first call, whether show is true or false, and never again.
        // Later toggles keep whatever interactivity was set since then.
        if (_showingBottomBarFirstTime)
        {
            _showingBottomBarFirstTime = false;
            foreach (PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement element in Enum.GetValues(typeof(PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement)))
            {
                BottomBarPanelUI.ToggleElementInteraction(element, false);
            }            
        }
    }
    private void ToggleTopBar(bool show)
    {
        TopBarPanelUI.gameObject.SetActive(show);

        if (_showingTopBarFirstTime)
        {
            _showingTopBarFirstTime = false;
            foreach (PlayerHUDTopBarPanelUI.PlayerHUDTopBarElement element in Enum.GetValues(typeof(PlayerHUDTopBarPanelUI.PlayerHUDTopBarElement)))
            {
                TopBarPanelUI.ToggleElementInteraction(element, false);
            }
        }
    }
}
