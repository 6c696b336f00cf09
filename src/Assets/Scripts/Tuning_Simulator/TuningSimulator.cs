/*
 * Runs a rev-matching minigame of three stages, driven from Update. The player holds an
 * accelerator to raise RPM between 800 and 9400, or releases it to let RPM fall. Target bands
 * spawn on the right of a trace and slide left through a chain of tweens. On a fixed tick the
 * trace shifts one bar, and the live level is scored against the band currently being scored.
 * UpdateTimers moves each stage through waiting, countdown, play and a post-stage pause, then
 * stores a result, saves the position indicator's value to the key store and raises
 * OnStageCompleted. Reset must run before play, because it allocates the per-tick tallies.
 * AutoTune replaces player input with a bot that marks every stage Awesome.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class TuningSimulator : MonoBehaviour
{
	/// <summary>
	/// Raised by OnStageCompletion with the stage index, that stage's stored result (0 once the
	/// index reaches the stage count), and scoreForLabel divided by 100.
	/// </summary>
	public delegate void StageCompletionDelegate(int stageIndex, int result, float percent);

	public StageCompletionDelegate OnStageCompleted
	{
		get;
		set;
	}

	/// <summary>
	/// Raised by OnMidFlowRewind, after the band tweeners have been restored.
	/// </summary>
	public delegate void RewindDelegate();

	public RewindDelegate OnRewindRequested
	{
		get;
		set;
	}

	/// <summary>
	/// These bounds clamp RPM in Update and map RPM onto the 0 to 1 level used by the needle, the
	/// bands and scoring.
	/// </summary>
	private const float kMinimumRPM = 800.0f;
	private const float kMaximumRPM = 9400.0f;

	/// <summary>
	/// Key store entry that holds lastTunedPosition across sessions; it is read in Awake and
	/// written whenever a run completes.
	/// </summary>
	private const string tuningPositionKey = "tuningSimulator.lastTunedPosition";

	/// <summary>
	/// Invoked by DelayedCompleteOfAutoTune once the bot has finished every stage.
	/// </summary>
	public delegate void AutoTuneCompleteDelegate();

	// This data is loaded in via website push
	public static DifficultySetting[] difficultySettings =
	{
		new DifficultySetting(4648.0f, 0.25f, 0.45f, 1, new Vector2(0.4f, 0.7f)), // Difficulty 0
		new DifficultySetting(4648.0f, 0.3f, 0.45f, 1, new Vector2(0.4f, 0.7f)), // Difficulty 1
		new DifficultySetting(4648.0f, 0.3f, 0.4f, 1, new Vector2(0.4f, 0.7f)), // Difficulty 2
		new DifficultySetting(4648.0f, 0.325f, 0.4f, 1, new Vector2(0.4f, 0.7f)), // Difficulty 3

		new DifficultySetting(4648.0f, 0.3f, 0.45f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 4
		new DifficultySetting(4648.0f, 0.3f, 0.45f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 5
		new DifficultySetting(5019.0f, 0.325f, 0.45f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 6
		new DifficultySetting(5019.0f, 0.325f, 0.45f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 7
		new DifficultySetting(5019.0f, 0.325f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 8
		new DifficultySetting(5019.0f, 0.325f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 9
		new DifficultySetting(5019.0f, 0.35f, 0.45f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 10
		new DifficultySetting(5019.0f, 0.35f, 0.45f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 11
		new DifficultySetting(5019.0f, 0.35f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 12
		new DifficultySetting(5422.0f, 0.35f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 13
		new DifficultySetting(5422.0f, 0.375f, 0.45f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 14
		new DifficultySetting(5422.0f, 0.375f, 0.4f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 15
		new DifficultySetting(5422.0f, 0.375f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 16
		new DifficultySetting(5422.0f, 0.375f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 17
		new DifficultySetting(5422.0f, 0.4f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 18
		new DifficultySetting(5422.0f, 0.4f, 0.3f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 19
		new DifficultySetting(5422.0f, 0.425f, 0.35f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 20
		new DifficultySetting(5422.0f, 0.425f, 0.3f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 21
		new DifficultySetting(5422.0f, 0.45f, 0.3f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 22
		new DifficultySetting(5422.0f, 0.45f, 0.25f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 23
		new DifficultySetting(5422.0f, 0.45f, 0.25f, 2, new Vector2(0.1f, 0.50f)), // Difficulty 24
		new DifficultySetting(5422.0f, 0.325f, 0.45f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 25

		new DifficultySetting(5422.0f, 0.325f, 0.45f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 26
		new DifficultySetting(5422.0f, 0.325f, 0.4f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 27
		new DifficultySetting(5422.0f, 0.325f, 0.4f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 28
		new DifficultySetting(5422.0f, 0.325f, 0.35f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 29
		new DifficultySetting(5422.0f, 0.325f, 0.35f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 30
		new DifficultySetting(5422.0f, 0.35f, 0.4f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 31
		new DifficultySetting(5422.0f, 0.35f, 0.4f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 32
		new DifficultySetting(5422.0f, 0.35f, 0.35f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 33
		new DifficultySetting(5422.0f, 0.35f, 0.35f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 34
		new DifficultySetting(5810.0f, 0.375f, 0.35f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 35
		new DifficultySetting(5810.0f, 0.375f, 0.3f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 36
		new DifficultySetting(5810.0f, 0.375f, 0.3f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 37
		new DifficultySetting(6197.0f, 0.4f, 0.3f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 38
		new DifficultySetting(6197.0f, 0.4f, 0.3f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 39
		new DifficultySetting(6197.0f, 0.4f, 0.25f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 40
		new DifficultySetting(6197.0f, 0.4f, 0.25f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 41
		new DifficultySetting(6584.0f, 0.425f, 0.25f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 42
		new DifficultySetting(6584.0f, 0.425f, 0.25f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 43
		new DifficultySetting(6972.0f, 0.45f, 0.25f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 44
		new DifficultySetting(6972.0f, 0.45f, 0.25f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 45
		new DifficultySetting(6972.0f, 0.45f, 0.2f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 46
		new DifficultySetting(6972.0f, 0.45f, 0.2f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 47
		new DifficultySetting(7359.0f, 0.475f, 0.2f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 48
		new DifficultySetting(7359.0f, 0.475f, 0.2f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 49
		new DifficultySetting(7746.0f, 0.5f, 0.2f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 50
		new DifficultySetting(7746.0f, 0.5f, 0.2f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 51
		new DifficultySetting(7746.0f, 0.5f, 0.15f, 3, new Vector2(0.1f, 0.50f)), // Difficulty 52
	};

	/// <summary>
	/// InverseLerp clamps the result, so for example 5100 RPM gives (5100-800)/8600 = 0.5, and
	/// anything below 800 gives 0.
	/// </summary>
	public float LevelFromRPM(float rpm)
	{
		return Mathf.InverseLerp(kMinimumRPM, kMaximumRPM, rpm);
	}

	/// <summary>
	/// Inverse of LevelFromRPM: level 0.5 gives 5100 RPM. Lerp clamps the level to 0 to 1, so
	/// results stay within 800 to 9400.
	/// </summary>
	public float RPMFromLevel(float level)
	{
		return Mathf.Lerp(kMinimumRPM, kMaximumRPM, level);
	}

	public float currentLevel
	{
		get
		{
			return LevelFromRPM(currentRPM);
		}
	}

	/// <summary>
	/// Returns the cached position: loaded in Awake, and overwritten by OnStageCompletion,
	/// DelayedCompleteOfAutoTune or SetStartPositionForTutorial.
	/// </summary>
	public int getLastTunedPosition()
	{
		return lastTunedPosition;
	}

	private void Awake()
	{
		// Builds the trace bars before any Sync call indexes them. The bar timing uses the
		// inspector targetSpeed until SyncToDifficulty recomputes it.
		InstantiateRevTraceBars();
		if (prefabTargetRange == null)
		{
			DebugOut.LogError("Needs prefabTargetRange to function");
		}
		if (colors.Length == 0)
		{
			DebugOut.LogError(string.Format("Invalid colors array on {0}", DebugUIHelper.ScenePath(this)));
		}
		scoreLabel.text = "0%";
		positionIndicator.UpdatePosition(0.0f);
		// Replaces the field's initial value with whatever the key store returns for the saved
		// key.
		lastTunedPosition = Game.DefaultKeyStore.GetInt(tuningPositionKey);
		DebugOut.Log("lastTunedPosition from saved state: " + lastTunedPosition);
	}

	// Does the initial setup of a tuning simulator instance and handles restoration from a savepoint for eg. rewinds
	public void Reset(int tuningDifficulty, int _currentStage, int[] _currentResults, int _randomSeed, float sensitivity, float currentScore)
	{
		DebugOut.Log("TuningSimulator.Reset");
		// Clearing autoTuning sends Update down the manual path again, and clears the pedal hiding
		// done for the bot.
		autoTuning = false;
		DidAutoTune = false;
		// Runs first because it destroys every live band and recomputes the bar timing that the
		// later syncs depend on.
		SyncToDifficulty(tuningDifficulty);
		currentStage = _currentStage;
		
		// A fresh run starts at idle RPM with 0%. A restored later stage keeps the current RPM and
		// takes the saved fraction as a percent, so a currentScore of 0.42 shows 42%.
		if (currentStage == 0) {
			currentRPM = kMinimumRPM;
			scoreForLabel = 0.0f;
		} else {
			scoreForLabel = currentScore * 100.0f;
		}
		if (scoreLabel != null)
		{
			scoreLabel.text = scoreForLabel.ToString("F0") + "%";
		}
		else
		{
			DebugOut.Log("Score label not found!");
		}
		
		// Starts at the fraction of stages already done, for example 1/3 at stage 1. SyncRevTrace
		// then adds scorePerBarForCurrent to it each scored tick.
		maxPossibleLableScore = currentStage / (float)kNumStages;

		if (positionIndicator != null)
		{
			positionIndicator.UpdatePosition(scoreForLabel);
			
			ExpectedPlacingHelper expectedPlacingHelper = new ExpectedPlacingHelper(FrontEnd.S_Instance ().Game.State.driverManager);
			
			int worstPosition = expectedPlacingHelper.CurrentExpectedPosition;
			int bestPosition = expectedPlacingHelper.ExpectedPositionBasedOnBestInteractiveResults;

			const int maxBestAndWorseDifference = 4;
			
			const int startPosition = 3; // Position index spans from 0 (last) to 4 (first)

			// Forces the indicator's best and worst to span at least 4 places. For example, worst
			// 6 and best 5 become best 2; worst 2 and best 1 fall back to worst 3 and best 0.
			if (worstPosition - bestPosition < maxBestAndWorseDifference) {
				if (worstPosition >= maxBestAndWorseDifference) {
					bestPosition = worstPosition - maxBestAndWorseDifference;
				} else {
					worstPosition = startPosition;
					bestPosition = 0;
				}
			}

			positionIndicator.SetBestWorstPositions(worstPosition, bestPosition);	
		} else {
			DebugOut.Log("Position indicator not found!");
		}

		numStagesPassed = 0;
		// The array is reused across calls and only reallocated when it is missing or shorter than
		// the stage count.
		if (results == null || results.Length < kNumStages)
		{
			results = new int[kNumStages];
		}
		if (_currentResults != null)
		{
			// The passed count is rebuilt from the restored results, where any result above 0
			// counts as passed.
			for (int i = 0; i < _currentResults.Length; ++i)
			{
				results[i] = _currentResults[i];
				if (StageResultFromResult(results[i]) == StageResult.Passed)
				{
					numStagesPassed++;
				}
			}
		}
		else
		{
			DebugOut.Log("Failing everything!!");
			// Zero is read as Failed rather than Incomplete by StageResultFromResult, so every
			// indicator shows a finished, failed stage.
			for (int i = 0; i < kNumStages; ++i)
			{
				results[i] = 0;
			}
		}
		// With all three timers negative, WaitingToStart is true, InStage is false and
		// UpdateTimers waits for the countdown trigger.
		timeRemainingBeforeStart = -1.0f;
		timeRemainingInStage = -1.0f;
		timeRemainingBeforeNextStage = -1.0f;

		// Stage 0 always waits for the player to rev before counting down. Later stages keep
		// whatever flag was already set.
		if (currentStage == 0) {
			pauseBeforeNextStage = true;
		}

		SyncBars();
		SyncTitleLabel();
		SyncNeedleToLevel();
		SyncPedal();
		SyncIndicators();
		// After seeding, the ranges, gaps and lengths drawn later in SetRange follow from
		// _randomSeed.
		UnityEngine.Random.seed = _randomSeed + 3;
		// Only starts the engine sound when it is not already playing, so a restore does not
		// restart it.
		if (EngineSound != null && !EngineSound.engineevent.IsPlaying())
		{
			EngineSound.Play();
		}
		maxPossibleScore = 0;
		// Four slots, indexed by ResultForScore, which returns only 0 to 3. The tallies and
		// maxPossibleScore feed ResultForOverallScore.
		numBarsAtScore = new int[4];
		for (int i = 0; i < 4; i++)
		{
			numBarsAtScore[i] = 0;
		}
	}

	private void SyncToDifficulty(int difficulty)
	{
		// Out-of-range indices snap to the ends of the table: -1 uses entry 0, and a too-large
		// index uses the last entry.
		difficulty = Mathf.Clamp(difficulty, 0, difficultySettings.Length - 1);
		DifficultySetting setting = difficultySettings[difficulty];

		targetSpeed = setting.movementSpeed;
		revUpSpeed = setting.revSpeed;
		revDownSpeed = setting.revSpeed; // This is now unified
		numTargetsInStage = setting.numberOfBars;
		MinRangeLength = setting.barLengthRange.x;
		MaxRangeLength = setting.barLengthRange.y;
		// All three stage heights take the same band size, so band height no longer varies by
		// stage within a difficulty.
		StageHeights[0] = setting.barSize;
		StageHeights[1] = setting.barSize;
		StageHeights[2] = setting.barSize;
		
		// Recomputes barWidth and the tick interval for the new targetSpeed. Bars are only created
		// when fewer than 23 exist.
		InstantiateRevTraceBars();
		RemoveAllTargets();
	}

	/// <summary>
	/// Spawns one band at the right of the trace and sets up its timers and growth tweens.
	/// UpdateTargets enables it later.
	/// </summary>
	private void SetRange(int _stage)
	{
		// StageHeights has three entries, so any stage index past them spawns nothing.
		if (_stage >= StageHeights.Length)
		{
			DebugOut.Log("Trying to set range for stage " + _stage);
			return;
		}
		TargetRange targetRange = new TargetRange();
		targetRange.rangeObject = (GameObject)Instantiate(prefabTargetRange);
		UISprite revTargetSprite = targetRange.rangeObject.GetComponent<UISprite>();
		revTargetSprite.transform.parent = revTraceContainer.transform;
		float height = StageHeights[_stage];
		float rangeCenter = 0.0f;
		// A later band's center is limited to levels the RPM can reach within the gap. Example:
		// last center 0.5 (5100 RPM), gap 0.4 s, rev speed 4650 gives ±1860 RPM, which is levels
		// 0.716 and 0.284. With height 0.15 the upper bound is clamp(0.716, 0.35, 0.75) = 0.716
		// and the lower is clamp(0.284, 0.5, 0.716) = 0.5.
		if (activeRanges.Count > 0)
		{
			targetRange.gap = UnityEngine.Random.Range(MinDelayBetweenTargets, MaxDelayBetweenTargets);
			float lastLevel = (activeRanges[activeRanges.Count - 1].rangeStart + activeRanges[activeRanges.Count - 1].rangeEnd) * 0.5f;
			float lastRPM = RPMFromLevel(lastLevel);

			float nextHighestRPM = lastRPM + targetRange.gap * revUpSpeed;
			float nextHighestLevel = LevelFromRPM(nextHighestRPM);
			float highestPossibleCenter = Mathf.Clamp(nextHighestLevel, RangeStart, RangeEnd - height);

			float nextLowestRPM = lastRPM - targetRange.gap * revDownSpeed;
			float nextLowestLevel = LevelFromRPM(nextLowestRPM);
			float lowestPossibleCenter = Mathf.Clamp(nextLowestLevel, RangeStart + height, highestPossibleCenter);

			rangeCenter = UnityEngine.Random.Range(lowestPossibleCenter, highestPossibleCenter);
		}
		else
		{
			// The first band of a batch can sit anywhere between RangeStart and RangeEnd, and it
			// has no gap.
			rangeCenter = UnityEngine.Random.Range(RangeStart, RangeEnd);
			targetRange.gap = 0.0f;
		}
		// The band is clipped to the 0 to 1 level range and re-centered on what remains. A center
		// of 0.95 with height 0.15 gives 0.875 to 1.0 and a center of 0.9375.
		targetRange.rangeStart = Mathf.Clamp(rangeCenter - height * 0.5f, 0.0f, 1.0f);
		targetRange.rangeEnd = Mathf.Clamp(rangeCenter + height * 0.5f, 0.0f, 1.0f);
		rangeCenter = (targetRange.rangeEnd + targetRange.rangeStart) * 0.5f;
		targetRange.rangeLength = UnityEngine.Random.Range(MinRangeLength, MaxRangeLength);

		// Align it to the bar that's entering from the right
		float localXPos = rangeCenter - 0.5f;

		// The container's local space is centered on zero, so level 0.5 sits at y 0, and the band
		// spawns at spawnX on the right.
		revTargetSprite.transform.localPosition = new Vector3(spawnX, localXPos, 0.0f);

		DebugOut.Log("Starting position: " + targetRange.rangeObject.transform.position.ToString("F8") + " local: " + targetRange.rangeObject.transform.localPosition);
		// Time for the band to grow to its full length at targetSpeed; for example, length 0.3 at
		// speed 0.3 takes 1 s.
		float animationTime = targetRange.rangeLength / targetSpeed;
		TweenScale tween1 = targetRange.rangeObject.GetComponent<TweenScale>();
		tween1.duration = animationTime;
		// The scale tween widens the band from almost zero to rangeLength while keeping its level
		// height. It starts disabled until timeTillStart runs out.
		tween1.from = new Vector3(0.00001f, targetRange.rangeEnd - targetRange.rangeStart, 1.0f);
		tween1.to = new Vector3(targetRange.rangeLength, targetRange.rangeEnd - targetRange.rangeStart, 1.0f);
		targetRange.rangeObject.transform.localScale = new Vector3(0.00001f, targetRange.rangeEnd - targetRange.rangeStart, 1.0f);
		tween1.enabled = false;
		TweenPosition tween2 = targetRange.rangeObject.GetComponent<TweenPosition>();
		tween2.duration = animationTime;
		tween2.from = revTargetSprite.transform.localPosition;
		// During growth the band also moves left by half its length, then StartMoving takes over
		// when the tween ends.
		tween2.to = new Vector3(revTargetSprite.transform.localPosition.x - targetRange.rangeLength * 0.5f, revTargetSprite.transform.localPosition.y, revTargetSprite.transform.localPosition.z);
		tween2.onFinished = StartMoving;
		tween2.enabled = false;
		// The sprite stays hidden until UpdateTimers passes timeTillStart.
		UISlicedSprite revTargetWriteSprite = targetRange.rangeObject.GetComponent<UISlicedSprite>();
		revTargetWriteSprite.depth = 2;
		revTargetWriteSprite.enabled = false;

		if (activeRanges.Count > 0)
		{
			// A later band starts after its random gap plus half its growth time; the first band
			// starts next frame.
			targetRange.timeTillStart = targetRange.gap + targetRange.rangeLength * 0.5f/targetSpeed;
		}
		else
		{
			targetRange.timeTillStart = 0.001f; // start it moving on the next frame
		}
		// The next spawn waits one growth time, counted only after the newest band has started, in
		// UpdateTargets.
		timeRemainingBeforeNextTarget = targetRange.rangeLength/targetSpeed;
		targetRange.timeActive = targetRange.rangeLength/targetSpeed;
		// The band becomes the scored one after it travels distFromSpawnToActive plus 0.32 at
		// targetSpeed. For example, (0.7+0.32)/0.3 = 3.4 s after it starts.
		targetRange.timeTillActive = targetRange.timeTillStart + (distFromSpawnToActive + 0.32f) / targetSpeed;

		if (activeRanges.Count == 0)
		{
			currentRange = 0;
		}

		activeRanges.Add(targetRange);
		numTargetsProduced++;
	}

	/// <summary>
	/// Counts down every band's start, activation and active-window timers each frame while
	/// InStage, and spawns the next band when due.
	/// </summary>
	private void UpdateTargets()
	{
		for (int i = 0; i < activeRanges.Count; i++)
		{
			TargetRange range = activeRanges[i];
			if (range.timeTillStart > 0)
			{
				range.timeTillStart -= Time.deltaTime;
				if (range.timeTillStart <= 0)
				{
					// Reveals the band and starts its growth tweens together.
					range.rangeObject.GetComponent<UISlicedSprite>().enabled = true;
					range.rangeObject.GetComponent<TweenPosition>().enabled = true;
					range.rangeObject.GetComponent<TweenScale>().enabled = true;
				}
			}
			if (range.timeTillActive > 0)
			{
				range.timeTillActive -= Time.deltaTime;
				if (range.timeTillActive <= 0)
				{
					// The band whose activation timer expires becomes the scored band.
					currentRange = i;
					float numBarsInRange = range.rangeLength/barWidth;
					// If exactly numBarsInRange ticks score this band at full marks, it adds
					// 100/(3·numTargetsInStage) label points. For example, a 0.3-long band spans
					// 23 bars of width 0.013, giving 100/9/23 ≈ 0.48 per tick.
					scorePerBarForCurrent = 100.0f / (3 * numTargetsInStage)/numBarsInRange;
				}
			}
			else if (range.timeActive >= 0)
			{
				range.timeActive -= Time.deltaTime;
			}
			// The timers were changed on a local copy; storing it back keeps them if TargetRange
			// is a struct.
			activeRanges[i] = range;
		}
		// Spawning stops once numTargetsProduced reaches numTargetsInStage for this stage.
		if (activeRanges.Count == 0 || activeRanges[activeRanges.Count - 1].timeTillStart <= 0)
		{
			timeRemainingBeforeNextTarget -= Time.deltaTime;
			if (timeRemainingBeforeNextTarget <= 0 && numTargetsProduced < numTargetsInStage)
			{
				SetRange(currentStage);
			}
		}
	}

	/// <summary>
	/// Linear search of the live bands by object; returns -1 when the object is not present.
	/// </summary>
	private int FindRangeFromGameObj(GameObject obj)
	{
		for (int i = 0; i < activeRanges.Count; i++)
		{
			if (activeRanges[i].rangeObject == obj)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Restores each tweener under the trace container to the enabled state recorded by
	/// DisableAllTweeners. The flag makes repeated calls do nothing.
	/// </summary>
	private void EnableAllTweeners()
	{
		if (tweenersEnabled == false)
		{
			foreach (UITweener tweener in IterationTools.FindInChildren<UITweener>(revTraceContainer))
			{
				Debug.Log(string.Format("{0} was previously {1}", DebugUIHelper.ScenePath(tweener), previousTweenerStates[tweener] ? "enabled" : "disabled"));
				tweener.enabled = previousTweenerStates[tweener];
			}
			tweenersEnabled = true;
		}
	}

	private Dictionary<UITweener, bool> previousTweenerStates = new Dictionary<UITweener, bool>();

	/// <summary>
	/// Records and then disables every tweener under the trace container, which freezes band
	/// motion. It only acts when the tweeners are currently enabled, so the recorded states are not
	/// overwritten.
	/// </summary>
	private void DisableAllTweeners()
	{
		if (tweenersEnabled)
		{
			previousTweenerStates.Clear();

			foreach (UITweener tweener in IterationTools.FindInChildren<UITweener>(revTraceContainer))
			{
				previousTweenerStates.Add(tweener, tweener.enabled);
				Debug.Log(string.Format("Remembering that {0} was {1} before it was disabled", DebugUIHelper.ScenePath(tweener), previousTweenerStates[tweener] ? "enabled" : "disabled"));
				tweener.enabled = false;
			}
			tweenersEnabled = false;
		}
	}

	// When we turned either true or false, track that.
	private bool pauseBeforeNextStage = true;	

	/// <summary>
	/// Tracks whether the band tweeners are live; it is toggled only by the two methods above.
	/// </summary>
	private bool tweenersEnabled = true;

	/// <summary>
	/// Second tween phase, chained from the growth tween. The same TweenPosition is reused to slide
	/// the full-length band left by distanceToEnd minus its length at targetSpeed, for example
	/// 1.5-0.3 = 1.2 units in 4 s, and then StartShrinking is chained.
	/// </summary>
	private void StartMoving(UITweener tween)
	{
		GameObject rangeObject = tween.gameObject;
		int index = FindRangeFromGameObj(rangeObject);
		TargetRange targetRange = activeRanges[index];
		TweenPosition tweenPos = (TweenPosition)tween;
		tweenPos.from = rangeObject.transform.localPosition;
		float distFromEndOfSlider = (distanceToEnd - targetRange.rangeLength);
		Vector3 result = rangeObject.transform.localPosition;
		result.x -= distFromEndOfSlider;
		tweenPos.to = result; // modified to account for slider at 0.9
		tweenPos.onFinished = StartShrinking;
		tweenPos.duration = distFromEndOfSlider / targetSpeed;
		tweenPos.enabled = true;
		tweenPos.delay = 0.0f;
		tweenPos.Reset();
		tweenPos.Play(true);
		activeRanges[index] = targetRange;
	}

	/// <summary>
	/// Last phase: over rangeLength/targetSpeed the band moves left by half its length while its
	/// width shrinks to almost zero, and then RemoveTarget runs.
	/// </summary>
	private void StartShrinking(UITweener tween)
	{
		GameObject rangeObject = tween.gameObject;
		int index = FindRangeFromGameObj(rangeObject);
		TargetRange targetRange = activeRanges[index];
		TweenPosition tweenPos = (TweenPosition)tween;
		tweenPos.from = tweenPos.to;
		Vector3 result = rangeObject.transform.localPosition;
		result.x -= targetRange.rangeLength/2.0f;
		tweenPos.to = result;
		tweenPos.onFinished = RemoveTarget;
		tweenPos.duration = targetRange.rangeLength/targetSpeed;
		tweenPos.delay = 0.0f;
		TweenScale tweenScale = rangeObject.GetComponent<TweenScale>();
		tweenScale.delay = 0.0f;
		// The scale tween starts from the full width that the growth tween reached.
		tweenScale.duration = tweenPos.duration; // our tweens happen at the same time
		tweenScale.from = tweenScale.to;
		result = tweenScale.to;
		result.x = 0.00001f;
		tweenScale.to = result;
		tweenScale.Reset();
		tweenPos.Reset();
		tweenPos.Play(true);
		tweenScale.Play(true);
		activeRanges[index] = targetRange;
	}

	/// <summary>
	/// Always removes the oldest band rather than the tween's own object, which relies on bands
	/// finishing in spawn order. The decrement keeps currentRange on the same band after the list
	/// shifts; at 0 it stays, now naming the next band.
	/// </summary>
	private void RemoveTarget(UITweener tween)
	{
		activeRanges[0].rangeObject.GetComponent<UISlicedSprite>().enabled = false;
		Destroy(activeRanges[0].rangeObject);
		activeRanges.RemoveAt(0);
		if (currentRange != 0)
		{
			currentRange--;
		}
	}

	/// <summary>
	/// Destroys every band object and resets the spawn count; SyncToDifficulty relies on this when
	/// the difficulty changes.
	/// </summary>
	private void RemoveAllTargets()
	{
		for (int i = 0; i < activeRanges.Count; ++i)
		{
			activeRanges[i].rangeObject.GetComponent<UISlicedSprite>().enabled = false;
			Destroy(activeRanges[i].rangeObject);
		}
		activeRanges.Clear();
		numTargetsProduced = 0;
	}

	/// <summary>
	/// Input flag read by Update; UpdateAutoTune also drives it while the bot plays.
	/// </summary>
	public void OnAcceleratorTouchStart()
	{
		accelerateInputActive = true;
	}

	public void OnAcceleratorTouchEnd()
	{
		accelerateInputActive = false;
	}

	/// <summary>
	/// True when the live level lies in [rangeStart, rangeEnd) of the band being scored. It is
	/// false when there is no such band or when that band is not active.
	/// </summary>
	public bool InRange
	{
		get
		{
			if(activeRanges.Count <= currentRange)
			{
				return false;
			}

			if(activeRanges[currentRange].active == false || activeRanges[currentRange].rangeStart < 0)
			{
				return false;
			}
			return (currentLevel >= activeRanges[currentRange].rangeStart && 
					currentLevel < activeRanges[currentRange].rangeEnd);
		}
	}

	/// <summary>
	/// Each frame updates RPM from the input, then feeds either the bot or the timer, target and
	/// trace logic.
	/// </summary>
	private void Update()
	{
		if (frontEnd != null)
		{
			// An open front-end popup freezes RPM, timers and target spawning for that frame.
			if (frontEnd.ActivePopup != null)
			{
				return;
			}
		}
		else
		{
			Debug.LogError("No front end");
		}

		if (accelerateInputActive)
		{
			if (currentRPM < kMaximumRPM)
			{
				// For example, at 4650 RPM/s and a 0.02 s frame, RPM rises 93; a full sweep from
				// 800 to 9400 takes about 1.85 s.
				currentRPM = Mathf.Min(currentRPM + Time.deltaTime * revUpSpeed, kMaximumRPM);
			}
		}
		else if (currentRPM > kMinimumRPM)
		{
			currentRPM = Mathf.Max(currentRPM - Time.deltaTime * revDownSpeed, kMinimumRPM);
		}
		if (EngineSound != null)
		{
			// The sound receives RPM as a fraction of the maximum, not the 800-based level.
			EngineSound.UpdateRPM(currentRPM / kMaximumRPM);
		}

		if (autoTuning)
		{
			UpdateAutoTune();
		}
		else
		{
			UpdateTimers();

			SyncNeedleToLevel();
			SyncPedal();

			if (InStage)
			{
				// Band timers, and therefore spawning and activation, only advance during play.
				UpdateTargets(); // Do this when followed
			}

			SyncRevTrace();
		}
	}

	/// <summary>
	/// Returns a trace bar's current tint for the left shift in SyncRevTrace; callers pass bars 1
	/// to 22.
	/// </summary>
	private Color BarColour(int barNum)
	{
		if (barNum > kNumTraceBars || barNum < 0)
		{
			return Color.black;
		}
		return traceBarObjects[barNum].GetComponent<UISprite>().color;
	}

	/// <summary>
	/// The rightmost bar follows the live level every frame. Every timeBetweenBarUpdates, one tick
	/// is scored and each other bar copies its right neighbour, so the trace scrolls left one bar.
	/// </summary>
	private void SyncRevTrace()
	{
		SyncIndicators();
		timeSinceLastBarUpdate += Time.deltaTime;
		float lastBarLevel = Mathf.Max(currentLevel, minBarValue); // We don't want the bar to go zero width.  This function makes sure that doesn't happen.

		SyncRevTraceBar(kNumTraceBars -1, lastBarLevel);
		if (timeSinceLastBarUpdate >= timeBetweenBarUpdates)
		{
			if(activeRanges.Count > currentRange)
			{
				// If were not supposed to be using the revbar, it's because the buttons are being shown and we dont want to count those bars for a set
				if(activeRanges[currentRange].active == true)
				{
					// Each tick adds to the bucket for its result and to the tick total;
					// ResultForOverallScore later turns these into fractions.
					numBarsAtScore[ResultForScore(ScoreForLevel(currentLevel))]++;
					maxPossibleScore++;

					scoreForLabel += (LabelScoreForLevel(currentLevel) * scorePerBarForCurrent);
					maxPossibleLableScore += scorePerBarForCurrent;

					scoreLabel.text = scoreForLabel.ToString("F0") + "%";

					positionIndicator.UpdatePosition(scoreForLabel);
				}	
			}

			// Bar 22 is left out here; the next frame overwrites it with the live level.
			for (int i = 0; i < kNumTraceBars-1; ++i)
			{
				// Get the bar's values from the bar to the "right" of our current location. When we get to the end, we create a new bar, so there's a new empty bar on the right.
				UpdateRevTraceBar(i, LevelForBar(i+1), BarColour(i+1));
			}
			// Subtracting the interval, instead of zeroing the timer, keeps the average tick rate
			// steady when frames overshoot.
			timeSinceLastBarUpdate -= timeBetweenBarUpdates;
		}
	}

	private float TraceProportion
	{
		get
		{
			// For example, 12 s left of 30 gives 0.6. The timer's -1 resting value gives above 1,
			// which the clamp caps.
			float progress = 1.0f - (timeRemainingInStage / stageDuration);
			progress = Mathf.Clamp(progress, 0.0f, 1.0f);
			return progress;
		}
	}

	private void SyncNeedleToLevel()
	{
		if (revNeedlePivot != null)
		{
			float angle = LevelToAngle(currentLevel);
			revNeedlePivot.eulerAngles = new Vector3(0, 0, angle);
		}
	}

	/// <summary>
	/// Tints indexed by per-tick result: red for poor through green for great. TintColorForResult
	/// clamps into this array, and Awake logs an error if it is empty.
	/// </summary>
	public Color[] colors = { new Color(1.0f, 0.0f, 0.0f), new Color(1.0f, 0.5f, 0.0f), new Color(1.0f, 1.0f, 0.0f), new Color(0.0f, 1.0f, 0.0f)};
	/// <summary>
	/// Result codes 0 to 4 map to feedback; negative or unknown codes show Poor.
	/// </summary>
	private FeedbackLabel.Feedback FeedbackForResult(int result)
	{
		switch(result)
		{
			case kResultAwesome:
				return FeedbackLabel.Feedback.Awesome;
			
			case kResultGreat:
				return FeedbackLabel.Feedback.Great;
			
			case kResultGood:
				return FeedbackLabel.Feedback.Good;
			
			case kResultOK:
				return FeedbackLabel.Feedback.OK;
			
			case kResultPoor:
			default:
				return FeedbackLabel.Feedback.Poor;
		}
	}

	/// <summary>
	/// Ticks only reach Great through ResultForScore. Awesome comes only from ResultForOverallScore
	/// or the bot. Results above 0 count as passed.
	/// </summary>
	private const int kResultAwesome = 4;
	private const int kResultGreat = 3;
	private const int kResultGood = 2;
	private const int kResultOK = 1;
	private const int kResultPoor = 0;

	/// <summary>
	/// Midpoint of the scored band; currentRange must index a live band.
	/// </summary>
	private float TargetAverageLevel
	{
		get
		{
			return Mathf.Lerp(activeRanges[currentRange].rangeStart, activeRanges[currentRange].rangeEnd, 0.5f);
		}
	}

	/// <summary>
	/// Gives 1 at the band center, falling linearly to 0 at its edge and staying 0 beyond. For band
	/// 0.4 to 0.6, level 0.55 gives 1-0.05/0.1 = 0.5.
	/// </summary>
	private float ScoreForLevel(float levelToConsider)
	{
		float avgError = Mathf.Abs(levelToConsider - TargetAverageLevel);
		float maxError = (activeRanges[currentRange].rangeEnd - activeRanges[currentRange].rangeStart)*0.5f;
		float error01 = Mathf.InverseLerp(0, maxError, avgError);
		float ndScore = 1 - error01;
		return ndScore;
	}

	private float LabelScoreForLevel(float levelToConsider)
	{
		float awesomeScore = 0.8f;
		float goodScore = 0.5f;
		float zeroScore = 0.0f;

		// Both remaps below return ndScore unchanged, for example 0.65 stays 0.65. The effect is
		// only to round scores above 0.8 up to 1 and to clamp anything at or below 0 to 0.
		float ndScore = ScoreForLevel(levelToConsider);

		if (ndScore > awesomeScore)
		{
			return 1;
		}
		else if (ndScore > goodScore)
		{
			float remappedScore = Mathf.InverseLerp(goodScore, awesomeScore, ndScore) * (awesomeScore - goodScore) + goodScore;
			return remappedScore;
		}
		else if (ndScore > zeroScore)
		{
			float remappedScore = Mathf.InverseLerp(zeroScore, goodScore, ndScore)* goodScore; // Average scores go from 0 to 50%;
			return remappedScore;
		}
		else return 0;
	}

	/// <summary>
	/// Per-tick grading: above 0.8 is Great, above 0.5 Good, above 0 OK, else Poor. It never
	/// returns Awesome.
	/// </summary>
	private int ResultForScore(float scoreToConsider)
	{
		float awesomeScore = 0.8f;
		float goodScore = 0.5f;
		float zeroScore = 0.0f;

		if (scoreToConsider > awesomeScore)
		{
			return kResultGreat;
		}
		else if (scoreToConsider > goodScore)
		{
			return kResultGood;
		}
		else if (scoreToConsider > zeroScore)
		{
			return kResultOK;
		}
		else
		{
			return kResultPoor;
		}
	}

	// Combines the per-bar results of the stage into one overall result
	private int ResultForOverallScore()
	{
		float percentAwesome = (numBarsAtScore[kResultGreat]/maxPossibleScore); // NOTE:  I AM USING KRESULT GREAT ON PURPOSE.  IT IS THE VALUE FOR GREAT AND I DONT WANT TO RELY ON IT BEING GREAT();
		// Integer counts are divided by a float, so these are real fractions. If no tick was
		// scored, 0/0 is NaN, every comparison below is false and the stage is Poor.
		float percentGood =  ((numBarsAtScore[kResultGood] + numBarsAtScore[kResultGreat]) / maxPossibleScore);
		float percentOK = ((numBarsAtScore[kResultOK] + numBarsAtScore[kResultGood] + numBarsAtScore[kResultGreat]) / maxPossibleScore);

		// For example, 100 ticks with 85 great, 8 good, 4 ok and 3 poor give 0.85, 0.93 and 0.97,
		// which is Awesome.
		if (percentOK > 0.95f && percentAwesome > 0.8f)
		{
			return kResultAwesome;
		}
		else if (percentOK > 0.9f && percentGood > 0.75f)
		{
			return kResultGreat;
		}
		else if (percentOK > 0.75f && percentGood > 0.5f)
		{
			return kResultGood;
		}
		else if (percentOK > 0.75f)
		{
			return kResultOK;
		}
		else
		{
			return kResultPoor;
		}
	}

	private bool WaitingToStart
	{
		get
		{
			// Negative means no countdown has begun; Reset sets -1.
			return (timeRemainingBeforeStart < 0);
		}
	}

	private void InstantiateRevTraceBars()
	{
		// Bars fill a 0.3-wide strip from the container's left edge, so each is 0.3/23 ≈ 0.013
		// wide. The tick interval is how long a band takes to move one bar width.
		float emptyProp = 0.0f;
		float barProp = 0.70f;
		float linesProp = 1.0f - (emptyProp + barProp);
		barWidth = linesProp / kNumTraceBars;
		float barX = -0.5f + emptyProp;
		float barY = -0.5f;
		timeBetweenBarUpdates = barWidth/targetSpeed;

		if (traceBarObjects.Count < kNumTraceBars)
		{
			for (int i = 0; i < kNumTraceBars; ++i)
			{
				GameObject traceBarObject = (GameObject)Instantiate(prefabTraceBar);
				traceBarObject.transform.parent = revTraceContainer.transform;
				traceBarObject.transform.localPosition = new Vector3(barX, barY, 0.0f);
				traceBarObject.transform.localScale = new Vector3(barWidth, 0.0001f, 1.0f);
				// New bars start hidden with almost no height until a sync shows them.
				traceBarObject.SetActive(false);
				traceBarObjects.Add(traceBarObject);
				barX += barWidth;
			}
		}
	}

	/// <summary>
	/// Counts SetRange spawns in the current stage; reset by RemoveAllTargets, OnStageFinished and
	/// ForceResult.
	/// </summary>
	int numTargetsProduced = 0;

	/// <summary>
	/// A bar's y scale is its level, which is how the shift copies levels between bars.
	/// </summary>
	private float LevelForBar(int barIndex)
	{
		GameObject traceBarObject = traceBarObjects[barIndex];
		return traceBarObject.transform.localScale.y;
	}

	/// <summary>
	/// Sets the live bar's height and colours it by the result of its level against the scored
	/// band. Heights are floored at 0.0001 so the scale never reaches zero.
	/// </summary>
	private void SyncRevTraceBar(int barIndex, float revLevel)
	{
		GameObject traceBarObject = traceBarObjects[barIndex];
		traceBarObject.SetActive(true);
		float localScaleY = Mathf.Clamp(revLevel, 0.0001f, 1.0f);
		traceBarObject.transform.localScale = new Vector3(traceBarObject.transform.localScale.x, localScaleY, traceBarObject.transform.localScale.z);
		UISprite sprite = traceBarObject.GetComponent<UISprite>();
		if (sprite != null)
		{
			if(activeRanges.Count > currentRange)
			{
				// Check to see if this is the active range
				if(activeRanges[currentRange].active == true)
					sprite.color = TintColorForResult(ResultForScore(ScoreForLevel(revLevel)));
				else
					sprite.color = Color.gray;	// if it's not, make it grey
			}
			else
			{
				sprite.color = Color.gray;	// This is for the Bar the rev sim has to create to perform the visual action of fading into the empty space
			}		
		}
	}

	/// <summary>
	/// Applies a height and colour copied from another bar, without rescoring them.
	/// </summary>
	private void UpdateRevTraceBar(int barIndex, float revLevel, Color color)
	{
		GameObject traceBarObject = traceBarObjects[barIndex];
		traceBarObject.SetActive(true);
		float localScaleY = Mathf.Clamp(revLevel, 0.0001f, 1.0f);
		traceBarObject.transform.localScale = new Vector3(traceBarObject.transform.localScale.x, localScaleY, traceBarObject.transform.localScale.z);
		UISprite sprite = traceBarObject.GetComponent<UISprite>();
		if (sprite != null)
		{
			sprite.color = color;
		}
	}

	/// <summary>
	/// Hides every trace bar; the two sync methods above reactivate any bar they touch.
	/// </summary>
	private void ResetRevTraceBars()
	{
		foreach (GameObject traceBarObject in traceBarObjects)
		{
			traceBarObject.SetActive(false);
		}
	}

	/// <summary>
	/// Level 0 points the needle at 207°, level 1 at -95° and level 0.5 at 56°. The InverseLerp
	/// over 0 to 1 only clamps the level.
	/// </summary>
	private float LevelToAngle(float level)
	{
		const float kMinAngle = 207.0f;
		const float kMaxAngle = -95.0f;
		float t = Mathf.InverseLerp(0.0f, 1.0f, level);
		float angle = Mathf.Lerp(kMinAngle, kMaxAngle, t);
		return angle;
	}

	private void SyncPedal()
	{
		// The pedal prompt shows only while waiting to start during manual play; the pedal itself
		// is hidden for the whole of auto-tune.
		bool showPedal = WaitingToStart && !autoTuning;
		if (pedalHighlight != null)
		{
			pedalHighlight.enabled = showPedal;
		}
		if (pedalPulser != null)
		{
			if (showPedal == false)
			{
				// The pulser is reset whenever it is hidden.
				pedalPulser.Reset();
			}
			pedalPulser.enabled = showPedal;
		}
		if (acceleratorPedal != null)
		{
			acceleratorPedal.SetActive(autoTuning == false);
		}
	}

	void SyncIndicators()
	{
		if (revNeedle != null)
		{
			const string greenNeedle = "Needle_green";
			const string redNeedle = "Needle_red";
			// Green when the level is inside the scored band, red otherwise; the sprite is only
			// reassigned on change.
			string spriteName = InRange ? greenNeedle : redNeedle;
			if (revNeedle.spriteName != spriteName)
			{
				revNeedle.spriteName = spriteName;
			}
		}
	}

	private bool InStage
	{
		get
		{
			// Play starts once the countdown reaches timeToStartTargets and lasts while the stage
			// timer is positive. With the defaults, bands start with 1 s of countdown left.
			return (timeRemainingBeforeStart <= timeToStartTargets && timeRemainingInStage > 0);
		}
	}

	private bool FinishedStage
	{
		get
		{
			return (timeRemainingBeforeNextStage >= 0);
		}
	}

	/// <summary>
	/// Moves the stage through its phases: waiting for a start trigger, counting down, playing,
	/// then a post-stage pause that ends in OnStageCompletion. Nothing here advances currentStage,
	/// so after completion every branch idles until the timers are set again.
	/// </summary>
	private void UpdateTimers()
	{
		// Once the stage index reaches the count, for example after auto-tune ends at stage 3,
		// this branch runs on each frame it holds, and OnStageFinished skips scoring.
		if (currentStage >= kNumStages)
		{
			OnStageFinished();
			OnStageCompletion();
		}
		else
		{
			if (WaitingToStart)
			{
				bool shouldStartCountdown = true;
				if (pauseBeforeNextStage)
				{
					// A paused start waits until the RPM rises above 800, that is, until the
					// player presses the pedal.
					shouldStartCountdown = currentLevel > 0.0f;
				}
				if (shouldStartCountdown)
				{
					timeRemainingBeforeStart = StartCountdownDuration;
					pauseBeforeNextStage = false;
					SyncBars();
				}
			}
			if (timeRemainingBeforeStart > timeToStartTargets)
			{
				timeRemainingBeforeStart -= Time.deltaTime;
				if (timeRemainingBeforeStart <= timeToStartTargets)
				{
					// Pinning the start timer to exactly timeToStartTargets makes InStage true on
					// this frame, and then it counts down to 0 during play.
					timeRemainingInStage = stageDuration;
					timeRemainingBeforeStart = timeToStartTargets;
				}
				SyncTitleLabel();
			}
			else if (timeRemainingBeforeNextStage >= 0)
			{
				timeRemainingBeforeNextStage -= Time.deltaTime;
				if (timeRemainingBeforeNextStage < 0)
				{
					OnStageCompletion();
				}
				SyncTitleLabel();
				// We're counting down to the start of the next stage. allow revving, but don't animate the
				// start countdown.
			}
			else if (timeRemainingInStage >= 0)
			{
				timeRemainingInStage -= Time.deltaTime;
				if (timeRemainingBeforeStart > 0)
				{
					timeRemainingBeforeStart -= Time.deltaTime;
					if (timeRemainingBeforeStart <= 0)
					{
						timeRemainingBeforeStart = 0;
					}
				}
				SyncTitleLabel();
				// Once every band has spawned, the earlier ones have been removed and the last
				// band's active window has run out, the stage ends early instead of waiting out
				// stageDuration.
				if (numTargetsProduced >= numTargetsInStage && activeRanges.Count == 1)
				{
					if (activeRanges[0].timeActive <= 0)
					{
						timeRemainingInStage = -1;
					}
				}
				if (timeRemainingInStage < 0)
				{
					OnStageFinished();
				}
			}
		}
	}

	private void SyncTitleLabel()
	{
		// The title shows, in priority order: blank during auto-tune, then the prompt to rev or
		// ready, then the countdown, then the feedback for the stage's result. Ceil makes 2.3 s
		// show as 3.
		bool isCountingDown = (timeRemainingBeforeStart > 0);
		bool isWaiting = (timeRemainingBeforeStart < 0);
		bool isFinished = (timeRemainingBeforeNextStage > 0);
		if (titleLabel != null)
		{
			if (autoTuning)
			{
				titleLabel.text = string.Empty;
			}
			else if (isWaiting)
			{
				if (pauseBeforeNextStage)
				{
					titleLabel.text = StringDB.Get("REVSTART");
				}
				else
				{
					titleLabel.text = StringDB.Get("READY");
				}
			}
			else if (isCountingDown)
			{
				titleLabel.text = string.Format("{0}...", Mathf.CeilToInt(timeRemainingBeforeStart));
			}
			else if (isFinished)
			{
				titleLabel.text = FeedbackLabel.TextForFeedback(FeedbackForResult(finalResult));
			}
			else
			{
				titleLabel.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Negative means not played, 0 failed, and any positive code, including OK, passed.
	/// </summary>
	private StageResult StageResultFromResult(int result)
	{
		if (result < 0)
		{
			return StageResult.Incomplete;
		}
		if (result == 0)
		{
			return StageResult.Failed;
		}
		return StageResult.Passed;
	}
  
  
	public enum StageResult
	{
		Incomplete,
		Passed,
		Failed,
	}

	private StageResult StageResultForStage(int stageIndex)
	{
		return StageResultFromResult(results[stageIndex]);
	}

	/// <summary>
	/// Stores a result from outside and jumps straight to the post-stage pause, so UpdateTimers
	/// calls OnStageCompletion after TimeAfterStageComplete.
	/// </summary>
	public void ForceResult(int stageIndex, int result)
	{
		results[stageIndex] = result;
		timeRemainingBeforeStart = 0;
		timeRemainingInStage = -1;
		timeRemainingBeforeNextStage = TimeAfterStageComplete;
		numTargetsProduced = 0;
		maxPossibleScore = 0;
		SyncBars();
	}

		/// <summary>
		/// The auto-tune button only shows before a manual stage starts, and rewind only after it
		/// has started. The stage indicators are then refreshed.
		/// </summary>
		public void SyncBars()
	{
		if (autoTunePane != null)
		{
			bool showAutoTune = WaitingToStart && !autoTuning;
			autoTunePane.SetActive(showAutoTune);
		}
		if (rewindPane != null)
		{
			bool showRewind = !WaitingToStart;
			rewindPane.SetActive(showRewind);
		}
		
		SyncStageResultIndicators();
	}

	/// <summary>
	/// Needs exactly one indicator per stage. Unplayed stages show no feedback, and the others show
	/// their feedback and pass state.
	/// </summary>
	private void SyncStageResultIndicators()
	{
		if (stageResultIndicators.Length != kNumStages)
		{
			DebugOut.LogError("Cannot sync stage result indicators - some UI controls are missing");
			return;
		}
		for (int i = 0; i < kNumStages; ++i)
		{
			TuningStageIndicator indicator = stageResultIndicators[i];

			if (indicator != null)
			{
				if (StageResultForStage(i) == StageResult.Incomplete)
				{
					indicator.feedback = FeedbackLabel.Feedback.None;
					indicator.success = false;
				}
				else
				{
					indicator.feedback = FeedbackForResult(results[i]);
					indicator.success = (StageResultForStage(i) == StageResult.Passed);
				}
				indicator.SyncChildren();
			}
		}
	}

	private void OnStageCompletion()
	{
		DebugOut.Log(string.Format("OnStageCompletion({0})", currentStage));

		// The engine sound stops after the last stage.
		if ((currentStage + 1) >= kNumStages && EngineSound != null)
		{
			EngineSound.Stop(); // No more needed! We're done!
		}
		
		// Shows the tutorial popup only when a stage fails and it is not the last entry in
		// results.
		if (currentStage < kNumStages && StageResultForStage(currentStage) == StageResult.Failed && currentStage + 1 < results.Length)
		{
			Game.TriggerTutorialPopupWithLines("CONVERSATION_QUALIFYING_FIRST_FAIL");
		}

		Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_QUALIFYING,
                                                 "OnStageCompletion",
                                                 "Stage:" + currentStage.ToString(),
                                                 (currentStage < kNumStages) ? results[currentStage] : 0);

        DriverState driver_state = FrontEnd.S_Instance ().Game.State.driverManager.PlayerDriver;
        // The indicator's final position becomes both the start and the race position, and it is
        // saved immediately.
        driver_state.startPosition = positionIndicator.currentPosition;
		driver_state.racePosition = positionIndicator.currentPosition;
		lastTunedPosition = positionIndicator.currentPosition;
		Game.DefaultKeyStore.SetInt(tuningPositionKey, lastTunedPosition);
		DebugOut.Log("Saving last tuned position as " + lastTunedPosition);
		Game.DefaultKeyStore.Save();
	
		if (OnStageCompleted != null)
		{
			// Percent is passed as a fraction, for example 57% becomes 0.57.
			OnStageCompleted(currentStage, (currentStage < kNumStages) ? results[currentStage] : 0, ((float)scoreForLabel)/100f);
		}
	}

	public int GetPlayerStartPosition() 
	{
		return lastTunedPosition;
	}

	/// <summary>
	/// Updates the in-memory position only; it reaches the key store at the next completion save.
	/// </summary>
	public void SetStartPositionForTutorial(int newStartPosition) {
		lastTunedPosition = newStartPosition;
	}

	/// <summary>
	/// Turns this stage's tick tallies into a result, records it and counts passes, then enters the
	/// post-stage pause and clears the spawn and tick counters.
	/// </summary>
	private void OnStageFinished()
	{
		if (currentStage < kNumStages)
		{
			finalResult = ResultForOverallScore();
			if (StageResultFromResult(finalResult) == StageResult.Passed)
			{
				DebugOut.Log("Succeeded");
				numStagesPassed++;
			}
			else
			{
				DebugOut.Log("Failed");
			}
			results[currentStage] = finalResult;
		}
		SyncBars();
		SyncTitleLabel();
		SyncRevTrace();
		timeRemainingInStage = -1;
		timeRemainingBeforeNextStage = TimeAfterStageComplete;
		numTargetsProduced = 0;
		maxPossibleScore = 0;
	}

	/// <summary>
	/// Freezes band motion while the rewind choice is open; cancelling restores the recorded
	/// states.
	/// </summary>
	private void OnRewindButtonPressed()
	{
		DisableAllTweeners();
	}

	private void OnRewindCancelled()
	{
		EnableAllTweeners();
	}

	/// <summary>
	/// Tweeners are restored before the listener is told, so a restored state starts with live
	/// tweens.
	/// </summary>
	private void OnMidFlowRewind()
	{
		EnableAllTweeners();
		if (OnRewindRequested != null)
		{
			OnRewindRequested();
		}
	}

	private Color TintColorForResult(int result)
	{
		// Results past the array end use its last colour; for example, Awesome (4) with four
		// colours uses colours[3].
		return colors[Mathf.Clamp(result, 0, colors.Length - 1)];
	}

	// Translated from data pushed by website
	public static void ParseTuningData(string data)
	{
		// Reads comma-separated groups of six values, one difficulty per group. Leftover fields
		// are ignored, for example 13 fields give 2 entries. Fewer than six fields keep the
		// current table.
		if (data == null || data == string.Empty)
		{
			DebugOut.Log("No data!!");
			return;
		}
		string[] splitData = data.Split(',');
		int numDifficulties = splitData.Length / 6;
		if (numDifficulties == 0)
		{
			return;
		}
		difficultySettings = new DifficultySetting[numDifficulties];
		for (int i = 0; i < numDifficulties; i++)
		{
			int start = i * 6;
			if (start + 5 >= splitData.Length)
			{
				DebugOut.Log("Array overrun detected at " + start);
				return;
			}
			difficultySettings[i] = new DifficultySetting(float.Parse(splitData[start], CultureInfo.InvariantCulture),
			                                              float.Parse(splitData[start + 1], CultureInfo.InvariantCulture),
			                                              float.Parse(splitData[start + 2], CultureInfo.InvariantCulture),
			                                              int.Parse(splitData[start + 3]),
			                                              new Vector2(float.Parse(splitData[start + 4], CultureInfo.InvariantCulture), float.Parse(splitData[start + 5], CultureInfo.InvariantCulture)));
		}
	}

	/// <summary>
	/// Writes each entry as six comma-separated values in the same grouping that ParseTuningData
	/// reads, with no trailing comma; two entries give twelve values.
	/// </summary>
	public static string CreateTuningDataString()
	{
		string tuningDataString = string.Empty;
		for (int i = 0; i < TuningSimulator.difficultySettings.Length; i++)
		{
			tuningDataString += TuningSimulator.difficultySettings[i].revSpeed + ",";
			tuningDataString += TuningSimulator.difficultySettings[i].movementSpeed + ",";
			tuningDataString += TuningSimulator.difficultySettings[i].barSize + ",";
			tuningDataString += TuningSimulator.difficultySettings[i].numberOfBars + ",";
			tuningDataString += TuningSimulator.difficultySettings[i].barLengthRange.x + ",";
			tuningDataString += TuningSimulator.difficultySettings[i].barLengthRange.y;
			if (i < TuningSimulator.difficultySettings.Length - 1)
			{
				tuningDataString += ",";
			}
		}
		return tuningDataString;
	}

	/// <summary>
	/// On resume, the next countdown again waits for the player to rev.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
			pauseBeforeNextStage = true;
		}
	}

	// *** Auto-tune / web driver stuff ***
	const float kAutoTuneStageDuration = 0.4f;
	const float kDelayBeforeAutoTuneCompletes = 1.50f; // we need to wait for torque on the firstpass front-end to reset before running it.

	/// <summary>
	/// Set by AutoTune and cleared by Reset, so it reports whether the last run used the bot.
	/// </summary>
	public bool DidAutoTune
	{
		get;
		private set;
	}

	/// <summary>
	/// Hands control to the bot from stage 0. Update then routes every frame to UpdateAutoTune
	/// instead of the timers.
	/// </summary>
	public void AutoTune(AutoTuneCompleteDelegate _onAutoTuneComplete)
	{
		DidAutoTune = true;
		autoTuning = true;
		onAutoTuneComplete = _onAutoTuneComplete;
		currentStage = 0;
		StartNewAutoTuneStage();
		SyncPedal();
		SyncBars();
		SyncTitleLabel();
	}

	private void StartNewAutoTuneStage()
	{
		autoTuneDurationRemaining = kAutoTuneStageDuration;
		// Each bot stage picks a level between 0.25 and 0.75 and must hold near it for 0.4 s.
		autoTuneTargetLevel = UnityEngine.Random.Range(0.25f, 0.75f);
	}

	/// <summary>
	/// Marks the stage Awesome and advances. After the last stage, completion is delayed by Invoke
	/// rather than run at once.
	/// </summary>
	private void CompleteAutoTuneStage()
	{
		if (currentStage < kNumStages)
		{
			finalResult = kResultAwesome;
			results[currentStage] = finalResult;
			SyncBars();
			numStagesPassed++;
			currentStage++;
			if (currentStage < kNumStages)
			{
				StartNewAutoTuneStage();
			}
			else
			{
				Invoke("DelayedCompleteOfAutoTune", kDelayBeforeAutoTuneCompletes);
			}
		}
	}

	/// <summary>
	/// Ends the bot run and saves the position as OnStageCompletion does, but notifies
	/// onAutoTuneComplete instead of OnStageCompleted.
	/// </summary>
	private void DelayedCompleteOfAutoTune()
	{
		autoTuning = false;
		
		DriverState driver_state = FrontEnd.S_Instance ().Game.State.driverManager.PlayerDriver;
		driver_state.startPosition = positionIndicator.currentPosition;
		driver_state.racePosition = positionIndicator.currentPosition;
		lastTunedPosition = positionIndicator.currentPosition;
		Game.DefaultKeyStore.SetInt(tuningPositionKey, lastTunedPosition);
		DebugOut.Log("Saving last tuned position as " + lastTunedPosition);
		Game.DefaultKeyStore.Save();

		if (onAutoTuneComplete != null)
		{
			onAutoTuneComplete();
		}
	}

	private float AutoTuneProgress
	{
		get
		{
			if (currentStage < kNumStages)
			{
				// For example, at stage 1 with 0.1 of 0.4 s left, progress during the stage is
				// 0.75, giving lerp(0.333, 0.667, 0.75) ≈ 0.583, shown as 58%.
				float progressPerStage = 1.0f / kNumStages;
				float progressBeforeStage = currentStage * progressPerStage;
				float progressAfterStage = (currentStage + 1) * progressPerStage;
				float progressDuringStage = Mathf.Clamp01(1.0f - (autoTuneDurationRemaining / kAutoTuneStageDuration));
				return Mathf.Lerp(progressBeforeStage, progressAfterStage, progressDuringStage);
			}
			return 1.0f; // All done.
		}
	}
	
	void UpdateAutoTune()
	{
		if (autoTuneDurationRemaining >= 0)
		{
			// The hold timer only runs while within 0.01 of the target. At 4648 RPM/s and 60
			// frames per second, a step is about 0.009 of level, so pressing below the target and
			// releasing above it keeps the level within that band.
			if (Mathf.Abs(currentLevel - autoTuneTargetLevel) < 0.01f)
			{
				autoTuneDurationRemaining -= Time.deltaTime;
				if (autoTuneDurationRemaining < 0)
				{
					CompleteAutoTuneStage();
				}
			}
			if (currentLevel < autoTuneTargetLevel)
			{
				accelerateInputActive = true;
			}
			else
			{
				accelerateInputActive = false;
			}
		}
		else
		{
			// Between the end of a bot stage and the next, and after the last one, the pedal is
			// released.
			accelerateInputActive = false;
		}

		SyncNeedleToLevel();
		SyncRevTrace();
		float progress = AutoTuneProgress * 100;
		// During auto-tune the score label and the indicator show progress through the stages
		// rather than a tuning score.
		scoreLabel.text = progress.ToString("F0") + "%";
		positionIndicator.UpdatePosition(progress);
	}

	// *** members ***
	private float minBarValue = 0.03f;

	public Transform revNeedlePivot;
	public UISprite revNeedle;
	/// <summary>
	/// Index into activeRanges of the band being scored. It can equal the count when the list is
	/// empty, which is why readers check the count first.
	/// </summary>
	private int currentRange = 0;
	public GameObject revTraceContainer;
	public GameObject prefabTraceBar;
	public GameObject prefabTargetRange;
	public TuningStageIndicator[] stageResultIndicators;
	public UILabel titleLabel;
	public EngineSound EngineSound;
	public GameObject autoTunePane;
	public GameObject rewindPane;
	public GameObject acceleratorPedal;
	public UISprite pedalHighlight;
	public TweenScale pedalPulser;

	public EngineResponse engineResponse;

	/// <summary>
	/// Live bands, oldest first; RemoveTarget depends on this order.
	/// </summary>
	List<TargetRange> activeRanges = new List<TargetRange>();
	/// <summary>
	/// The 23 trace bars from left to right; the last one follows the live level.
	/// </summary>
	List<GameObject> traceBarObjects = new List<GameObject>();

	// Constant going forward
	public float RangeStart = 0.35f;
	/// <summary>
	/// RangeStart and RangeEnd bound where band centers may be placed, in level units.
	/// </summary>
	public float RangeEnd = 0.9f;
	public float MaxRangeLength = 0.5f;
	/// <summary>
	/// The band length limits, speed and rev speeds below are overwritten by SyncToDifficulty.
	/// </summary>
	public float MinRangeLength = 0.1f;
	public float MaxTargetDifference = 0.3f;
	public float MaxDelayBetweenTargets = 0.5f;
	public float MinDelayBetweenTargets = 0.3f;
	public float targetSpeed = 0.3f;

	public float distFromSpawnToActive = 0.7f;
	public float distFromActiveToDespawn = 0.4f;


	// Rev speed stuff
	public float revUpSpeed = 4648.636f;
	public float revDownSpeed = 4648.636f;

	// Random target options
	public float[] StageHeights =  {0.15f, 0.12f, 0.08f};

	public float StartCountdownDuration = 3.0f;
	public float stageDuration = 30.0f;
	/// <summary>
	/// Horizontal distance a band covers between full growth and the start of shrinking, including
	/// its own length.
	/// </summary>
	public float distanceToEnd = 1.5f;
	public float TimeAfterStageComplete = 2.0f;
	public float timeToStartTargets = 1.0f;
	public int numTargetsInStage = 3;
	/// <summary>
	/// Recomputed by InstantiateRevTraceBars from barWidth and targetSpeed.
	/// </summary>
	private float timeBetweenBarUpdates = 0.1f;
	public Color ReadyWaitColour = Color.yellow;
	public Color ReadyColour = Color.green;


	/// <summary>
	/// Reset sets this to 800 for stage 0; otherwise it carries over.
	/// </summary>
	float currentRPM = 1000.0f;
	/// <summary>
	/// A value of -1 marks a timer that is not running; the phase checks test the sign.
	/// </summary>
	float timeRemainingInStage = -1;
	float timeRemainingBeforeNextStage = -1;
	float timeRemainingBeforeStart = -1;
	
	float timeRemainingBeforeNextTarget = -1;

	/// <summary>
	/// Per-stage result codes: -1 means not played, 0 failed, and 1 to 4 are graded passes.
	/// </summary>
	private int[] results = new int[kNumStages];
	static readonly int kNumStages = 3;
	static readonly int kNumTraceBars = 23;

	int lastTunedPosition = 43; // Start off by making everyone drive pretty slow. Gotta earn that top of the pack action!
	float barWidth;
	int currentStage = 0;

	int numStagesPassed = 0;

	/// <summary>
	/// Number of ticks scored this stage, used as the denominator in ResultForOverallScore.
	/// </summary>
	float maxPossibleScore = 0;
	
	int[] numBarsAtScore;
	
	int finalResult;

	bool accelerateInputActive;

	float spawnX = 0.5f;

	public FrontEnd frontEnd;

	public UILabel scoreLabel;

	public TuningPositionIndicator positionIndicator;

	/// <summary>
	/// Running score percent shown on the label and fed to the position indicator.
	/// </summary>
	float scoreForLabel;
	float scorePerBarForCurrent;

	float maxPossibleLableScore;

	bool autoTuning;

	float timeSinceLastBarUpdate;

	/// <summary>
	/// A negative value means no bot stage is running, so UpdateAutoTune keeps the pedal released.
	/// </summary>
	float autoTuneDurationRemaining = -1;

	float autoTuneTargetLevel = -1;

    AutoTuneCompleteDelegate onAutoTuneComplete;
}
