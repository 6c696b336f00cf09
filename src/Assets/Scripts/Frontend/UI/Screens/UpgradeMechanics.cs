/*
 * Ranks a car's parts for a given track in two ways: which parts to research next, and which parts
 * help most at their current progress. Each attribute expands into four parts, General plus three
 * specialisations. Each part is scored by summing, over five driver areas, the part's effect on
 * that area times the track's weighting of that area. The research ranking drops fully upgraded
 * parts, uses a fixed level of 1 and divides by research cost. Both rankings sort best first and
 * log one line per part.
 */
using System;
using System.Text;
using System.Collections.Generic;

public static class UpgradeMechanics
{
	/// <summary>
	/// Both effectiveness methods sum over exactly these areas, so an area missing here adds
	/// nothing to any score.
	/// </summary>
	static readonly DriverState.Area[] areas = new DriverState.Area[]{ DriverState.Area.Acceleration, DriverState.Area.Braking, DriverState.Area.Durability, DriverState.Area.Grip, DriverState.Area.TopSpeed };

	/// <summary>
	/// Effectiveness per unit of research cost. For example, 0.6 at cost 3 scores 0.2 and ranks
	/// below 0.5 at cost 2, which scores 0.25.
	/// </summary>
	private static float UpgradeScoreForPart( UpgradeablePart part, TrackDetails trackDetails )
	{
		// The effectiveness of the city to an area is a function of track area setup * area benefit of this part
		// The score for using it is effectiveness / cost
		return EffectivenessOfUpgradingPart( part, trackDetails ) / part.Attribute.CostToResearch( part.Specialisation );
	}

	private static float EffectivenessOfUpgradingPart( UpgradeablePart part, TrackDetails trackDetails )
	{
		UpgradeSpecialisation specialisationData = part.Attribute.SpecialisationData( part.Specialisation );

		float effect = 0f;
		foreach( DriverState.Area area in areas )
		{
			// A fixed level of 1 means the part's current progress does not change its research
			// score.
			float strength = UpgradeAttributeState.EffectOnArea( area, part.Attribute.Type, specialisationData, 1 );
			float weakness = trackDetails.EffectivenessOfArea( area );
			effect += strength * weakness;
		}
		return effect;
	}
	
	/// <summary>
	/// The score used by PartsToUseForTrack; unlike UpgradeScoreForPart it ignores cost.
	/// </summary>
	static float ScoreForPart( UpgradeablePart part, TrackDetails trackDetails )
	{
		return CurrentEffectivenessOfPart( part, trackDetails );
	}
	
	private static float CurrentEffectivenessOfPart( UpgradeablePart part, TrackDetails trackDetails )
	{
		UpgradeSpecialisation specialisationData = part.Attribute.SpecialisationData( part.Specialisation );

		float effect = 0;
		foreach( DriverState.Area area in areas )
		{
			// This value is the same for every area, but it is read again on each pass of the
			// loop.
			float level = part.Attribute.SpecialisationProgress( part.Specialisation );
			// The effect is scaled by the part's actual progress, so more researched parts score
			// higher for the same track.
			float strength = UpgradeAttributeState.EffectOnArea( area, part.Attribute.Type, specialisationData, level );
			float weakness = trackDetails.EffectivenessOfArea( area );
			effect += strength * weakness;
		}
		return effect;
	}

	// conceptual type for upgradeable parts - we will be adding parts or developments in order of score
	public class UpgradeablePart
	{
		public UpgradeablePart( UpgradeAttributeState _attribute, UpgradeSpecialisation.Type _specialisation )
		{
			Attribute = _attribute;
			Specialisation = _specialisation;
		}
		
		public UpgradeAttributeState Attribute { get; private set; }
		public UpgradeSpecialisation.Type Specialisation { get; private set; }

		public override string ToString()
		{
			return string.Format( "{0}/{1}", Attribute.Type.displayName, Attribute.SpecialisationDescription( Specialisation ) );
		}
	}
	
	/// <summary>
	/// Parts are added in this order, but List.Sort is not stable, so tied scores may come out in
	/// any order.
	/// </summary>
	private static List<UpgradeablePart> AllParts( UpgradeAttributeState attribute )
	{
		List<UpgradeablePart> result = new List<UpgradeablePart>();
		result.Add( new UpgradeablePart( attribute, UpgradeSpecialisation.Type.General ) );
		result.Add( new UpgradeablePart( attribute, UpgradeSpecialisation.Type.Specialisation1 ) );
		result.Add( new UpgradeablePart( attribute, UpgradeSpecialisation.Type.Specialisation2 ) );
		result.Add( new UpgradeablePart( attribute, UpgradeSpecialisation.Type.Specialisation3 ) );
		return result;                                            
	}
	
	private static List<UpgradeablePart> AllParts( IList<UpgradeAttributeState> attributes )
	{
		List<UpgradeablePart> result = new List<UpgradeablePart>();
		foreach( UpgradeAttributeState attribute in attributes )
		{
			result.AddRange( AllParts( attribute ) );
		}
		return result;
	}
	
	/// <summary>
	/// An empty attribute list, or one whose parts are all fully upgraded, yields an empty list.
	/// </summary>
	private static List<UpgradeablePart> AllUpgradeableParts( IList<UpgradeAttributeState> attributes )
	{
		List<UpgradeablePart> result = new List<UpgradeablePart>();
		foreach( UpgradeablePart part in AllParts( attributes ) )
		{
			if ( !part.Attribute.FullyUpgraded( part.Specialisation ) )
			{
				result.Add( part );
			}
		}
		return result;
	}

	public static List<UpgradeablePart> PartsToUpgradeForTrack( IList<UpgradeAttributeState> attributes, TrackDetails trackDetails )
	{
		List<UpgradeablePart> parts = AllUpgradeableParts( attributes );

		// Negating the comparison sorts in descending order. Both scores are recomputed on every
		// comparison.
		parts.Sort(( partA, partB ) => -UpgradeScoreForPart( partA, trackDetails ).CompareTo( UpgradeScoreForPart( partB, trackDetails ) ));

		StringBuilder debugString = new StringBuilder();
		foreach( UpgradeablePart part in parts )
		{
			if ( debugString.Length > 0 )
			{
				debugString.AppendLine();
			}

			// Each line reads title, attribute, effectiveness / cost => score, all shown to four
			// decimals.
			debugString.AppendFormat( "{0} {1} = {2:0.0000} / {3:0.0000} => {4:0.0000}", part.Attribute.TitleForSpecialisation( part.Specialisation ), part.Attribute.Type.displayName, EffectivenessOfUpgradingPart( part, trackDetails ), part.Attribute.CostToResearch( part.Specialisation ), UpgradeScoreForPart( part, trackDetails ) );
		}
		// The whole ranking goes out as one log message, and an empty list logs an empty string.
		DebugOut.Log( debugString.ToString() );
		
		return parts;
	}
	
	public static List<UpgradeablePart> PartsToUseForTrack( IList<UpgradeAttributeState> attributes, TrackDetails trackDetails )
	{
		// Fully upgraded parts stay in this list because it ranks parts for use, not for research.
		List<UpgradeablePart> parts = AllParts( attributes );
		
		parts.Sort(( partA, partB ) => -ScoreForPart( partA, trackDetails ).CompareTo( ScoreForPart( partB, trackDetails ) ));
		
		StringBuilder debugString = new StringBuilder();
		foreach( UpgradeablePart part in parts )
		{
			if ( debugString.Length > 0 )
			{
				debugString.AppendLine();
			}
			
			debugString.AppendFormat( "{0} {1} = {2:0.0000}", part.Attribute.TitleForSpecialisation( part.Specialisation ), part.Attribute.Type.displayName, ScoreForPart( part, trackDetails ) );
		}
		DebugOut.Log( debugString.ToString() );
		
		return parts;
	}
}
