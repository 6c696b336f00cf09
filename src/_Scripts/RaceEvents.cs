/*
 * Represents one step of race playback: its type, lap, focused placing, texts and durations for
 * the pre, during and post phases, and the cars involved with their position deltas. Factory
 * methods build each kind of event. A caller then moves it through phases with StartPreEvent,
 * SetEventInProgress or StartPostEvent, or with the Process methods. Each of these sets
 * CurrentPhase and TimeRemaining and pushes text, focus and delta tags into a RaceEventUI, while
 * Update counts the time down and reports completion. For events with a CameraSwitcher sequence,
 * static helpers pick drivers around the player to match a SequenceSpecification starting order.
 * ApplySequenceDeltas then rearranges the cars' drivers into its success or failure order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

public class RaceEvent
{
	/// <summary>
	/// Base for the factory methods: zero durations, empty texts, Inactive phase and an empty car
	/// list. The factories then fill fields through object initializers, which the private setters
	/// allow inside the class.
	/// </summary>
	private RaceEvent(EventType _type)
	{
		Type = _type;
		DuringDuration = PreDuration = PostDuration = 0;
		DuringDescription = PreDescription = PostDescription = string.Empty;
		CurrentPhase = Phase.Inactive;
		Cars = new List<Car>();
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the index always lies inside
	/// Sequence.Descriptions.
	/// </summary>
	public RaceEvent(EventType _type, int _placingFocus, string _preDescription, string _duringDescription, string _postDescription, int _lap, List<Car> cars, float _preDuration, float _duringDuration, float _postDuration, CameraSwitcher _sequence, int _stageIndex)
	{
		Type = _type;
		PlacingFocus = _placingFocus;
		PreDescription = _preDescription;
		DuringDescription = _duringDescription;
		PostDescription = _postDescription;
		PreDuration = _preDuration;
		DuringDuration = _duringDuration;
		PostDuration = _postDuration;
		Lap = _lap;
		Cars = cars;
		Sequence = _sequence;
		StageIndex = _stageIndex;
		// It is reasonable to have a RaceEvent without a sequence
		if (Sequence != null)
		{
			RandomDescriptionIndex = Random.Range(0, Sequence.Descriptions.Count);
		}
		else
		{
			RandomDescriptionIndex = 0;
		}
		CurrentPhase = Phase.Inactive;
	}

	/// <summary>
	/// Uses one description for all three phases and a duration of 1 for each phase; StageIndex -1
	/// marks that no sequence stage is involved.
	/// </summary>
	public RaceEvent(EventType _type, int _placingFocus, int _lap, List<Car> cars, string description)
	{
		Type = _type;
		PlacingFocus = _placingFocus;
		PreDescription = description;
		DuringDescription = description;
		PostDescription = description;
		PreDuration = 1;
		DuringDuration = 1;
		PostDuration = 1;
		Lap = _lap;
		Cars = cars;
		RandomDescriptionIndex = 0;
		StageIndex = -1;
		CurrentPhase = Phase.Inactive;
		IsPitEvent = false;
		PitAlreadyHandled = false;
		IsFinalSequence = false;
	}

	#region Data

	public EventType Type { get; private set; }

	public int PlacingFocus { get; private set; }

	// Populated based on the beginning of the event
	public string PreDescription { get; private set; }

	// Populated based on the "during" event
	public string DuringDescription { get; private set; }

	// Populated based on the Post-Event routine
	public string PostDescription { get; private set; }

	public float PreDuration { get; private set; }

	public float DuringDuration { get; private set; }

	public float PostDuration { get; private set; }

	public int Lap { get; private set; }

	public List<Car> Cars { get; private set; }

	public CameraSwitcher Sequence { get; private set; }

	public int StageIndex { get; private set; }

	public int RandomDescriptionIndex { get; private set; }

	public int InterestLevel { get; private set; }

	public bool CausedCaution { get; private set; }

	// Whether or not this event is a pit event
	public bool IsPitEvent { get; private set; }

	// Whether or not we want to hide status updates while doing a non-interactive pit to make sure they don't clobber one another during processing
	public bool PitAlreadyHandled { get; private set; }

	public bool IsFinalSequence { get; set; }

	#endregion

	#region Factory Methods
	
	private const float kMinimumDurationToShowDeltaIcons = 0.5f;
	
	/// <summary>
	/// Only DuringDuration and Lap are set; Cars stays the empty list from the base constructor.
	/// </summary>
	public static RaceEvent MakeNotificationEvent(EventType eventType, int lap, float duration)
	{
		return new RaceEvent(eventType)
		{
			DuringDuration = duration,
			Lap = lap
		};
	}

	/// <summary>
	/// The factories copy the caller's list into a new List, so later changes to that list don't
	/// reach the event; the Car objects themselves are shared.
	/// </summary>
	public static RaceEvent MakeGreenFlagEvent(int lap, float duration, string description, IList<Car> cars)
	{
		return new RaceEvent(EventType.GreenFlag)
		{
			Lap = lap,
			Cars = new List<Car>(cars),
			PostDuration = duration,
			PostDescription = description
		};
	}

	public static RaceEvent MakeTextEvent(DriverState driverState, int lap, string description, IList<Car> cars, bool causedCaution, int interestLevel)
	{
		var rv = new RaceEvent(EventType.TextDescription)
		         	{
						PlacingFocus = driverState.racePosition,
						PostDescription = description,
						DuringDescription = description,
						PreDescription = description,
						Lap = lap,
						Cars = new List<Car>(cars),
						CausedCaution = causedCaution
		         	};
		// Only caution-causing text events get a post duration, 2 × DefaultPlaybackMultiplier;
		// otherwise PostDuration stays 0.
		if (causedCaution)
		{
			var duration = 2 * RaceSimulator.DefaultPlaybackMultiplier;
			rv.PostDuration = duration;
		}
		rv.InterestLevel = interestLevel;
		return rv;
	}

	public static RaceEvent MakeNonInteractivePit(DriverState driverState, int lap, string description, IList<Car> cars, float duration, bool pitAlreadyHandled)
	{
		return new RaceEvent(EventType.NonInteractivePit)
		       	{
		       		PlacingFocus = driverState.racePosition,
		       		DuringDuration = duration,
		       		DuringDescription = description,
		       		Lap = lap,
		       		Cars = new List<Car>(cars),
		       		IsPitEvent = true,
					PitAlreadyHandled = pitAlreadyHandled
		       	};
	}

	/// <summary>
	/// InterestLevel is fixed at 3 for this event type.
	/// </summary>
	public static RaceEvent MakePlayerWentDNF(DriverState driverState, int lap, string description, IList<Car> cars, float duration)
	{
		return new RaceEvent(EventType.PlayerWentDNF)
		       	{
		       		PlacingFocus = driverState.racePosition,
		       		PostDuration = duration,
		       		PostDescription = description,
		       		Lap = lap,
		       		Cars = new List<Car>(cars),
		       		InterestLevel = 3
		       	};
	}

	/// <summary>
	/// No DuringDuration is set here because the during phase of a sequence is started with
	/// SetSequenceEventInProgress, which uses a negative time.
	/// </summary>
	public static RaceEvent MakeInteractiveEvent(DriverState driverState, int lap, string preDescription, int randomDescriptionIndex, float preDuration, float postDuration, IList<Car> cars, CameraSwitcher sequence, int stageIndex, bool isPitEvent, bool pitAlreadyHandled)
	{
		return new RaceEvent(EventType.InteractiveSequence)
		       	{
		       		PlacingFocus = driverState.racePosition,
		       		Lap = lap,
		       		Cars = new List<Car>(cars),
		       		PreDescription = preDescription,
		       		PreDuration = preDuration,
		       		PostDuration = postDuration,
					Sequence = sequence,
					StageIndex = stageIndex,
					RandomDescriptionIndex = randomDescriptionIndex,
					IsPitEvent = isPitEvent,
					PitAlreadyHandled = pitAlreadyHandled
		       	};
	}

	#endregion

	#region Update

	public Phase CurrentPhase { get; private set; }

	public float TimeRemaining { get; private set; }

	// Returns true if the event is complete
	public bool Update(float deltaTime)
	{
		if (CurrentPhase == Phase.Inactive)
		{
			// Inactive event
			return false;
		}
		if (TimeRemaining >= 0)
		{
			TimeRemaining -= deltaTime;
			if (TimeRemaining < 0)
			{
				return true;
			}

		}
		return false;
	}

	#endregion

	#region logging helpers

	/// <summary>
	/// Each value is followed by a comma, so {3, 7} becomes "3,7,".
	/// </summary>
	private static string IntListToString(IEnumerable<int> list)
	{
		StringBuilder sb = new StringBuilder();
		foreach (int i in list)
		{
			sb.AppendFormat("{0},", i.ToString());
		}
		return sb.ToString();
	}
	
	#endregion

	public enum EventType
	{
		Intro,
		InteractiveSequence,
		Victory,
		TextDescription,
		OrderChange,
		FastestLap,
		PlayerWentDNF,
		RaceEnded,
		CautionPitDecisionNeeded,
		NonInteractivePit,
		GreenFlag
	}

	public enum Phase
	{
		Inactive = -1,
		PreEvent = 0,
		EventInProgress,
		PostEvent
	}

	public class Car
	{
		public bool interesting;
		/// <summary>
		/// Copied straight into the delta tags by DriverDeltas2 and returned by DeltaForDriver.
		/// </summary>
		public int delta;
		public DriverState driver;
		
		public Car(bool _interesting, int _delta, DriverState _driver)
		{
			interesting = _interesting;
			delta = _delta;
			driver = _driver;
		}

		/// <summary>
		/// placing is used directly as an index into raceOrder.order.
		/// </summary>
		public Car(bool _interesting, int _delta, RaceOrder raceOrder, int placing)
		{
			interesting = _interesting;
			delta = _delta;
			driver = raceOrder.order[placing];
		}

		/// <summary>
		/// Returns the driver numbers of the cars flagged interesting, in list order.
		/// </summary>
		public static List<int> InterestingDrivers(IList<Car> cars)
		{
			List<int> rv = new List<int>();
			foreach (Car car in cars)
			{
				if (car.interesting)
				{
					rv.Add(car.driver.DriverNumber);
				}
			}
			return rv;
		}
	}

	/// <summary>
	/// A delta is postIndex - preIndex. For example, pre [5,8,2] and post [8,5,2] give {5:1, 8:-1},
	/// and driver 2 is left out because it didn't move. A driver missing from postOrder gets
	/// IndexOf -1, so its delta is -1 - preIndex.
	/// </summary>
	private static Dictionary<int, int> DriverDeltasByComparingOrders(IList<int> preOrder, IList<int> postOrder)
	{
		var rv = new Dictionary<int, int>();
		if (preOrder != null && postOrder != null)
		{
			for (int preIndex = 0; preIndex < preOrder.Count; ++preIndex)
			{
				int driverNumber = preOrder[preIndex];
				int postIndex = postOrder.IndexOf(driverNumber);
				int delta = postIndex - preIndex;
				if (delta != 0)
				{
					// This is kind of an egregious hack to make sure that we don't try to insert
					// the same driver twice in the case of going past the last place driver
					// This only happens because the players who initially race those drivers
					// have them as their 19th and 20th place finisher and overwrite ours.
					if (rv.ContainsKey(driverNumber))
					{
						DebugOut.LogError(string.Format("Somehow have a duplicate driver in the deltas ({0}:{1} - {2})", driverNumber, preIndex, IntListToString(rv.Keys)));
						DebugOut.LogError(string.Format("preOrder ({0})", IntListToString(preOrder)));
						DebugOut.LogError(string.Format("postOrder ({0})", IntListToString(postOrder)));
					}
					else
					{
						rv.Add(driverNumber, delta);
					}
				}
			}
		}
		return rv;
	}

	/// <summary>
	/// Builds the driver-number-to-delta map from the cars' stored deltas instead of comparing
	/// orders. Zero deltas are left out, and for a repeated driver only the first entry is kept.
	/// </summary>
	private Dictionary<int, int> DriverDeltas2()
	{
		// Gah, I should just do this instead
		var rv = new Dictionary<int, int>();
		foreach (Car car in Cars)
		{
			int driverNumber = car.driver.DriverNumber;
			int delta = car.delta;
			if (delta != 0)
			{
				// This is kind of an egregious hack to make sure that we don't try to insert
				// the same driver twice in the case of going past the last place driver
				// This only happens because the players who initially race those drivers
				// have them as their 19th and 20th place finisher and overwrite ours.
				if (rv.ContainsKey(driverNumber))
				{
					DebugOut.LogError(string.Format("Somehow have a duplicate driver in the deltas ({0}:{1} - {2})", driverNumber, delta, IntListToString(rv.Keys)));
				}
				else
				{
					rv.Add(driverNumber, delta);
				}
			}
		}
		return rv;
	}

	/// <summary>
	/// Old delta tags are cleared before focus and the driver list change, so no stale tags show
	/// during the pre phase.
	/// </summary>
	public void StartPreEvent(RaceEventUI ui, RaceOrder raceOrder, float duration)
	{
		CurrentPhase = Phase.PreEvent;
		TimeRemaining = duration;
		ui.UpdateLapNumber(Lap);
		ui.PresentText(PreDescription, HighlightPreDescription);
		ui.DeltaTags.ClearDeltaSet();
		ui.ChangeFocus(PlacingFocus);
		ui.UpdateDriverList();
	}

	public void SetEventInProgress(RaceEventUI ui, float duration)
	{
		CurrentPhase = Phase.EventInProgress;
		TimeRemaining = duration;
		ui.UpdateLapNumber(Lap);
		ui.PresentText(DuringDescription, HighlightDuringDescription);
	}

	/// <summary>
	/// A time of -1 stops Update from counting down. The event then stays in progress until another
	/// phase method is called, and SequenceEventInProgress detects this state.
	/// </summary>
	public void SetSequenceEventInProgress(RaceEventUI ui)
	{
		// Negative time until done...
		SetEventInProgress(ui, -1);
	}

	public bool SequenceEventInProgress
	{
		get
		{
				return CurrentPhase == Phase.EventInProgress && TimeRemaining < 0;
		}
	}

	public void ModifyPostDescription(string _description)
	{
		PostDescription = _description;
	}

	/// <summary>
	/// Looked up by the sequence's GameObject name on every access; null when the event has no
	/// sequence.
	/// </summary>
	private SequenceSpecification SequenceSpecification
	{
		get
		{
			if (Sequence != null)
			{
				return SequenceSpecification.GetSpecification(Sequence.name);
			}
			return null;
		}
	}

	/// <summary>
	/// When a specification exists, the cars' drivers are moved from its starting order to its
	/// success or failure order. Otherwise a default rule moves the player to the front or the back
	/// of the involved cars.
	/// </summary>
	public void ApplySequenceDeltas(DriverManager driverManager, DriverState playerDriver, bool success)
	{
		if (HasSequence)
		{
			if (SequenceSpecification != null)
			{
				var startingOrder = SequenceSpecification.StartingOrder;
				var order = success ? SequenceSpecification.SuccessOrder : SequenceSpecification.FailureOrder;
				ArrangeIntoDesiredOrder(startingOrder, order);
			}
			else
			{
				DebugOut.LogError(string.Format("Found a sequence without a proper SequenceSpecification ({0})", Sequence.name));
				ApplyDefaultSequenceHandling(playerDriver, success);
			}
		}
	}

	/// <summary>
	/// The callbacks receive the simulation singleton and this event.
	/// </summary>
	public void CallSequenceResultFunctions(bool success)
	{
		if (HasSequence && SequenceSpecification != null)
		{
			if (success)
			{
				if (SequenceSpecification.OnSuccess != null)
				{
					SequenceSpecification.OnSuccess(RaceSimulation.S_Instance(), this);
				}
			}
			else
			{
				if (SequenceSpecification.OnFailure != null)
				{
					SequenceSpecification.OnFailure(RaceSimulation.S_Instance(), this);
				}
			}
		}
	}

	/// <summary>
	/// On success, each car's current position is saved as its previous one, and the player swaps
	/// lap data with the car that has the lowest racePosition. On failure, the player swaps with
	/// the car that has the highest racePosition number.
	/// </summary>
	private void ApplyDefaultSequenceHandling(DriverState playerDriver, bool success)
	{
		if (success)
		{
			// Have player pass everyone, but get back on the same lap as the leader
			DriverState leader = null;
			foreach (Car car in Cars)
			{
				car.driver.previousRacePosition = car.driver.racePosition;
				if ((leader == null) || leader.racePosition > car.driver.racePosition)
				{
					leader = car.driver;
				}
			}
			playerDriver.SwapLapDataWith(leader);
		}
		else
		{
			// Back of the pack (need to find driver with the highest race position number
			// this is 'odd', but it just means he sorts last in the race order sort)
			DriverState car_with_highest_race_position = null;
			foreach (Car car in Cars)
			{
				if ((car_with_highest_race_position == null) || (car_with_highest_race_position.racePosition < car.driver.racePosition))
				{
					car_with_highest_race_position = car.driver;
				}
			}
			playerDriver.SwapLapDataWith(car_with_highest_race_position);
		}
	}

	/// <summary>
	/// Unlike StartPreEvent, this replaces the delta tags with the cars' deltas and uses the
	/// default tag timeout.
	/// </summary>
	public void StartPostEvent(RaceEventUI ui, float duration)
	{
		CurrentPhase = Phase.PostEvent;
		TimeRemaining = duration;
		ui.DeltaTags.ReplaceDeltaSet(DriverDeltas2(), ui.defaultTagTimeout);
		ui.UpdateLapNumber(Lap);
		ui.PresentText(PostDescription, HighlightPostDescription);
		ui.ChangeFocus(PlacingFocus);
		ui.UpdateDriverList();
	}

	/// <summary>
	/// Same as StartPostEvent but with the text-event tag timeout and never highlighted text.
	/// </summary>
	public void ProcessTextEvent(RaceEventUI ui, RaceOrder raceOrder, float duration)
	{
		CurrentPhase = Phase.PostEvent;
		TimeRemaining = duration;
		ui.DeltaTags.ReplaceDeltaSet(DriverDeltas2(), ui.textEventTagTimeout);
		ui.UpdateLapNumber(Lap);
		ui.PresentText(PostDescription, false);
		ui.ChangeFocus(PlacingFocus);
		ui.UpdateDriverList();
	}
	
	/// <summary>
	/// Adds the darkBackdrop choice to the text presentation.
	/// </summary>
	public void ProcessTextEvent2(RaceEventUI ui, float duration, bool darkBackdrop)
	{
		CurrentPhase = Phase.PostEvent;
		TimeRemaining = duration;
		ui.DeltaTags.ReplaceDeltaSet(DriverDeltas2(), ui.textEventTagTimeout);
		ui.UpdateLapNumber(Lap);
		ui.PresentText(PostDescription, false, darkBackdrop);
		ui.ChangeFocus(PlacingFocus);
		ui.UpdateDriverList();
	}

	/// <summary>
	/// Shows no text and no delta tags; only focus and the driver list are refreshed.
	/// </summary>
	public void ProcessNotificationEvent(RaceEventUI ui, float duration)
	{
		CurrentPhase = Phase.PostEvent;
		TimeRemaining = duration;
		ui.ChangeFocus(PlacingFocus);
		ui.UpdateDriverList();
	}

	private bool HighlightPreDescription
	{
		get
		{
			// Only interactive sequences highlight their pre-event text.
			return Type == EventType.InteractiveSequence;
		}
	}

	private bool HighlightDuringDescription
	{
		get
		{
			return false;
		}
	}

	private bool HighlightPostDescription
	{
		get
		{
			return false;
		}
	}

	public override string ToString()
	{
		return string.Format("{0} / {1} ({2})", PreDescription, PostDescription, Lap);
	}

	/// <summary>
	/// Returns the delta of the first car with this driver number, or 0 if none matches.
	/// </summary>
	public int DeltaForDriver(int driverNumber)
	{
		foreach (var car in Cars)
		{
			if (car.driver.DriverNumber == driverNumber)
			{
				return car.delta;
			}
		}
		return 0;
	}

	public bool HasSequence
	{
		get
		{
			return Sequence != null;
		}
	}

	#region new sequence handling functions
	
	/// <summary>
	/// Clamps the window start into [0, numDrivers - width]. For example, a start of -1 becomes 0,
	/// and a start of 18 with width 4 and 20 drivers becomes 16.
	/// </summary>
	private static int WindowClampedToDriverOrder(int windowStart, int width, int numDrivers)
	{
		int rv = windowStart;
		if (rv < 0)
		{
			rv = 0;
		}
		if (rv + width >= numDrivers)
		{
			rv = numDrivers - width;
		}
		return rv;
	}
	
	/// <summary>
	/// Entries are 0 for the player, -k for the k-th driver ahead and +k for the k-th driver
	/// behind. If too few drivers are behind, every non-zero entry shifts by the shortfall toward
	/// ahead, and the reverse happens when too few are ahead. Entries that would land on or past 0
	/// move one further to skip the player slot. For example, [-1,0,1,2,3] with one driver behind
	/// (shortfall 2) becomes [-3,0,-2,-1,1].
	/// </summary>
	private static IList<int> ClampRelativeStartingOrderIfNecessary(int driversAhead, int driversBehind, IList<int> unclampedOrder)
	{
		var rv = new List<int>();
		
		
		int maxBehind = 0;
		int maxAhead = 0;
		// Negative entries count toward the ahead need and positive ones toward the behind need; 0
		// adds nothing.
		foreach (var i in unclampedOrder)
		{
			if (i < 0)
			{
				maxAhead = Mathf.Max(maxAhead, Mathf.Abs(i));
			}
			else
			{
				maxBehind = Mathf.Max(maxBehind, Mathf.Abs(i));
			}
		}
		int needBehind = maxBehind - driversBehind;
		int needAhead = maxAhead - driversAhead;
		// A shortfall on both sides can't be shifted away, so it throws.
		if (needAhead > 0 && needBehind > 0)
		{
			throw new Exception("Can't deal with the case where the order needs more drivers than we actually have");
		}
		if (needBehind > 0)
		{
			int clampBehind = needBehind;
			foreach (var i in unclampedOrder)
			{
				int newI = i - clampBehind;
				if (i == 0)
				{
					// Don't screw with the zeroth case - that will be the player, which should always be racing in the correct position
					rv.Add(i);
				}
				else
				{
					if (i > 0 && newI <= 0)
					{
						newI -= 1;
					}
					rv.Add(newI);
				}
				// Any non-player entry that ended up at 0 would pick the player twice, so it is
				// logged.
				if (i != 0 && rv[rv.Count - 1] == 0)
				{
					DebugOut.LogError("Generated a bad driver specification during clamping");
				}
			}
		}
				else if (needAhead > 0)
				{
					int clampAhead = needAhead;
					foreach (var i in unclampedOrder)
					{
						int newI = i + clampAhead;
						if (i == 0)
						{
							// Don't screw with the zeroth case - that will be the player, which should always be racing in the correct position
							rv.Add(i);
						}
						else
						{
							if (i < 0 && newI >= 0)
							{
								newI += 1;
							}
							rv.Add(newI);
						}
						if (i != 0 && rv[rv.Count - 1] == 0)
						{
							DebugOut.LogError("Generated a bad driver specification during clamping");
						}
					}
				}
				else
				{
					// With no shortfall the order is copied unchanged.
					rv.AddRange(unclampedOrder);
				}
		return rv;
	}
	/// <summary>
	/// With a specification, its starting order is rebased to its first entry and drivers are
	/// picked from the running field around the player. Without one, four consecutive racing
	/// drivers are taken from a window starting one before the player's racePosition, and the
	/// driver at that index is moved to the front unless it starts the window. For example,
	/// position 5 gives [5,4,6,7].
	/// </summary>
	public static IList<DriverState> SelectDriversForSequence(DriverManager driverManager, CameraSwitcher sequence)
	{
		// Uses the simple "can this driver be found in the structure" routine
		// which gives us the drivers that need to be visible instead of the window
		// onto the raceOrder (note that the code below the spec != null is in the wrong
		// spot stylistically, and should just be merged into the spec driven window instead
		var newDrivers = new List<DriverState>();
		var specification = SequenceSpecification.GetSpecification(sequence.name);
		if (specification != null)
		{
			// These results will sometimes get clamped - see PlaceCarsAndPlayAnimations
			var startingOrder = StartingOrderRelativeToFirstEntry(specification.StartingOrder);
			newDrivers.AddRange(PickDriversToMatchStartingOrder(driverManager, startingOrder));
		}
		else
		{
			// This is the original ghetto code, modified to give us *exactly* 4 drivers, centered on the player.
			int centerIndex = driverManager.PlayerDriver.racePosition;
			int size = 4;
			int windowStart = WindowClampedToDriverOrder(centerIndex - 1, size, driverManager.m_racingDrivers.Count);
			StringBuilder sb = new StringBuilder();
			for (int i = windowStart; i < windowStart + size; ++i)
			{
				DriverState driver = driverManager.m_racingDrivers[i];
				if ((i == centerIndex) && (i != windowStart))
				{
					newDrivers.Insert(0, driver);
				}
				else
				{
					newDrivers.Add(driver);
				}
				sb.AppendFormat("{0}, ", driver.ToString());
			}
		}
		return newDrivers;
	}

	/// <summary>
	/// The first entry always becomes 0, which PickDriversToMatchStartingOrder treats as the
	/// player. For example, [-1,0,1] becomes [0,1,2]. An empty order returns an empty list.
	/// </summary>
	private static IList<int> StartingOrderRelativeToFirstEntry(IList<int> startingOrder)
	{
		// This function is used to take a sequence specification which has a starting 
		// order with carX syntax (e.g. -2..4) and produces the equivalent -2-relative
		// starting order of 0..6
		var rv = new List<int>();
		if (startingOrder.Count > 0)
		{
			foreach (var o in startingOrder)
			{
				rv.Add(o - startingOrder[0]);
			}
		}
		return rv;
	}

	public static void LogDriversNearPlayerInRaceOrder(DriverManager driverManager, int deltaCap)
	{
		StringBuilder sb = new StringBuilder();
		foreach (DriverState driver in driverManager.m_racingDrivers)
		{
			// Compares race positions, so deltaCap counts places rather than laps.
			int currentDelta = driverManager.PlayerDriver.racePosition - driver.racePosition;
			if (Mathf.Abs(currentDelta) <= deltaCap)
			{
				sb.AppendFormat("{0}: {1} ({2}) => {3:0.000}\n", driver.racePosition, driver.DisplayName, driver.DriverNumber, driver.currentLap);
			}
		}
		DebugOut.Log(sb.ToString());
	}

	/// <summary>
	/// The counter is checked after appending, so each list logs up to limit + 1 drivers.
	/// </summary>
	private static void LogDrivers(IList<DriverState> driversAhead, IDictionary<DriverState, float> distancesAhead, IList<DriverState> driversBehind, IDictionary<DriverState, float> distancesBehind, int limit)
	{
		StringBuilder sb = new StringBuilder();
		
		int count = 0;
		sb.AppendFormat("Ahead:");
		foreach (DriverState driver in driversAhead)
		{
			sb.AppendFormat("{0}: {1} ({2}) => {3:0.000} / {4:0.000}\n", driver.racePosition, driver.DisplayName, driver.DriverNumber, driver.currentLap, distancesAhead[driver]);
			if (++count > limit)
			{
				break;
			}
		}

		
		count = 0;
		sb.AppendFormat("\nBehind:\n");
		foreach (DriverState driver in driversBehind)
		{
			sb.AppendFormat("{0}: {1} ({2}) => {3:0.000} / {4:0.000}\n", driver.racePosition, driver.DisplayName, driver.DriverNumber, driver.currentLap, distancesBehind[driver]);
			if (++count > limit)
			{
				break;
			}
		}

		DebugOut.Log(sb.ToString());
	}

	/// <summary>
	/// Splits the running non-player drivers by their on-track gap to the player, ignoring whole
	/// laps, and sorts each side nearest first. After clamping the order, -k picks ahead[k-1] and
	/// +k picks behind[k-1]. Entries that still can't be filled are logged and skipped, so the
	/// result can be shorter than the order.
	/// </summary>
	private static IList<DriverState> PickDriversToMatchStartingOrder(DriverManager driverManager, IList<int> startingOrderRelativeToPlayerDriver)
	{
		if (RaceSimulation.s_debugPerSequenceChanges)
		{
			LogDriversNearPlayerInRaceOrder(driverManager, 400);
		}

		// Walk the race order and sort drivers based on whether or not they're ahead (target, may ride on a different lap) of behind the player
		var playerDriver = driverManager.PlayerDriver;
		var driversAhead = new Dictionary<DriverState, float>();
		var driversBehind = new Dictionary<DriverState, float>();
		foreach (var target in driverManager.m_racingDrivers)
		{
			if (target == playerDriver)
			{
				// nothing to do
			}
			else
			{
				if (!target.stillRunning)
				{
					continue;
				}
				float diff = target.currentLap - playerDriver.currentLap;
				// The fractional lap gap is wrapped into (-0.5, 0.5]. For example, player 10.2 and
				// target 12.9 give 2.7, then 0.7, then -0.3, so the target is 0.3 behind; target
				// 10.4 gives 0.2 ahead. A gap of exactly 0 counts as ahead.
				float round = diff - Mathf.Floor(diff);
				if (round > 0.5f)
				{
					round -= 1;
				}
				if (round < 0)
				{
					driversBehind.Add(target, Mathf.Abs(round));
				}
				else
				{
					driversAhead.Add(target, Mathf.Abs(round));
				}
			}
		}

		// Sort the racing information
		var aheadList = new List<DriverState>(driversAhead.Keys);
		var behindList = new List<DriverState>(driversBehind.Keys);
		// Ascending distance puts the closest driver at index 0 on each side.
		aheadList.Sort((x, y) => { return driversAhead[x].CompareTo(driversAhead[y]); });
		behindList.Sort((x, y) => { return driversBehind[x].CompareTo(driversBehind[y]); });

		if (RaceSimulation.s_debugPerSequenceChanges)
		{
			LogDrivers(aheadList, driversAhead, behindList, driversBehind, 400);
		}

		// Clamp the startingOrder based on how many drivers we have to work with...
		var startingOrder = ClampRelativeStartingOrderIfNecessary(aheadList.Count, behindList.Count,
		                                                          startingOrderRelativeToPlayerDriver);

		var selectedDrivers = new List<DriverState>();
		var sb = new StringBuilder();

		// iterate over the starting order
		foreach (var i in startingOrder)
		{
			if (i == 0)
			{
				if (RaceSimulation.s_debugPerSequenceChanges)
				{
					sb.AppendFormat("Picking Player for car0{0}\n", selectedDrivers.Count + 1);
				}
				selectedDrivers.Add(playerDriver);
			}
			else if (i < 0)
			{
				int index = Mathf.Abs(i) - 1;
				if (index < aheadList.Count)
				{
					if (RaceSimulation.s_debugPerSequenceChanges)
					{
						sb.AppendFormat("Picking {0} from ahead[{1}] for car0{2}\n", aheadList[index].DisplayName, index, selectedDrivers.Count + 1);
					}
					selectedDrivers.Add(aheadList[index]);
				}
				else
				{
					DebugOut.LogError(string.Format("Clamping did not work, we still need more drivers ahead of us than we have (asking for {0} when we only have {1}", index + 1, aheadList.Count));
				}
			}
			else
			{
				int index = Mathf.Abs(i) - 1;
				if (index < behindList.Count)
				{
					if (RaceSimulation.s_debugPerSequenceChanges)
					{
						sb.AppendFormat("Picking {0} from behind[{1}] for car0{2}\n", behindList[index].DisplayName, index, selectedDrivers.Count + 1);
					}
					selectedDrivers.Add(behindList[index]);
				}
				else
				{
					DebugOut.LogError(string.Format("Clamping did not work, we still need more drivers ahead of us than we have (asking for {0} when we only have {1}", index + 1, behindList.Count));
				}
			}
		}
		if (RaceSimulation.s_debugPerSequenceChanges)
		{
			DebugOut.Log(sb.ToString());
		}
		return selectedDrivers;
	}

	/// <summary>
	/// Entries in both orders are 1-based slots. Cars[i]'s driver goes into slot
	/// originalOrder[i]-1, and that slot's target is newOrder[i]-1. For example, with originalOrder
	/// [2,1], newOrder [1,2] and Cars [A,B], A gets slot 1 and target 0, and B gets slot 0 and
	/// target 1. Cars needs at least as many entries as originalOrder, and the values must lie
	/// within 1..Count.
	/// </summary>
	private void ArrangeIntoDesiredOrder(IList<int> originalOrder, IList<int> newOrder)
	{
		var drivers = new DriverState[originalOrder.Count];
		var desiredOrder = new int[originalOrder.Count];

		for (int i = 0; i < originalOrder.Count; ++i)
		{
			int slot = originalOrder[i] - 1;
			drivers[slot] = Cars[i].driver;
			desiredOrder[slot] = newOrder[i] - 1;
		}

		DriverState.RearrangeDriversIntoOrder(drivers, desiredOrder);
	}
	
	#endregion
}
