/*
 * Keeps the tab buttons of one tab bar and tracks which tab is selected. Buttons register
 * themselves from OverviewTabButton.Awake. Activate then supplies a style query and a change
 * callback and re-styles every button. A click on a different tab updates the selection, re-styles
 * all buttons, and then calls the callback with the old and new tab.
 */
using System.Collections.Generic;
using UnityEngine;

public class OverviewTabSet : MonoBehaviour
{
    private ButtonStyleDelegate tabButtonStyleQuery;
    private TabChangedDelegate onTabChanged;
    public Tab currentlySelectedTab = Tab.Grid;
    private Dictionary<Tab, OverviewTabButton> tabButtons = new Dictionary<Tab, OverviewTabButton>();

    public void SyncChildren()
    {
        foreach (OverviewTabButton button in this.tabButtons.Values)
        {
            bool tabSelected = this.currentlySelectedTab == button.tab;
            // Without a style query, every button counts as Enabled.
            ButtonStyle enabled = ButtonStyle.Enabled;
            if (this.tabButtonStyleQuery != null)
            {
                enabled = this.tabButtonStyleQuery(button.tab);
            }
            button.UpdateStyle(tabSelected, enabled);
        }
    }

    public void RegisterTabButton(Tab tab, OverviewTabButton button)
    {
        if (!this.tabButtons.ContainsKey(tab))
        {
            this.tabButtons.Add(tab, button);
        }
        else
        {
            // A second button for the same tab is logged and ignored, and the first one stays
            // registered.
            DebugOut.LogError("Trying to register tab button more than once: " + tab);
        }
    }

    public void Activate(ButtonStyleDelegate _tabButtonStyleQuery, TabChangedDelegate _onTabChanged)
    {
        this.tabButtonStyleQuery = _tabButtonStyleQuery;
        this.onTabChanged = _onTabChanged;
        this.SyncChildren();
    }

    public void OnTabButtonClicked(Tab tab)
    {
        // Clicking the current tab does nothing, so the callback is only ever called with two
        // different tabs.
        if (this.currentlySelectedTab != tab)
        {
            Tab currentlySelectedTab = this.currentlySelectedTab;
            this.currentlySelectedTab = tab;
            this.SyncChildren();
            if (this.onTabChanged != null)
            {
                this.onTabChanged(currentlySelectedTab, tab);
            }
        }
    }

    public enum ButtonStyle
    {
        Disabled,
        Enabled,
        Flashing
    }

    public delegate OverviewTabSet.ButtonStyle ButtonStyleDelegate(OverviewTabSet.Tab tab);

    public enum Tab
    {
        None = -1,
        Tactics = 0,
        Pitting = 1,
        Map = 2,
        Grid = 3,
        Opponent = 4
    }

    public delegate void TabChangedDelegate(OverviewTabSet.Tab oldTab, OverviewTabSet.Tab newTab);
}
