/*
 * Judges the player's placing against a predicted one and builds summary text from keyed localized
 * lines. The prediction is the player's index after sorting the racing drivers by one of
 * DriverState's comparisons, and QualityOfPlacing sorts the gap into a bucket. The public text
 * builders combine a random line for that bucket (and, for races, one for the average interactive
 * score) with a rewind prompt when below expectations. They then fill in the placing. Line choice
 * uses UnityEngine.Random, so callers can seed it for repeatable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ExpectedPlacingHelper
{
	public enum ResultQuality
	{
		WellBelowExpectations,
		BelowExpectations,
		MetExpectations,
		AboveExpectations,
		WellAboveExpectations
	}

	private DriverManager driverManager;

	/// <summary>
	/// Each position property sorts a copy, leaving m_racingDrivers untouched, and returns a
	/// zero-based index, or -1 if the player driver is not in the list.
	/// </summary>
	private int ExpectedFinishingPosition
	{
		get
		{
			List<DriverState> list = new List<DriverState>(driverManager.m_racingDrivers);
			list.Sort(DriverState.CompareOnExpectedPerformanceBasedOnUpgrades);
			return list.IndexOf(driverManager.PlayerDriver);
		}
	}

	public int ExpectedPositionBasedOnInteractiveResults
	{
		get
		{
			List<DriverState> list = new List<DriverState>(driverManager.m_racingDrivers);
			list.Sort(DriverState.CompareOnExpectedPerformanceBasedOnInteractiveResult);
			return list.IndexOf(driverManager.PlayerDriver);
		}
	}

	public int ExpectedPositionBasedOnBestInteractiveResults
	{
		get
		{
			List<DriverState> list = new List<DriverState>(driverManager.m_racingDrivers);
			list.Sort(DriverState.CompareOnExpectedPerformanceBasedOnBestPlayerInteractiveResult);
			return list.IndexOf(driverManager.PlayerDriver);
		}
	}

	public int ExpectedPositionBasedOnWorstInteractiveResults
	{
		get
		{
			List<DriverState> list = new List<DriverState>(driverManager.m_racingDrivers);
			list.Sort(DriverState.CompareOnExpectedPerformanceBasedOnWorstPlayerInteractiveResult);
			return list.IndexOf(driverManager.PlayerDriver);
		}
	}

	public int CurrentExpectedPosition
	{
		get
		{
			return ExpectedFinishingPosition;
		}
	}

	public ExpectedPlacingHelper(DriverManager _driverManager)
	{
		driverManager = _driverManager;
	}

	public ResultQuality QualityOfPlacing(int placing)
	{
		// Lower placings are better, so a negative delta means the player beat the prediction. For
		// example, expected 7 and placed 2 gives delta -5, WellAboveExpectations; placed 5 gives
		// -2, AboveExpectations. A gap of exactly 3 either way stays in the plain bucket.
		int delta = placing - CurrentExpectedPosition;
		if (delta < 0)
		{
			// Any beat of the prediction, however small, reports achievement progress, on every
			// call, including calls made by the text builders.
			SocialProfile.S_Instance().EarnedAchievementProgress(AchievementID.NewPositionRequiredSnatched, 100f);
		}
		if (delta < -3)
		{
			return ResultQuality.WellAboveExpectations;
		}
		if (delta > 3)
		{
			return ResultQuality.WellBelowExpectations;
		}
		if (delta < 0)
		{
			return ResultQuality.AboveExpectations;
		}
		if (delta > 0)
		{
			return ResultQuality.BelowExpectations;
		}
		return ResultQuality.MetExpectations;
	}

	/// <summary>
	/// Picks one key at random from those starting with the prefix (Range's upper bound is
	/// exclusive) and returns its localized text; with no matching keys it logs a warning and
	/// returns an empty string.
	/// </summary>
	private string ChooseRandomLine(string prefix)
	{
		List<string> stringsWithPrefix = StringDB.Instance.GetStringsWithPrefix(prefix);
		if (stringsWithPrefix.Count > 0)
		{
			return StringDB.Get(stringsWithPrefix[UnityEngine.Random.Range(0, stringsWithPrefix.Count)]);
		}
		DebugOut.LogWarning("No lines defined for " + prefix);
		return string.Empty;
	}

	private string TuningExpectationsText(ResultQuality quality)
	{
		return string.Empty;
	}

	/// <summary>
	/// The quality picks the bucket and the interactive outcome picks the _POS or _NEG variant; any
	/// quality not listed falls back to the well-below lines.
	/// </summary>
	private string RaceExpectationsText(ResultQuality quality, bool interactiveResultWasPositive)
	{
		switch (quality)
		{
		case ResultQuality.WellBelowExpectations:
		default:
			if (!interactiveResultWasPositive)
			{
				return ChooseRandomLine("RESULTSUMMARY_WELLBELOWEXPECTATIONS_NEG");
			}
			return ChooseRandomLine("RESULTSUMMARY_WELLBELOWEXPECTATIONS_POS");
		case ResultQuality.BelowExpectations:
			if (!interactiveResultWasPositive)
			{
				return ChooseRandomLine("RESULTSUMMARY_BELOWEXPECTATIONS_NEG");
			}
			return ChooseRandomLine("RESULTSUMMARY_BELOWEXPECTATIONS_POS");
		case ResultQuality.MetExpectations:
			if (interactiveResultWasPositive)
			{
				return ChooseRandomLine("RESULTSUMMARY_METEXPECTATIONS_POS");
			}
			return ChooseRandomLine("RESULTSUMMARY_METEXPECTATIONS_NEG");
		case ResultQuality.AboveExpectations:
			if (interactiveResultWasPositive)
			{
				return ChooseRandomLine("RESULTSUMMARY_ABOVEEXPECTATIONS_POS");
			}
			return ChooseRandomLine("RESULTSUMMARY_ABOVEEXPECTATIONS_NEG");
		case ResultQuality.WellAboveExpectations:
			if (interactiveResultWasPositive)
			{
				return ChooseRandomLine("RESULTSUMMARY_WELLABOVEEXPECTATIONS_POS");
			}
			return ChooseRandomLine("RESULTSUMMARY_WELLABOVEEXPECTATIONS_NEG");
		}
	}

	/// <summary>
	/// TuningExpectationsText is empty, so the result starts with a space before the qualifying
	/// suffix, whose [ESTIMATE] marker takes the placing.
	/// </summary>
	private string TuningText(ResultQuality quality, int placing)
	{
		string expectationsText = TuningExpectationsText(quality);
		string text = StringDB.Get("RESULTSUMMARY_QUALIFYING_SUFFIX");
		text = text.Replace("[ESTIMATE]", PositionFormatter.FormattedPlacing(placing));
		return expectationsText + " " + text;
	}

	/// <summary>
	/// Sorts the average interactive score into six bands, from 5 and up down to below 1; an
	/// average of 3 or more counts as positive when choosing the expectations line. For example,
	/// scores 5, 3 and 4 average 4.0, giving a GREAT line. An empty list makes Average throw.
	/// </summary>
	private string InteractiveResultText(IList<int> interactiveResults, out bool isPositive)
	{
		double average = interactiveResults.Average();
		if (average >= 5.0)
		{
			isPositive = true;
			return ChooseRandomLine("RESULTSUMMARY_INTERACTIVE_AWESOME");
		}
		if (average >= 4.0)
		{
			isPositive = true;
			return ChooseRandomLine("RESULTSUMMARY_INTERACTIVE_GREAT");
		}
		if (average >= 3.0)
		{
			isPositive = true;
			return ChooseRandomLine("RESULTSUMMARY_INTERACTIVE_GOOD");
		}
		if (average >= 2.0)
		{
			isPositive = false;
			return ChooseRandomLine("RESULTSUMMARY_INTERACTIVE_OKAY");
		}
		if (average >= 1.0)
		{
			isPositive = false;
			return ChooseRandomLine("RESULTSUMMARY_INTERACTIVE_POOR");
		}
		isPositive = false;
		return ChooseRandomLine("RESULTSUMMARY_INTERACTIVE_AWFUL");
	}

	/// <summary>
	/// Joins the two lines with a space only when both are non-empty, so a missing line leaves no
	/// stray space.
	/// </summary>
	private string RaceResultText(ResultQuality quality, IList<int> interactiveResults)
	{
		bool isPositive;
		string text = InteractiveResultText(interactiveResults, out isPositive);
		string text2 = RaceExpectationsText(quality, isPositive);
		if (text.Length > 0 && text2.Length > 0)
		{
			return text + " " + text2;
		}
		if (text.Length > 0)
		{
			return text;
		}
		if (text2.Length > 0)
		{
			return text2;
		}
		return string.Empty;
	}

	/// <summary>
	/// Only the two below-expectations buckets add a rewind prompt. %REWINDS% becomes the profile's
	/// remaining rewinds when a Game with a profile is found; otherwise the marker stays and a
	/// warning is logged.
	/// </summary>
	private static string AddRewindTextIfNeeded(string basicText, ResultQuality quality)
	{
		string text = string.Empty;
		switch (quality)
		{
		case ResultQuality.WellBelowExpectations:
			text = StringDB.Get("RESULTSUMMARY_REWINDPROMPT_WELLBELOW");
			break;
		case ResultQuality.BelowExpectations:
			text = StringDB.Get("RESULTSUMMARY_REWINDPROMPT_BELOW");
			break;
		}
		if (text.Contains("%REWINDS%"))
		{
			Game game = Game.FindTopLevelGameObject();
			if (game != null && game.State != null && game.State.Profile != null)
			{
				text = text.Replace("%REWINDS%", game.State.Profile.rewindsRemaining.ToString());
			}
			else
			{
				Debug.LogWarning("Can't find a Game object to get at the UserProfile");
			}
		}
		if (text.Length > 0)
		{
			return basicText + " " + text;
		}
		return basicText;
	}

	/// <summary>
	/// %PLACING% is filled last, so it is replaced in both the basic text and the rewind prompt.
	/// </summary>
	public string GetRandomTuningResultText(int placing)
	{
		ResultQuality quality = QualityOfPlacing(placing);
		string basicText = TuningText(quality, placing);
		string text = AddRewindTextIfNeeded(basicText, quality);
		return text.Replace("%PLACING%", PositionFormatter.FormattedPlacing(placing));
	}

	public string GetRandomRaceResultText(int placing, IList<int> interactiveResults)
	{
		ResultQuality quality = QualityOfPlacing(placing);
		string basicText = RaceResultText(quality, interactiveResults);
		string text = AddRewindTextIfNeeded(basicText, quality);
		return text.Replace("%PLACING%", PositionFormatter.FormattedPlacing(placing));
	}

	public string GetRandomExpectedPlacingLine()
	{
		// A prefix match on EXPECTATIONS also catches the EXPECTATIONS_LAST keys, so those are
		// removed unless the player is predicted last (index Count - 1). At least one key must
		// remain, since the index is taken without checking the count.
		bool isLast = CurrentExpectedPosition == driverManager.m_racingDrivers.Count - 1;
		string prefix = (isLast ? "EXPECTATIONS_LAST" : "EXPECTATIONS");
		List<string> stringsWithPrefix = StringDB.Instance.GetStringsWithPrefix(prefix);
		if (!isLast) stringsWithPrefix.RemoveAll(s => s.StartsWith("EXPECTATIONS_LAST"));
		string key = stringsWithPrefix[UnityEngine.Random.Range(0, stringsWithPrefix.Count)];
		return StringDB.Get(key).Replace("[ESTIMATE]", PositionFormatter.FormattedPlacing(CurrentExpectedPosition));
	}
}
