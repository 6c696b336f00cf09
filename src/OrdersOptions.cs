/*
 * Builds the race-orders menu for one driver, with three buttons each for fuel, tires and
 * aggression, plus a label naming the combined strategy. Each click handler passes one strategy
 * flag to the matching DriverState setter and then calls SyncChildren, so the buttons and label
 * always reflect the driver's state after the change. SyncChildren locks the button whose flag the
 * driver currently has and flashes any button that desiredStrategy asks for but the driver has not
 * picked yet. The label text comes from a 3×3×3 table indexed by the fuel, tires and aggression
 * levels found in driver.currentStrategy.
 */
using UnityEngine;

public class OrdersOptions : MonoBehaviour
{
	public DriverState driver;

	/// <summary>
	/// Flag set of strategies to prompt for. Zero means no prompt, so no button flashes.
	/// </summary>
	public DriverState.Strategy desiredStrategy;

	public UILabel strategyName;

	public MenuButton2 fuelA;
	public MenuButton2 fuelB;
	public MenuButton2 fuelC;

	public MenuButton2 tiresA;
	public MenuButton2 tiresB;
	public MenuButton2 tiresC;

	public MenuButton2 aggressionA;
	public MenuButton2 aggressionB;
	public MenuButton2 aggressionC;

	/// <summary>
	/// Indexed as [fuel level, tires level, aggression level], each 0–2 in Save/Normal/Use
	/// (Low/Normal/High) order. Entries are passed to StringDB.Get, not shown directly.
	/// </summary>
	private readonly string[,,] kStrategyNames =
	{
		{{ "HOLD_BACK", "CONSERVE",  "GO_EASY"    },
		 { "CONSERVE",  "GO_EASY",   "GO_EASY"    },
		 { "GO_EASY",   "BALANCED",  "PUSH"       }},
		{{ "CONSERVE",  "GO_EASY",   "BALANCED"   },
		 { "GO_EASY",   "BALANCED",  "PUSH"       },
		 { "BALANCED",  "PUSH",      "PUSH_HARD"  }},
		{{ "GO_EASY",   "GO_EASY",   "PUSH"       },
		 { "BALANCED",  "PUSH",      "PUSH_HARD"  },
		 { "PUSH",      "PUSH_HARD", "ALL_OUT"    }},
	};

	private bool IsDesired(DriverState.Strategy strategyForButton)
	{
		// Every bit of the button's flag must be in desiredStrategy. A zero desiredStrategy is
		// ruled out first.
		return desiredStrategy != 0 && (desiredStrategy & strategyForButton) == strategyForButton;
	}

	private void ToggleButton(MenuButton2 button, DriverState.Strategy strategyForButton)
	{
		if (button != null) {
			// The button for the option the driver already has is locked, so it cannot be chosen
			// again. With no driver, every button is left unlocked.
			bool enable = driver != null && driver.StrategyIncludes(strategyForButton);
			button.locked = enable;

			if (button.flasher != null) {
				bool desired = IsDesired(strategyForButton);
				// Flashes only while the option is wanted but not yet chosen. Once the player
				// picks it, the lock turns the flash off.
				bool flashing = desired && !enable;
				button.flasher.SetFlashing(flashing);
			}

			// Called last so the button applies the locked state set above.
			button.SyncChildren();
		}
	}

	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		if (driver != null) {
			ToggleButton(fuelA, DriverState.Strategy.FuelSave);
			ToggleButton(fuelB, DriverState.Strategy.FuelNormal);
			ToggleButton(fuelC, DriverState.Strategy.FuelUse);
			ToggleButton(tiresA, DriverState.Strategy.TiresSave);
			ToggleButton(tiresB, DriverState.Strategy.TiresNormal);
			ToggleButton(tiresC, DriverState.Strategy.TiresUse);
			ToggleButton(aggressionA, DriverState.Strategy.AggressionLow);
			ToggleButton(aggressionB, DriverState.Strategy.AggressionNormal);
			ToggleButton(aggressionC, DriverState.Strategy.AggressionHigh);

			if (strategyName != null) {
				// Rebuilt from the driver's live strategy, not from desiredStrategy.
				strategyName.text = StrategyName(driver.currentStrategy);
			}
		}
	}

	private void SetFuelStrategy(DriverState.Strategy strategy)
	{
		if (driver != null) {
			// The driver changes first so that the SyncChildren that follows reads the new
			// strategy.
			driver.SetFuelStrategy(strategy);
			SyncChildren();
		}
	}

	private void SetTiresStrategy(DriverState.Strategy strategy)
	{
		if (driver != null) {
			driver.SetTiresStrategy(strategy);
			SyncChildren();
		}
	}

	private void SetAggressionStrategy(DriverState.Strategy strategy)
	{
		if (driver != null) {
			driver.SetAggressionStrategy(strategy);
			SyncChildren();
		}
	}

	private void OnFuelSave()           { SetFuelStrategy        (DriverState.Strategy.FuelSave);        }
	private void OnFuelNormal()         { SetFuelStrategy        (DriverState.Strategy.FuelNormal);      }
	private void OnFuelUse()            { SetFuelStrategy        (DriverState.Strategy.FuelUse);         }
	private void OnTiresSave()          { SetTiresStrategy       (DriverState.Strategy.TiresSave);       }
	private void OnTiresNormal()        { SetTiresStrategy       (DriverState.Strategy.TiresNormal);     }
	private void OnTiresUse()           { SetTiresStrategy       (DriverState.Strategy.TiresUse);        }
	private void OnAggressionLow()      { SetAggressionStrategy   (DriverState.Strategy.AggressionLow); }
	private void OnAggressionNormal()   { SetAggressionStrategy   (DriverState.Strategy.AggressionNormal); }
	private void OnAggressionHigh()     { SetAggressionStrategy(DriverState.Strategy.AggressionHigh); }

	private string StrategyName(DriverState.Strategy strategy)
	{
		// A level of -1 means no flag for that category was found.
		int fLevel = -1;
		int tLevel = -1;
		int gLevel = -1;

		if ((strategy & DriverState.Strategy.FuelSave) == DriverState.Strategy.FuelSave) {
			fLevel = 0;
		}
		if ((strategy & DriverState.Strategy.FuelNormal) == DriverState.Strategy.FuelNormal) {
			fLevel = 1;
		}
		// Checks run in ascending order, so if more than one flag in a group is set, the highest
		// level wins.
		if ((strategy & DriverState.Strategy.FuelUse) == DriverState.Strategy.FuelUse) {
			fLevel = 2;
		}

		if ((strategy & DriverState.Strategy.TiresSave) == DriverState.Strategy.TiresSave) {
			tLevel = 0;
		}
		if ((strategy & DriverState.Strategy.TiresNormal) == DriverState.Strategy.TiresNormal) {
			tLevel = 1;
		}
		if ((strategy & DriverState.Strategy.TiresUse) == DriverState.Strategy.TiresUse) {
			tLevel = 2;
		}

		if ((strategy & DriverState.Strategy.AggressionLow) == DriverState.Strategy.AggressionLow) {
			gLevel = 0;
		}
		if ((strategy & DriverState.Strategy.AggressionNormal) == DriverState.Strategy.AggressionNormal) {
			gLevel = 1;
		}
		if ((strategy & DriverState.Strategy.AggressionHigh) == DriverState.Strategy.AggressionHigh) {
			gLevel = 2;
		}

		// Any category with no flag gives the literal "None", which skips StringDB.
		if (fLevel < 0 || tLevel < 0 || gLevel < 0) {
			return "None";
		}

		// Example: FuelNormal, TiresUse and AggressionLow give [1, 2, 0], which is "BALANCED".
		return StringDB.Get(kStrategyNames[fLevel, tLevel, gLevel]);
	}
}
