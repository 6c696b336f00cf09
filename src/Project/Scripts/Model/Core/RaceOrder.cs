using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;

/// <summary>
/// Manages the order of drivers that can be en route to the screen.
/// </summary>
public class RaceOrder : MonoBehaviour
{
    public delegate void OnChangedDelegate();

    #region Inspector vars

    /// <summary>
    /// Reference to the driver manager object.
    /// </summary>
    public DriverManager driverManager;

    /// <summary>
    /// Occurs when the race order changes.
    /// </summary>
    public event OnChangedDelegate OnChanged;

    #endregion

    /// <summary>
    /// The current driver ordering - and the state of that driver. We can optimise things by caching this and only
    /// updating it when we need to - using UpdateOrder.
    /// An array will be returned since the OnChanged delegate will call code that shouldn't have access to the internal list
    /// and we're better off returning a straight array copy - we'll never need to add or remove an element.
    /// </summary>
    public DriverState[] order = new DriverState[0];

    /// <summary>
    /// Driver ordering
    /// </summary>
    private List<Int32> driverOrder = new List<Int32>();

    /// <summary>
    /// Occurs at the beginning of the first frame the MonoBehaviour is active in.
    /// </summary>
    void Start()
    {
        if (this.driverManager == null)
            throw new MissingReferenceException("RaceOrder needs to have a driverManager");
    }

    /// <summary>
    /// Initialises the ordering of all the drivers.
    /// </summary>
    /// <param name="weekendSeed">The seed to use when generating the initial order.</param>
    /// <param name="_currentDriver">The currently controlled driver's details.</param>
    /// <param name="driversToExclude">Driver numbers of anyone we want to exclude from the grid. Used when e.g. a driver is retiring.</param>
    public void InitialiseForRace(Int32 weekendSeed, DriverState _currentDriver, IList<Int32> driversToExclude)
    {
        // This may seem complicated, but the idea is that once we know the "pack" ordering (i.e. where everyone is relative to everyone else except the Player), we
        // can just use move the player forwards or backwards in that list. If the driver count changes dynamically during the race (e.g. someone retires), we'll
        // want to keep the player where they are relatively to the other drivers - not exactly in race position.
        this.driverOrder.Clear();

        // Shuffle up the drivers. And, since the only thing that we ever do modify the driver order (by swapping drivers, or player assignment for the purposes of a result)
        // using items in the driverManager, order shouldn't matter that much.
        this.driverOrder.AddRange(this.driverManager.driverList.InitialDriverOrder(weekendSeed));

        // Find our player driver and put them (temporarily) at the end of the list.
        this.CurrentDriver = _currentDriver;
        this.driverOrder.Remove(this.CurrentDriver.DriverNumber);
        this.driverOrder.Add(this.CurrentDriver.DriverNumber);

        // Exclude a driver (e.g. because they're unhappy with teammate / in fact could be any AI driver).
        foreach (Int32 excludedDriverNumber in driversToExclude)
        {
            this.driverOrder.Remove(excludedDriverNumber);
        }

        // Refresh the cached driver order.
        this.UpdateOrder();
    }

    /// <summary>
    /// Forces the current driver into a given position.
    /// Should probably only be used after race ordering created from result placings.
    /// </summary>
    /// <param name="playerPosition">Player position, 0-indexed</param>
    public void ForcePlayerPosition(Int32 playerPosition)
    {
        if (playerPosition < 0 || playerPosition >= this.driverOrder.Count)
            throw new ArgumentOutOfRangeException(String.Format("Invalid player position {0}", playerPosition));

        this.driverOrder.Remove(this.CurrentDriver.DriverNumber);
        this.driverOrder.Insert(playerPosition, this.CurrentDriver.DriverNumber);

        this.UpdateOrder();
    }

    /// <summary>
    /// Logs driver numbers near to a given array index.
    /// </summary>
    /// <param name="startIndex">The first index to log.</param>
    /// <param name="endIndex">The index after the last one to log.</param>
    public void LogNear(String prefix, Int32 startIndex, Int32 endIndex)
    {
        var sb = new StringBuilder();     
        for (Int32 i = startIndex; i < endIndex; i++)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("{0} ({1})", this.order[i].details.displayName, this.order[i].details.driverNumber);
        }

        DebugOut.Log(prefix + sb.ToString());
    }

    /// <summary>
    /// Applies a delta to the player.
    /// </summary>
    public void ApplyDeltaToPlayer(Int32 delta)
    {
        if (this.ApplyDeltaToDriver(this.CurrentDriver, delta))
            this.UpdateOrder();
    }

    /// <summary>
    /// Applies some deltas.
    /// </summary>
    /// <param name="cars">The list of cars.</param>
    public void ApplyDeltas(List<RaceEvent.Car> cars)
    {
        bool orderUpdated = false;

        // Update the driver order.
        foreach (var carDetails in cars)
        {
            if (carDetails.delta != 0)
            {
                if (this.ApplyDeltaToDriver(carDetails.driver, carDetails.delta))
                    orderUpdated = true;
            }
        }

        if (orderUpdated)
            this.UpdateOrder();
    }

    private Boolean ApplyDeltaToDriver(DriverState driver, Int32 delta)
    {
        // Find the original index.
        Int32 originalIndex = this.driverOrder.IndexOf(driver.DriverNumber);
        if (originalIndex < 0)
        {
            DebugOut.LogError(String.Format("Trying to apply a delta for {0} ({1}) who isn't present in the race order",
                driver.DisplayName, driver.DriverNumber));
        }
        else
        {
            Int32 newIndex = originalIndex + delta;

            // Don't move them off the end - that would be bad!
            Int32 clampedIndex = Mathf.Clamp(newIndex, 0, this.driverOrder.Count - 1);
            if (clampedIndex != newIndex)
            {
                DebugOut.LogWarning(String.Format("Applying delta of {0} to {1} ({2}) in {3} would take them off the end of the driver order",
                    delta, driver.DisplayName, driver.DriverNumber, PositionFormatter.FormattedPlacing(originalIndex)));
            }
            else
            {
                this.driverOrder.RemoveAt(originalIndex);
                this.driverOrder.Insert(newIndex, driver.DriverNumber);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gives a list of all the drivers that could potentially be affected by a given car event,
    /// because their position would be changed by it.
    /// Should be used to find out what drivers the delta may have applied to, to ensure
    /// we stop suppressing other deltas from appearing.
    /// </summary>
    /// <param name="carEvent">The event to check.</param>
    /// <returns>A list of drivers.</returns>
    public IList<DriverState> AffectedDrivers(RaceEvent.Car carEvent)
    {
        if (carEvent.delta != 0)
        {
            Int32 driverNumber = carEvent.driver.DriverNumber;
            Int32 existingIndex = this.driverOrder.IndexOf(driverNumber);

            if (existingIndex >= 0)
            {
                Int32 newIndex = Mathf.Clamp(existingIndex + carEvent.delta, 0, this.driverOrder.Count - 1);
                Int32 lowestIndex = Mathf.Min(existingIndex, newIndex);
                Int32 highestIndex = Mathf.Max(existingIndex, newIndex);

                // We know now the bounds of the potentially suppressed drivers.
                List<DriverState> supressedDrivers = new List<DriverState>();
                for (Int32 driverIndex = lowestIndex; driverIndex <= highestIndex; driverIndex++)
                {
                    supressedDrivers.Add(order[driverIndex]);
                }

                return supressedDrivers;
            }
        }

        return new DriverState[0];
    }
    #region Public properties

    /// <summary>
    /// Gets the player position.
    /// </summary>
    public Int32 PlayerPosition
    {
        get
        {
            return this.driverOrder.IndexOf(this.CurrentDriver.DriverNumber);
        }
    }

    /// <summary>
    /// Gets number of drivers in race.
    /// </summary>
    public Int32 DriverCount
    {
        get
        {
            return (this.driverOrder != null ? this.driverOrder.Count : 0);
        }
    }

    #endregion

    /// <summary>
    /// Updates driver order array.
    /// </summary>
    public void UpdateOrder()
    {
        List<DriverState> drivers = new List<DriverState>();

        if (this.driverOrder != null)
        {
            foreach (int entry in this.driverOrder)
            {
                drivers.Add(this.driverManager.GetDriverByNumber(entry));
            }
        }

        this.order = drivers.ToArray();

        if (this.OnChanged != null)
            this.OnChanged();
    }

    /// <summary>
    /// Gets the current driver ordering.
    /// </summary>
    public List<int> CurrentDriverListIncludingPlayer
    {
        get
        {
            return this.driverOrder;
        }
    }

    /// <summary>
    /// Gets the next driver in front of the player.
    /// </summary>
    public DriverState DriverImmediatelyInFrontOfPlayer
    {
        get
        {
            int playerIndex = this.PlayerPosition - 1;
            if (playerIndex >= 0 && playerIndex < this.driverOrder.Count)
            {
                return this.driverManager.GetDriverByNumber(this.driverOrder[playerIndex]);
            }

            return null;
        }
    }

    /// <summary>
    /// Gets the driver immediately behind the player.
    /// </summary>
    public DriverState DriverImmediatelyBehindPlayer
    {
        get
        {
            int playerIndex = this.PlayerPosition + 1;
            if (playerIndex >= 0 && playerIndex < this.driverOrder.Count)
            {
                return this.driverManager.GetDriverByNumber(this.driverOrder[playerIndex]);
            }

            return null;
        }
    }

    /// <summary>
    /// Gets the currently controlled driver.
    /// </summary>
    public DriverState CurrentDriver { get; private set; }

    /// <summary>
    /// Determines whether a car list contains a driver.
    /// </summary>
    /// <param name="carList">The car list.</param>
    /// <param name="driver">The driver.</param>
    /// <returns>true if the list contains the driver.</returns>
    private Boolean CarListContainsDriver(IList<RaceEvent.Car> carList, DriverState driver)
    {
        foreach (var aCar in carList)
        {
            if (driver.DriverNumber == aCar.driver.DriverNumber)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns a car list created from the current driver information.
    /// </summary>
    public List<RaceEvent.Car> PlayerOnlyCarList
    {
        get
        {
            List<RaceEvent.Car> carList = new List<RaceEvent.Car>();
            carList.Add(new RaceEvent.Car(true, 0, CurrentDriver));
            return carList;
        }
    }

    /// <summary>
    /// Returns a random driver.
    /// </summary>
    /// <param name="carsToExclude">Exclude these drivers</param>
    /// <returns>A random driver.</returns>
    public DriverState GetRandomDriver(Int32 seed, IList<RaceEvent.Car> carsToExclude)
    {
        UnityEngine.Random.seed = seed;

        DriverState driver = null;
        do
        {
            driver = this.order[UnityEngine.Random.Range(0, this.order.Length)];
        }
        while (this.CarListContainsDriver(carsToExclude, driver));

        return driver;
    }

    #region Restart Helpers
    /// <summary>
    /// Derives the race order using all the information known in a simlation state.
    /// </summary>
    /// <param name="simulationState"></param>
    public void DeriveFromSimulationState(SimulationState simulationState)
    {
        // Clear all known drivers, and replace them in the same order they are in the race.
        driverOrder.Clear();
        foreach (DriverState driver in simulationState.driverManager.m_racingDrivers)
        {
            driverOrder.Add(driver.DriverNumber);
        }

        // Derive the current driver.
        CurrentDriver = simulationState.driverManager.PlayerDriver;

        // Update our written list
        this.UpdateOrder();
    }
    #endregion
}
