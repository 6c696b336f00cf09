/*
 * Shows a popup that offers boost packs for one upgrade attribute. Each pack pairs a race count
 * with a bucks cost, parsed from a "races:cost;..." string. Activate records the attribute and
 * pushes the popup, and activation binds the parsed specs to the pack widgets by index and loads
 * the combo banner. Selecting a pack updates the prompt label, buying one credits boosts, saves
 * and closes the popup, and deactivation unloads textures.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BoostPurchasePopup : BasicPopup
{
    public delegate void    OnBucksPurchasedDelegate();

    /// <summary>
    /// Replaces the pack list, so "5:15;12:25" yields two specs; OnBecameActive applies them to the
    /// widgets the next time the popup opens.
    /// </summary>
    public void ParsePackDataFromString( string data )
    {
        packSpecifications.Clear();
        packSpecifications = BoostPackSpecification.ParsePackDetailsFromString( data );
    }

    private class BoostPackSpecification
    {
        public BoostPackSpecification(){}

        public static IList<BoostPackSpecification> ParsePackDetailsFromString( string value )
        {
            List<BoostPackSpecification> val = new List<BoostPackSpecification>();

            // Each ';'-separated entry must be exactly two integers joined by ':'. Any other
            // entry, including the empty one left by a trailing ';', is skipped, so an empty
            // string yields an empty list.
            string[] entries = value.Split( ";"[0] );
            foreach( string entry in entries )
            {
                BoostPackSpecification newSpecification = new BoostPackSpecification();

                string[] values = entry.Split( ":"[0] );
                if ( values.Length == 2 && Int32.TryParse( values[0], out newSpecification.numberOfRaces ) && Int32.TryParse( values[1], out newSpecification.costInBucks ) )
                {
                    val.Add( newSpecification );
                }
            }

            return val;
        }

        public int              numberOfRaces;
        public int              costInBucks;
    }

    /// <summary>
    /// Parses to three specs: 3 races for 10 bucks, 10 races for 20, and 25 races for 30.
    /// </summary>
    private const string kDefaultPackSpecifications = "3:10;10:20;25:30";

    private IList<BoostPackSpecification> packSpecifications = BoostPackSpecification.ParsePackDetailsFromString( kDefaultPackSpecifications );

    public BoostPack[]      packs;
    public OnBucksPurchasedDelegate   purchasedDelegate;
    public StoreCommunicationPopup  communicatingPopup;
    private IInAppPurchaseValidator validatorInstance;
    private UpgradeAttributeType    typeBeingPurchased;

    private const string    kPopupName = "BoostPurchasePopup";
    
    public static BoostPurchasePopup FindInstance( FrontEnd frontEnd )
    {
        return frontEnd.FindPopup( kPopupName ) as BoostPurchasePopup;
    }

    public UILabel 			    crewChieflabel;
    
    public void Activate( UpgradeAttributeType attributeType )
    {
        // Stored before pushing so that pack setup and OnPackPurchased both use this attribute.
        this.typeBeingPurchased = attributeType;
        frontEnd.PushPopup( name, true );
    }

    protected override void OnBecameInactive()
    {
        base.OnBecameInactive();
        
        // Unload textures.
        for ( int i = 0; i < packs.Length; ++i )
        {
            packs[i].Unload();
        }
        // Unload textures.
        if (comboButtonBackdrop != null && comboButtonBackdrop.mainTexture != null)
        {
            Resources.UnloadAsset(comboButtonBackdrop.mainTexture);
            comboButtonBackdrop.mainTexture = null;
        }
    }
    
    protected override void OnBecameActive()
    {
		if ( crewChieflabel != null )
		{
			crewChieflabel.text = StringDB.Get( "BOOST_PURCHASE_PROMPT" );
		}
		
		for ( int i = 0; i < packs.Length; ++i )
        {
			// Widgets beyond the spec count are hidden, and specs beyond the widget count are
			// ignored.
			if ( i >= packSpecifications.Count )
			{
				packs[i].gameObject.SetActive( false );
				continue;
			}
			packs[i].Setup(
                packSpecifications[i].costInBucks,
                packSpecifications[i].numberOfRaces,
				typeBeingPurchased,
                communicatingPopup);
        }
		
		if ( comboButtonBackdrop != null )
        {
            comboButtonBackdrop.mainTexture = Resources.Load("Consumables/banner_special_combo") as Texture2D;
        }
		
        SyncChildren();
    }

    private void SyncChildren()
    {
        foreach ( BoostPack val in packs )
        {
            val.SyncChildren();
			
			// The label ends up showing the last selected pack's description, or keeps the prompt
			// if no pack is selected.
			if (val.selected && (crewChieflabel != null))
			{
				crewChieflabel.text = val.PackDescription;
			}
        }
    }
    
    private void ClearSelection()
    {
        foreach ( BoostPack val in packs )
        {
            val.selected = false;
        }
    }

    public void OnPackSelected( BoostPack pack )
    {
        // Clearing first leaves only this pack selected among the popup's packs.
        ClearSelection();
        pack.selected = true;
        SyncChildren();
    }
    
    public void OnPackPurchased( BoostPack pack )
    {
		// The boosts credited equal the pack's own race count, and they are saved before the popup
		// dismisses itself.
		GameState.PlayState.AddConsumableBoostsForAttribute( typeBeingPurchased, pack.RacesInPack );

        GameState.PlayState.Save();
        
        DismissSelf();
    }

    public UITexture comboButtonBackdrop;
    public void OnComboButtonPressed()
    {
		// Does nothing if the front end has no combo popup.
		ComboPurchasePopup popup = ComboPurchasePopup.FindInstance( frontEnd );
        if ( popup != null )
        {
            popup.Activate();
        }
    }
}
