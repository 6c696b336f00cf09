/*
 * Holds a fixed catalogue of named race sequences. Each entry has three orders of equal length and
 * two optional handlers, one run on success and one on failure. The static constructor builds
 * every entry through the constructor, which checks that each order is a permutation of 1..n and
 * that all three orders share the same n, and throws if they do not. Reflection then copies every
 * non-null private static field of this type into a dictionary keyed by the field's name, and
 * GetSpecification reads from that dictionary. Handlers receive the simulation and the event and
 * act on raceEvent.Cars by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Within this class, only the constructor assigns the properties, because their setters are
/// private. Every entry shown here is built once, while the type initializes.
/// </summary>
public class SequenceSpecification
{
	/// <summary>
	/// Maps each field name to its instance; the reflection loop at the end of the static
	/// constructor fills it once. Its initializer runs before the static constructor body, so the
	/// dictionary already exists when Add is called. This field is a Dictionary and not a
	/// SequenceSpecification, so that loop skips it.
	/// </summary>
	private static Dictionary<string, SequenceSpecification> specifications = new Dictionary<string, SequenceSpecification>();
	
	/// <summary>
	/// Each of these fields is assigned in the static constructor, and its exact name becomes its
	/// lookup key. Renaming a field therefore changes the string GetSpecification needs. A field of
	/// this type that is left unassigned stays null and is not registered.
	/// </summary>
	private static SequenceSpecification Pitting;
	private static SequenceSpecification Pitting01;
	private static SequenceSpecification BigOneBend01;
	private static SequenceSpecification BigOneBend02;
	private static SequenceSpecification BigOneBend03;
	private static SequenceSpecification BigOneBend04;
	private static SequenceSpecification BigOneBend05;
	private static SequenceSpecification BigOneBend06;
	private static SequenceSpecification BigOneStr01;
	private static SequenceSpecification BigOneStr02;
	private static SequenceSpecification BigOneStr03;
	private static SequenceSpecification BigOneStr04;
	private static SequenceSpecification BumpDraft01;
	private static SequenceSpecification DmgAvdStr01;
	private static SequenceSpecification DmgAvdStr02;
	private static SequenceSpecification DmgAvdStr03;
	private static SequenceSpecification DmgAvdStr04;
	private static SequenceSpecification DmgAvdStr05;
	private static SequenceSpecification DmgAvdStr07;
	private static SequenceSpecification DmgAvdStr08;
	private static SequenceSpecification DmgAvdStr09;
	private static SequenceSpecification DmgAvdStr10;
	private static SequenceSpecification DmgAvdStr11;
	private static SequenceSpecification DmgAvdStr12;
	private static SequenceSpecification FinalPush01;
	private static SequenceSpecification FinalPush02;
	private static SequenceSpecification FinalPush03;
	private static SequenceSpecification FinalPush04;
	private static SequenceSpecification FinalPush05;
	private static SequenceSpecification FinalPush06;
	private static SequenceSpecification FinalPush07;
	private static SequenceSpecification FinalPush08;
	private static SequenceSpecification FinalPush11;
	private static SequenceSpecification FinalPush12;
	private static SequenceSpecification FinalPush15;
	private static SequenceSpecification Finish10;
	private static SequenceSpecification Pass08;
	private static SequenceSpecification PassOnBend01;
	private static SequenceSpecification PassOnBend02;
	private static SequenceSpecification PassOnBend03;
	private static SequenceSpecification PassOnBend04;
	private static SequenceSpecification PassOnBend05;
	private static SequenceSpecification PassOnBend06;
	private static SequenceSpecification PassStraight01;
	private static SequenceSpecification PassStraight02;
	private static SequenceSpecification PassStraight03;
	private static SequenceSpecification PassStraight04;
	private static SequenceSpecification PassStraight05;
	private static SequenceSpecification PassStraight06;
	private static SequenceSpecification PassStraight07;
	private static SequenceSpecification PassStraight08;
	private static SequenceSpecification PassStraight09;
	private static SequenceSpecification PassStraight10;
	private static SequenceSpecification Start01;
	private static SequenceSpecification Start02;
	private static SequenceSpecification Start03;
	private static SequenceSpecification Start04;
	private static SequenceSpecification Start05;
	private static SequenceSpecification Start06;
	private static SequenceSpecification Start07;
	private static SequenceSpecification Start08;
	private static SequenceSpecification Start09;
	private static SequenceSpecification Unique01;
	private static SequenceSpecification Unique03;
	private static SequenceSpecification Unique04;
	private static SequenceSpecification Unique05;
	private static SequenceSpecification Unique06;
	private static SequenceSpecification Unique07;
	
	/// <summary>
	/// Signature shared by the success and failure handlers. The handlers below work through
	/// raceEvent.Cars[i].driver and through calls on raceSimulation.
	/// </summary>
	public delegate void ResultFunction(RaceSimulation raceSimulation, RaceEvent raceEvent);
	
	/// <summary>
	/// The three orders are stored as the references passed in, not copied. The constructor
	/// guarantees that each is a permutation of 1..n and that all three share the same n.
	/// </summary>
	public IList<int> StartingOrder { get; private set; }
	public IList<int> SuccessOrder { get; private set; }
	public IList<int> FailureOrder { get; private set; }
	/// <summary>
	/// Either handler may be null, as for Pitting, BumpDraft01 and every FinalPush, Finish, Pass,
	/// Start and Unique entry, so invoking one needs a null check. Other entries pass a handler
	/// with an empty body, which runs and does nothing.
	/// </summary>
	public ResultFunction OnSuccess { get; private set; }
	public ResultFunction OnFailure { get; private set; }
	
	/// <summary>
	/// Assigns the orders first so that CheckValidity can read them through the properties, and
	/// stores the handlers only after the check passes. A failed check throws, and no instance is
	/// returned. For the entries built in the static constructor, such a throw fails type
	/// initialization, and the runtime then reports a TypeInitializationException on any use of the
	/// class.
	/// </summary>
	public SequenceSpecification(IList<int> _startingOrder, IList<int> _successOrder, IList<int> _failureOrder, ResultFunction _onSuccess, ResultFunction _onFailure)
	{
		StartingOrder = _startingOrder;
		SuccessOrder = _successOrder;
		FailureOrder = _failureOrder;
		
		CheckValidity();
		
		OnSuccess = _onSuccess;
		OnFailure = _onFailure;
	}
	
	/// <summary>
	/// Passes only when all three orders are permutations and their counts match. StartingOrder's
	/// count is the reference: {1,2} against {1,2,3} fails the count test even though both are
	/// valid permutations.
	/// </summary>
	private void CheckValidity()
	{
		if (!IsValidOrder(StartingOrder) || !IsValidOrder(SuccessOrder) || !IsValidOrder(FailureOrder) ||
			StartingOrder.Count != FailureOrder.Count || StartingOrder.Count != SuccessOrder.Count)
		{
			throw new System.Exception("Invalid sequence specification");
		}
	}
	
	/// <summary>
	/// Checks that the list holds exactly the values 1..Count, each once, by sorting a copy and
	/// requiring position t to hold t+1. Example: {4,1,3,2} sorts to {1,2,3,4} and passes.
	/// {1,1,3,4} stays {1,1,3,4} and fails at t = 1 because 1 != 2. {2,3} fails at t = 0 because
	/// the values must start at 1.
	/// </summary>
	private bool IsValidOrder(IList<int> order)
	{
		// Sorting a copy leaves the caller's list in its original order. This matters because the
		// same lists are stored as the orders. A null list makes this List constructor throw
		// ArgumentNullException.
		List<int> temp = new List<int>(order);
		temp.Sort();
		
		// After sorting, any duplicate, gap, zero, negative or too-large value puts a wrong value
		// at some position, so a single pass finds it.
		for (int t = 0; t < temp.Count; t++)
		{
			if (temp[t] != (t + 1))
			{
				return false;
			}
		}
		
		// An empty list also reaches this line, so three empty orders would be accepted.
		return true;
	}
	
	/// <summary>
	/// Builds every entry, then registers them. The registration loop must come last because it
	/// reads each field's current value. An entry assigned after the loop would sit in its field
	/// but could not be found by name.
	/// </summary>
	static SequenceSpecification()
	{
		{
			// Single-entry orders: {1} is the only valid permutation of length one, so all three
			// orders must be equal. Both handlers are null.
			Pitting = new SequenceSpecification(new int[] {1}, new int[] {1}, new int[] {1}, null, null);
			Pitting01 = new SequenceSpecification(new int[] {1}, new int[] {1}, new int[] {1}, null, null);
			// In the BigOne group, the success handler acts only on Cars[1] to Cars[3] and never
			// touches Cars[0]. Each failure handler also lowers Cars[0]'s currentLap by 1.5 and
			// calls SortDrivers before BeginCaution. Every index used stays below 4, the length of
			// these orders.
			BigOneBend01 = new SequenceSpecification(new int[] {4, 1, 3, 2}, new int[] {3, 4, 2, 1}, new int[] {3, 1, 2, 4}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[1].driver.ApplyDamage(25.0f);
				raceEvent.Cars[2].driver.ApplyDamage(25.0f);
				raceEvent.Cars[3].driver.ApplyDamage(25.0f);
				raceSimulation.BeginCaution();
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(25.0f);
				raceEvent.Cars[1].driver.ApplyDamage(25.0f);
				raceEvent.Cars[2].driver.ApplyDamage(25.0f);
				raceEvent.Cars[3].driver.ApplyDamage(25.0f);
				// SortDrivers is called only after the lap value drops, so it runs on the reduced
				// value. In every handler here that calls BeginCaution, that call comes last.
				raceEvent.Cars[0].driver.currentLap -= 1.5f;
				raceSimulation.SortDrivers();
				raceSimulation.BeginCaution();
			});
			
			BigOneBend02 = new SequenceSpecification(new int[] {3, 2, 1, 4}, new int[] {2, 4, 3, 1}, new int[] {3, 2, 1, 4}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[1].driver.ApplyDamage(50.0f);
				raceEvent.Cars[2].driver.ApplyDamage(50.0f);
				raceEvent.Cars[3].driver.ApplyDamage(50.0f);
				raceSimulation.BeginCaution();
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(25.0f);
				raceEvent.Cars[1].driver.ApplyDamage(50.0f);
				raceEvent.Cars[2].driver.ApplyDamage(50.0f);
				raceEvent.Cars[3].driver.ApplyDamage(50.0f);
				raceEvent.Cars[0].driver.currentLap -= 1.5f;
				raceSimulation.SortDrivers();
				raceSimulation.BeginCaution();
			});
			
			BigOneBend03 = new SequenceSpecification(new int[] {4, 3, 2, 1}, new int[] {3, 1, 4, 2}, new int[] {3, 1, 4, 2}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[1].driver.ApplyDamage(100.0f);
                raceEvent.Cars[2].driver.ApplyDamage(100.0f);
                // ApplyDamage and SetDNF are independent calls, so a car gets SetDNF only where it
                // is called explicitly, whatever damage it has taken.
                raceEvent.Cars[1].driver.SetDNF();
                raceEvent.Cars[3].driver.SetDNF();
                raceSimulation.BeginCaution();
            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[0].driver.ApplyDamage(33.0f);
                raceEvent.Cars[1].driver.ApplyDamage(100.0f);
                raceEvent.Cars[2].driver.ApplyDamage(100.0f);
                raceEvent.Cars[1].driver.SetDNF();
                raceEvent.Cars[3].driver.SetDNF();
                raceEvent.Cars[0].driver.currentLap -= 1.5f;
                raceSimulation.SortDrivers();
                raceSimulation.BeginCaution();
            });
			
			BigOneBend04 = new SequenceSpecification(new int[] {4, 1, 2, 3}, new int[] {3, 4, 1, 2}, new int[] {4, 1, 2, 3}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[1].driver.ApplyDamage(50.0f);
                raceEvent.Cars[2].driver.ApplyDamage(100.0f);
                raceEvent.Cars[3].driver.ApplyDamage(100.0f);
                raceEvent.Cars[2].driver.SetDNF();
                raceEvent.Cars[3].driver.SetDNF();
                raceSimulation.BeginCaution();
            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[0].driver.ApplyDamage(50.0f);
                raceEvent.Cars[1].driver.ApplyDamage(100.0f);
                raceEvent.Cars[2].driver.ApplyDamage(100.0f);
                raceEvent.Cars[3].driver.ApplyDamage(25.0f);
                raceEvent.Cars[1].driver.SetDNF();
                raceEvent.Cars[2].driver.SetDNF();
                raceEvent.Cars[3].driver.ApplyDamage(25.0f);
                raceEvent.Cars[0].driver.currentLap -= 1.5f;
                raceSimulation.SortDrivers();
                raceSimulation.BeginCaution();
            });
			
			BigOneBend05 = new SequenceSpecification(new int[] {4, 1, 2, 3}, new int[] {3, 4, 1, 2}, new int[] {4, 1, 2, 3}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[1].driver.ApplyDamage(30.0f);
				raceEvent.Cars[2].driver.ApplyDamage(30.0f);
				raceSimulation.BeginCaution();
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(30.0f);
				raceEvent.Cars[1].driver.ApplyDamage(30.0f);
				raceEvent.Cars[2].driver.ApplyDamage(30.0f);
				raceEvent.Cars[0].driver.currentLap -= 1.5f;
				raceSimulation.SortDrivers();
				raceSimulation.BeginCaution();
            });
			
			BigOneBend06 = new SequenceSpecification(new int[] {4, 3, 2, 1}, new int[] {3, 2, 1, 4}, new int[] {3, 2, 1, 4}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[1].driver.ApplyDamage(15.0f);
				raceEvent.Cars[2].driver.ApplyDamage(15.0f);
				raceEvent.Cars[3].driver.ApplyDamage(15.0f);
				raceSimulation.BeginCaution();
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[0].driver.ApplyDamage(20.0f);
                raceEvent.Cars[1].driver.ApplyDamage(25.0f);
                raceEvent.Cars[2].driver.ApplyDamage(15.0f);
                raceEvent.Cars[3].driver.ApplyDamage(15.0f);
                raceEvent.Cars[0].driver.currentLap -= 1.5f;
                raceSimulation.SortDrivers();
                raceSimulation.BeginCaution();
            });
			
			BigOneStr01 = new SequenceSpecification(new int[] {3, 2, 1, 4}, new int[] {1, 2, 3, 4}, new int[] {4, 1, 2, 3}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[1].driver.ApplyDamage(50.0f);
				raceEvent.Cars[2].driver.ApplyDamage(100.0f);
				raceEvent.Cars[3].driver.ApplyDamage(100.0f);
				raceEvent.Cars[2].driver.SetDNF();
				raceEvent.Cars[3].driver.SetDNF();
				raceSimulation.BeginCaution();
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[0].driver.ApplyDamage(25.0f);
                raceEvent.Cars[1].driver.ApplyDamage(25.0f);
                raceEvent.Cars[2].driver.ApplyDamage(100.0f);
                raceEvent.Cars[3].driver.ApplyDamage(25.0f);
                raceEvent.Cars[2].driver.SetDNF();
                raceEvent.Cars[3].driver.SetDNF();
                raceEvent.Cars[0].driver.currentLap -= 1.5f;
                raceSimulation.SortDrivers();
                raceSimulation.BeginCaution();
            });
			
			BigOneStr02 = new SequenceSpecification(new int[] {4, 1, 3, 2}, new int[] {1, 4, 2, 3}, new int[] {1, 4, 2, 3}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[1].driver.ApplyDamage(25.0f);
                raceEvent.Cars[2].driver.ApplyDamage(50.0f);
                raceEvent.Cars[3].driver.ApplyDamage(100.0f);
                raceEvent.Cars[3].driver.SetDNF();
                raceSimulation.BeginCaution();
            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[0].driver.ApplyDamage(50.0f);
                raceEvent.Cars[1].driver.ApplyDamage(50.0f);
                raceEvent.Cars[2].driver.ApplyDamage(50.0f);
                raceEvent.Cars[3].driver.ApplyDamage(100.0f);
                raceEvent.Cars[3].driver.SetDNF();
                raceEvent.Cars[0].driver.currentLap -= 1.5f;
                raceSimulation.SortDrivers();
                raceSimulation.BeginCaution();
            });
			
			BigOneStr03 = new SequenceSpecification(new int[] {3, 4, 1, 2}, new int[] {1, 2, 3, 4}, new int[] {1, 2, 4, 3}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
        	{
                raceEvent.Cars[1].driver.ApplyDamage(25.0f);
                raceEvent.Cars[2].driver.ApplyDamage(25.0f);
                raceSimulation.BeginCaution();
            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[1].driver.ApplyDamage(50.0f);
                raceEvent.Cars[2].driver.ApplyDamage(25.0f);
                raceEvent.Cars[3].driver.ApplyDamage(25.0f);
                raceEvent.Cars[0].driver.currentLap -= 1.5f;
                raceSimulation.SortDrivers();
                raceSimulation.BeginCaution();
            });
			
			BigOneStr04 = new SequenceSpecification(new int[] {3, 1, 2, 4}, new int[] {2, 3, 4, 1}, new int[] {2, 3, 4, 1}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[1].driver.ApplyDamage(100.0f);
                raceEvent.Cars[2].driver.ApplyDamage(33.0f);
                raceEvent.Cars[3].driver.ApplyDamage(100.0f);
                raceEvent.Cars[1].driver.SetDNF();
                raceEvent.Cars[3].driver.SetDNF();
                raceSimulation.BeginCaution();
            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
                raceEvent.Cars[0].driver.ApplyDamage(50.0f);
                raceEvent.Cars[1].driver.ApplyDamage(100.0f);
                raceEvent.Cars[2].driver.ApplyDamage(50.0f);
                raceEvent.Cars[3].driver.ApplyDamage(100.0f);
                raceEvent.Cars[1].driver.SetDNF();
                raceEvent.Cars[3].driver.SetDNF();
                raceEvent.Cars[0].driver.currentLap -= 1.5f;
                raceSimulation.SortDrivers();
                raceSimulation.BeginCaution();
            });
			
			// Failure order equals the starting order, and both handlers are null, so outcomes
			// differ only in the order.
			BumpDraft01 = new SequenceSpecification(new int[] {4, 3, 2, 1}, new int[] {2, 1, 4, 3}, new int[] {4, 3, 2, 1}, null, null);
			
			// A two-car entry: its orders are permutations of 1..2, and its handlers index only
			// Cars[0] and Cars[1]. All three orders are identical, so the outcomes differ only in
			// the damage applied.
			DmgAvdStr01 = new SequenceSpecification(new int[] {1, 2}, new int[] {1, 2}, new int[] {1, 2}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(10.0f);
				raceEvent.Cars[1].driver.ApplyDamage(15.0f);
				raceSimulation.BeginCaution();
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(20.0f);
				raceEvent.Cars[1].driver.ApplyDamage(15.0f);
				raceSimulation.BeginCaution();
			});
			
			// The success handler is an empty delegate rather than null. It can be invoked without
			// a check and has no effect. Only failure damages Cars[0] and Cars[3] and starts a
			// caution.
			DmgAvdStr02 = new SequenceSpecification(new int[] {3, 2, 4, 1}, new int[] {4, 3, 1, 2}, new int[] {2, 4, 1, 3}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(25.0f);
				raceEvent.Cars[3].driver.ApplyDamage(25.0f);
				raceSimulation.BeginCaution();
			});

            // Both handlers are empty, and the success and failure orders are equal, so this entry
            // gives the same result either way.
            DmgAvdStr03 = new SequenceSpecification(new int[] { 3, 2, 4, 1 }, new int[] { 4, 2, 3, 1 }, new int[] { 4, 2, 3, 1 }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
            {

            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
            {

            });
			
			// All three orders are the same and both handlers are empty, so running this entry
			// changes nothing.
			DmgAvdStr04 = new SequenceSpecification(new int[] {3, 4, 1, 2}, new int[] {3, 4, 1, 2}, new int[] {3, 4, 1, 2}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				
			});
			
			// Failure damages only Cars[0] and, unlike most damage handlers here, starts no
			// caution.
			DmgAvdStr05 = new SequenceSpecification(new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, new int[] {2, 3, 4, 1}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(10.0f);
			});
			
			// Success damages only Cars[3]; failure adds the same 25.0f to Cars[0].
			DmgAvdStr07 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {2, 3, 4, 1}, new int[] {4, 3, 2, 1}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[3].driver.ApplyDamage(25.0f);
				raceSimulation.BeginCaution();
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				raceEvent.Cars[0].driver.ApplyDamage(25.0f);
				raceEvent.Cars[3].driver.ApplyDamage(25.0f);
				raceSimulation.BeginCaution();
			});

            // Success and failure orders are equal. Failure differs only by the extra 10.0f on
            // Cars[0].
            DmgAvdStr08 = new SequenceSpecification(new int[] { 3, 2, 1, 4 }, new int[] { 1, 3, 2, 4 }, new int[] { 1, 3, 2, 4 }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
            {
                raceEvent.Cars[1].driver.ApplyDamage(10.0f);
                raceEvent.Cars[2].driver.ApplyDamage(10.0f);
                raceSimulation.BeginCaution();
            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
            {
                raceEvent.Cars[0].driver.ApplyDamage(10.0f);
                raceEvent.Cars[1].driver.ApplyDamage(10.0f);
                raceEvent.Cars[2].driver.ApplyDamage(10.0f);
                raceSimulation.BeginCaution();
            });

            // An inline empty success handler, equivalent to the multi-line empty bodies above.
            DmgAvdStr09 = new SequenceSpecification(new int[] { 2, 1, 3, 4 }, new int[] { 3, 1, 2, 4 }, new int[] { 3, 1, 4, 2 }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent) { },
                delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
            {
                raceEvent.Cars[0].driver.ApplyDamage(10.0f);
                raceEvent.Cars[2].driver.ApplyDamage(10.0f);
                raceSimulation.BeginCaution();
            });

            // Both outcome orders are {1,2,3,4}. Failure repeats the success damage and adds 20.0f
            // to Cars[0].
            DmgAvdStr10 = new SequenceSpecification(new int[] { 3, 1, 2, 4 }, new int[] { 1, 2, 3, 4 }, new int[] { 1, 2, 3, 4 }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
            {
                raceEvent.Cars[1].driver.ApplyDamage(10.0f);
                raceEvent.Cars[2].driver.ApplyDamage(15.0f);
                raceSimulation.BeginCaution();
            }, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
            {
                raceEvent.Cars[0].driver.ApplyDamage(20.0f);
                raceEvent.Cars[1].driver.ApplyDamage(10.0f);
                raceEvent.Cars[2].driver.ApplyDamage(15.0f);
                raceSimulation.BeginCaution();
            });

			DmgAvdStr11 = new SequenceSpecification(new int[] {3, 4, 2, 1}, new int[] {3, 1, 4, 2}, new int[] {3, 1, 4, 2}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				
			});
			
			// Both handlers are empty, so only the outcome order varies between success and
			// failure.
			DmgAvdStr12 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {2, 1, 3, 4}, new int[] {3, 1, 4, 2}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				
			}, delegate(RaceSimulation raceSimulation, RaceEvent raceEvent)
			{
				
			});
			
			// Several FinalPush entries below repeat these same three orders. Each is still a
			// separate instance under its own key.
			FinalPush01 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			FinalPush02 = new SequenceSpecification(new int[] {2, 3, 1, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			FinalPush03 = new SequenceSpecification(new int[] {2, 1, 4, 3}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			// FinalPush04 and FinalPush06 use two-entry orders, which pass validation as
			// permutations of 1..2.
			FinalPush04 = new SequenceSpecification(new int[] {2, 1}, new int[] {1, 2}, new int[] {2, 1}, null, null);
			FinalPush05 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			FinalPush06 = new SequenceSpecification(new int[] {2, 1}, new int[] {1, 2}, new int[] {2, 1}, null, null);
			FinalPush07 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			FinalPush08 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			FinalPush11 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			FinalPush12 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			FinalPush15 = new SequenceSpecification(new int[] {3, 1, 4, 2}, new int[] {2, 3, 4, 1}, new int[] {2, 1, 4, 3}, null, null);
			
			Finish10 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			
			Pass08 = new SequenceSpecification(new int[] {2, 3, 4, 1}, new int[] {1, 3, 4, 2}, new int[] {2, 3, 4, 1}, null, null);
			
			PassOnBend01 = new SequenceSpecification(new int[] {4, 1, 3, 2}, new int[] {3, 4, 1, 2}, new int[] {3, 2, 1, 4}, null, null);
			PassOnBend02 = new SequenceSpecification(new int[] {3, 4, 1, 2}, new int[] {2, 4, 1, 3}, new int[] {3, 4, 1, 2}, null, null);
			PassOnBend03 = new SequenceSpecification(new int[] {3, 2, 1, 4}, new int[] {2, 3, 1, 4}, new int[] {3, 2, 1, 4}, null, null);
			PassOnBend04 = new SequenceSpecification(new int[] {3, 2, 4, 1}, new int[] {2, 3, 4, 1}, new int[] {3, 2, 4, 1}, null, null);
			PassOnBend05 = new SequenceSpecification(new int[] {3, 2, 4, 1}, new int[] {2, 3, 4, 1}, new int[] {3, 2, 4, 1}, null, null);
			PassOnBend06 = new SequenceSpecification(new int[] {3, 2, 1, 4}, new int[] {2, 3, 1, 4}, new int[] {3, 2, 1, 4}, null, null);
			
			PassStraight01 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			PassStraight02 = new SequenceSpecification(new int[] {2, 1, 4, 3}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 4, 3}, null, null);
			PassStraight03 = new SequenceSpecification(new int[] {3, 2, 1, 4}, new int[] {4, 3, 2, 1}, new int[] {3, 1, 2, 4}, null, null);
			PassStraight04 = new SequenceSpecification(new int[] {3, 2, 4, 1}, new int[] {2, 3, 4, 1}, new int[] {3, 2, 4, 1}, null, null);
			PassStraight05 = new SequenceSpecification(new int[] {1, 2, 3, 4}, new int[] {1, 3, 2, 4}, new int[] {1, 2, 4, 3}, null, null);
			PassStraight06 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {2, 1, 3, 4}, null, null);
			PassStraight07 = new SequenceSpecification(new int[] {3, 1, 2, 4}, new int[] {1, 3, 2, 4}, new int[] {3, 2, 1, 4}, null, null);
			PassStraight08 = new SequenceSpecification(new int[] {2, 3, 4, 1}, new int[] {1, 3, 4, 2}, new int[] {2, 3, 4, 1}, null, null);
			PassStraight09 = new SequenceSpecification(new int[] {3, 2, 1, 4}, new int[] {2, 3, 1, 4}, new int[] {4, 2, 1, 3}, null, null);
			PassStraight10 = new SequenceSpecification(new int[] {4, 3, 2, 1}, new int[] {1, 2, 4, 3}, new int[] {4, 1, 2, 3}, null, null);
			
			// Start02, Start05 and Start06 have a success order equal to their starting order.
			Start01 = new SequenceSpecification(new int[] {4, 3, 2, 1}, new int[] {3, 1, 4, 2}, new int[] {4, 3, 2, 1}, null, null);
			Start02 = new SequenceSpecification(new int[] {2, 4, 1, 3}, new int[] {2, 4, 1, 3}, new int[] {3, 4, 1, 2}, null, null);
			Start03 = new SequenceSpecification(new int[] {4, 3, 1, 2}, new int[] {3, 2, 1, 4}, new int[] {4, 3, 2, 1}, null, null);
			Start04 = new SequenceSpecification(new int[] {1, 2, 3, 4}, new int[] {2, 4, 1, 3}, new int[] {2, 1, 3, 4}, null, null);
			Start05 = new SequenceSpecification(new int[] {3, 1, 2, 4}, new int[] {3, 1, 2, 4}, new int[] {4, 1, 2, 3}, null, null);
			Start06 = new SequenceSpecification(new int[] {3, 4, 2, 1}, new int[] {3, 4, 2, 1}, new int[] {4, 3, 2, 1}, null, null);
			Start07 = new SequenceSpecification(new int[] {3, 1, 2, 4}, new int[] {2, 3, 1, 4}, new int[] {3, 1, 2, 4}, null, null);
			Start08 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {3, 1, 2, 4}, null, null);
			Start09 = new SequenceSpecification(new int[] {3, 4, 1, 2}, new int[] {2, 4, 1, 3}, new int[] {4, 3, 1, 2}, null, null);
			
			// Unique01 has the same three orders as Start02 but is a separate instance with its
			// own key.
			Unique01 = new SequenceSpecification(new int[] {2, 4, 1, 3}, new int[] {2, 4, 1, 3}, new int[] {3, 4, 1, 2}, null, null);
			Unique03 = new SequenceSpecification(new int[] {4, 1, 2, 3}, new int[] {1, 2, 3, 4}, new int[] {4, 2, 3, 1}, null, null);
			Unique04 = new SequenceSpecification(new int[] {2, 3, 4, 1}, new int[] {3, 4, 1, 2}, new int[] {4, 1, 2, 3}, null, null);
			Unique05 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {3, 2, 4, 1}, new int[] {2, 1, 3, 4}, null, null);
			Unique06 = new SequenceSpecification(new int[] {2, 1, 3, 4}, new int[] {3, 1, 2, 4}, new int[] {3, 2, 4, 1}, null, null);
			// Unique07 uses the identity order in all three lists.
			Unique07 = new SequenceSpecification(new int[] {1, 2, 3, 4}, new int[] {1, 2, 3, 4}, new int[] {1, 2, 3, 4}, null, null);
			
			// Finds entries by reflection over every non-public static field of this type. A
			// public field would not match these binding flags and would never be registered. The
			// order in which GetFields returns fields does not matter, because the results go into
			// a dictionary.
			foreach (FieldInfo field in typeof(SequenceSpecification).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				// The as cast yields null for fields of other types, such as the specifications
				// dictionary itself, and for any field never assigned. The null check below skips
				// both.
				SequenceSpecification element = field.GetValue(null) as SequenceSpecification;
				
				if (element != null)
				{
					// Field names are unique within a type, so Add meets no duplicate key here.
					// Entries with identical contents, such as Pitting and Pitting01, still get
					// separate keys.
					specifications.Add(field.Name, element);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the entry registered under the exact field name, or null for any other name. The
	/// dictionary uses the default string comparer, so "pitting" does not match "Pitting".
	/// </summary>
	public static SequenceSpecification GetSpecification(string name)
	{
		// A null name makes ContainsKey throw ArgumentNullException instead of returning null.
		if (specifications.ContainsKey(name))
		{
			return specifications[name];
		}
		
		return null;
	}
}
