/*
 * Drives a GameObject's intro, win and fail animations and their sound. PlayStartAnimation loads
 * the three clips from Resources, plays the intro animation and starts the intro clip on source1.
 * QueueWinAudio or QueueFailAudio then schedules the outcome clip on source2 so it begins exactly
 * when source1's clip ends. audioPhase tracks which source is sounding or paused, and Update moves
 * it to source2 once the scheduled DSP time passes and sets volume from the mute setting every
 * frame. Static helpers sort existing Animation states into the three roles by name and gather
 * these components from a hierarchy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// With ExecuteInEditMode, Update also runs while editing, so the GUI.changed branch can add the
/// Animation component and clips in the editor.
/// </summary>
[ExecuteInEditMode]
public class AnimatableObject : MonoBehaviour
{
	public AnimationClip IntroAnimation;
	public AnimationClip WinAnimation;
	public AnimationClip FailAnimation;

	/// <summary>
	/// Resources paths read by LoadAudioIfNecessary; a null or empty path leaves that clip null.
	/// </summary>
	public string introAudio;
	public string winAudio;
	public string failAudio;

	/// <summary>
	/// Set by each Play*Animation method to the clip it asked to play, even when that clip is null.
	/// </summary>
	[HideInInspector]
	public AnimationClip CurrentAnimation;

	/// <summary>
	/// source1 carries the intro clip and source2 the queued win or fail clip; both are added on
	/// first use by CreateSourcesIfNecessary.
	/// </summary>
	private AudioSource source1;
	private AudioSource source2;
	private AudioLowPassFilter m_lowPassFilter;

	/// <summary>
	/// Only SafePlayAudio and SetAudioPause move this out of Inert, so a non-Inert phase means both
	/// sources already exist.
	/// </summary>
	private AudioPhase audioPhase = AnimatableObject.AudioPhase.Inert;

	private AudioClip introAudioClip;
	private AudioClip winAudioClip;
	private AudioClip failAudioClip;

	private const float minCutoff = 500f;
	
	/// <summary>
	/// Set when a pause cancels source2's pending start, so unpausing can schedule it again.
	/// </summary>
	private bool requeueClip2AfterUnpause = false;
	/// <summary>
	/// DSP time at which source2 is due to start; null when nothing is pending.
	/// </summary>
	private double? audioClip2ScheduledTime = null;
	
	public float startingSpeed = 0.0f;

	public List<float> targetVelocities = new List<float>();
	public List<String> descriptions = new List<String>();
	public int primaryTarget = -1;
	
	/// <summary>
	/// Silences any sources already present; after this, UpdateAudioVolumes sets their volume every
	/// frame.
	/// </summary>
	private void Awake()
	{
		if(source1 != null)
		{
			source1.volume = 0.0f;
		}
		
		if(source2 != null)
		{
			source2.volume = 0.0f;
		}
	}
	
	/// <summary>
	/// Adds the two sources and the filter at most once. playOnAwake is cleared so they sound only
	/// when scheduled. The filter starts at a 500 Hz cutoff and is left disabled.
	/// </summary>
	private void CreateSourcesIfNecessary()
	{
		if (source1 == null)
		{
			source1 = gameObject.AddComponent<AudioSource>();
			source1.volume = 0.0f;
		}

		if (source2 == null)
		{
			source2 = gameObject.AddComponent<AudioSource>();
			source2.volume = 0.0f;
		}

		source1.playOnAwake = false;
		source2.playOnAwake = false;

		if (m_lowPassFilter == null)
		{
			m_lowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
			m_lowPassFilter.cutoffFrequency = minCutoff;
		}
		m_lowPassFilter.enabled = false;
	}
	
	void Update()
	{
		// Adds the Animation component before EnsureAnimationIsPresent, which dereferences it, so
		// the *AnimationState getters can find clips by name.
		if (GUI.changed)
		{
			if (gameObject.animation == null)
			{
				gameObject.AddComponent<Animation>();
			}

			EnsureAnimationIsPresent(IntroAnimation);
			EnsureAnimationIsPresent(WinAnimation);
			EnsureAnimationIsPresent(FailAnimation);
		}

		// Once the DSP clock passes source2's start, playback has handed over. The phase changes
		// only while source1 is playing, and the pending time is then cleared.
		if(audioClip2ScheduledTime != null && AudioSettings.dspTime > audioClip2ScheduledTime)
		{
			if (audioPhase == AudioPhase.PlayingFromSource1)
				audioPhase = AudioPhase.PlayingFromSource2;
			
			audioClip2ScheduledTime = null;
		}

		UpdateAudioVolumes();
	}

	/// <summary>
	/// Volume is either 0 or 1, following muteSFX. Sources not yet created are skipped, and without
	/// an AudioController instance volumes stay as they are.
	/// </summary>
	private void UpdateAudioVolumes()
	{
		if(source1 != null && AudioController.instance != null)
		{
			if(AudioController.instance.muteSFX)
			{
				source1.volume = 0.0f;
			}
			else
			{
				source1.volume = 1.0f;
			}
		}
		if(source2 != null && AudioController.instance != null)
		{
			if(AudioController.instance.muteSFX)
			{
				source2.volume = 0.0f;
			}
			else
			{
				source2.volume = 1.0f;
			}
		}
	}
	
	/// <summary>
	/// Registers the clip under its own name only if no clip of that name exists; a null clip is
	/// ignored.
	/// </summary>
	void EnsureAnimationIsPresent(AnimationClip animationClip)
	{
		if (animationClip != null)
		{
			if (gameObject.animation.GetClip(animationClip.name) == null)
			{
				gameObject.animation.AddClip(animationClip, animationClip.name);
			}
		}
	}

	/// <summary>
	/// Looks up the state by the intro clip's name, so the clip must have been added under that
	/// name; null when no intro clip is set.
	/// </summary>
	public AnimationState StartAnimationState {
		get {
			if (IntroAnimation != null)
			{
				return gameObject.animation[IntroAnimation.name];
			}
			return null;
		}
	}

	public AnimationState WinAnimationState {
		get {
			if (WinAnimation != null)
			{
				return gameObject.animation[WinAnimation.name];
			}
			return null;
		}
	}

	public AnimationState FailAnimationState {
		get {
			if (FailAnimation != null)
			{
				return gameObject.animation[FailAnimation.name];
			}
			return null;
		}
	}
	
	public static bool IsAlreadyAnAnimatableObject(GameObject gameObject)
	{
		var component = gameObject.GetComponent<AnimatableObject>();
		return (component != null);
	}

	public static bool CouldBeAnAnimateableObject(GameObject gameObject)
	{
		AnimationState introAnimation, winAnimation, failAnimation;
		return CouldBeAnAnimateableObject(gameObject, out introAnimation, out winAnimation, out failAnimation);
	}

	/// <summary>
	/// Sorts each state by its lowercased name: "win" or "success" means win, otherwise "lose" or
	/// "fail" means fail, and anything else means intro. A later state overwrites an earlier one of
	/// the same role. Example: "Idle", "Win_A", "Fail" fills all three and returns true. "Idle" and
	/// "Run" give intro = Run and return false.
	/// </summary>
	public static bool CouldBeAnAnimateableObject(GameObject gameObject, out AnimationState introAnimation, out AnimationState winAnimation, out AnimationState failAnimation) {
		introAnimation = null;
		winAnimation = null;
		failAnimation = null;
		if (gameObject.animation != null)
		{
			foreach(AnimationState animation in gameObject.animation) {
				string animationName = animation.name.ToLower();
				if(animationName.Contains("win") || animationName.Contains("success")) {
					winAnimation = animation;
				} else if(animationName.Contains("lose") || animationName.Contains("fail")) { 
					failAnimation = animation;
				} else {
					introAnimation = animation;
				}

			}
		}
		return (winAnimation != null && failAnimation != null && introAnimation != null);
	}

  /// <summary>
  /// Reuses an existing component or adds one, then copies only the roles that were found, so a
  /// partial match still fills what it can; the bool result is ignored.
  /// </summary>
  public static void ConvertToAnimatableObject(GameObject existingAnimatedObject)
  {
	AnimationState introAnimation, winAnimation, failAnimation;
	CouldBeAnAnimateableObject(existingAnimatedObject, out introAnimation, out winAnimation, out failAnimation);
    var animatable = existingAnimatedObject.GetComponent<AnimatableObject>();
    if (animatable == null)
    {
      animatable = existingAnimatedObject.AddComponent<AnimatableObject>();
    }
    if (introAnimation != null) {
      animatable.IntroAnimation = introAnimation.clip;
    }
    if (winAnimation != null) {
      animatable.WinAnimation = winAnimation.clip;
    }
    if (failAnimation != null) {
      animatable.FailAnimation = failAnimation.clip;
    }
  }

	/// <summary>
	/// Animation.Play returns false when the named clip cannot play; that case is logged rather
	/// than thrown, and a null state is skipped.
	/// </summary>
	void SafePlayAnimation(AnimationState animationClip)
	{
		if (animationClip != null)
		{
			if (!gameObject.animation.Play(animationClip.name))
			{
				DebugOut.LogWarning(String.Format("Failed to play {0} on {1}", animationClip.name, gameObject.name));
			}
		}
	}
	
	/// <summary>
	/// Clears any pending source2 schedule and requeue flag, then starts the clip on source1 at the
	/// current DSP time. A null clip only ensures the sources exist.
	/// </summary>
	void SafePlayAudio(AudioClip audioClip)
	{
		CreateSourcesIfNecessary();
		if(audioClip != null)
		{
			requeueClip2AfterUnpause = false;
			audioClip2ScheduledTime = null;
			audioPhase = AudioPhase.PlayingFromSource1;
			source1.clip = audioClip;
			source1.PlayScheduled(AudioSettings.dspTime);
		}
	}
	
	/// <summary>
	/// The delay is source1's clip length minus its playback position, in seconds. Example: a 4 s
	/// clip at 1.5 s gives a 2.5 s delay. source2 starts at now plus the delay, and source1 is told
	/// to end then, so the handover is seamless. With no clip on source1, source2 starts now; a
	/// negative remainder is clamped to zero.
	/// </summary>
	void SafeQueueAudio(AudioClip audioClip)
	{
		CreateSourcesIfNecessary();
		if(audioClip != null)
		{
			double delay = 0.0;
			if(source1.clip != null)
			{
				double samplesRemaining = source1.clip.length - source1.time;
				
				if(samplesRemaining <= 0)
				{
					DebugOut.LogWarning(String.Format("Trying to queue {0} for seamless playback after {1}, but {1} is already finished! [samplesRemaining = {2} ({3} / {4})]\n Starting playback with zero delay",
						                                  audioClip.name, source1.clip.name, samplesRemaining, source1.clip.samples, source1.timeSamples));
					samplesRemaining = 0;
				}
				
				delay = samplesRemaining;
			}
			audioClip2ScheduledTime = AudioSettings.dspTime + delay;
			source2.clip = audioClip;
			source2.PlayScheduled(audioClip2ScheduledTime.Value);
			source1.SetScheduledEndTime(audioClip2ScheduledTime.Value);
		}
	}

	/// <summary>
	/// Sets the pitch of the audio sources.
	/// </summary>
	/// <param name="inPitch">In pitch - a float value (1 is normal, 2 is double, 0.5 is half)</param>
	public void SetAudioPitch(float inPitch)
	{
		// Only sources that already exist are changed; sources created later keep their default
		// pitch.
		if (source1 != null)
		{
			source1.pitch = inPitch;
		}
		if (source2 != null)
		{
			source2.pitch = inPitch;
		}
	}

	
	/// <summary>
	/// Pausing during source1 also stops a pending source2 and flags it for requeue. Unpausing
	/// resumes source1 and re-queues source2's clip from source1's remaining time. Pausing during
	/// source2 affects only source2, and calls in any other phase are just logged.
	/// </summary>
	public void SetAudioPause(bool pause)
	{
		if (pause)
		{
			if (audioPhase == AudioPhase.PlayingFromSource1)
			{
				source1.Pause();
				audioPhase = AudioPhase.PausedDuringSource1;
				if (audioClip2ScheduledTime != null)
				{
					source2.Stop();
					audioClip2ScheduledTime = null;
					requeueClip2AfterUnpause = true;
				}
			}
			else if (audioPhase == AudioPhase.PlayingFromSource2)
			{
				source2.Pause();
				audioPhase = AudioPhase.PausedDuringSource2;
			}
			else
			{
				DebugOut.Log("Not playing, but trying to pause anyway");
			}
		}
		else
		{
			if (audioPhase == AudioPhase.PausedDuringSource1)
			{
				source1.Play();
				audioPhase = AudioPhase.PlayingFromSource1;
			
				if (requeueClip2AfterUnpause)
				{
					SafeQueueAudio(source2.clip);
				}
			}
			else if (audioPhase == AudioPhase.PausedDuringSource2)
			{
				source2.Play();
				audioPhase = AudioPhase.PlayingFromSource2;
			}
			else
			{
				UnityEngine.Debug.Log("Not paused, but trying to unpause anyway");
			}
		}
	}
	
	/// <summary>
	/// Returns early if any clip is loaded, so the three load together once. After UnloadAudio they
	/// reload on the next PlayStartAnimation, and a path that does not yield an AudioClip leaves
	/// null.
	/// </summary>
	private void LoadAudioIfNecessary()
	{
		if (introAudioClip != null || winAudioClip != null || failAudioClip != null)
			return;
		
		if (!String.IsNullOrEmpty(introAudio))
			introAudioClip = Resources.Load(introAudio) as AudioClip;
		
		if (!String.IsNullOrEmpty(winAudio))
			winAudioClip = Resources.Load(winAudio) as AudioClip;

		if (!String.IsNullOrEmpty(failAudio))
			failAudioClip = Resources.Load(failAudio) as AudioClip;
		
	}
	
	public void UnloadAudio()
	{
		introAudioClip = winAudioClip = failAudioClip = null;
	}
	
	/// <summary>
	/// Uses the cached clip, which stays null until PlayStartAnimation has loaded audio; in that
	/// case nothing is queued.
	/// </summary>
	public void QueueWinAudio()
	{
		SafeQueueAudio(winAudioClip);
	}

	public void QueueFailAudio()
	{
		SafeQueueAudio(failAudioClip);
	}

	/// <summary>
	/// Loads audio first so introAudioClip is set before SafePlayAudio, and so later QueueWinAudio
	/// or QueueFailAudio calls have clips.
	/// </summary>
	public void PlayStartAnimation()
	{
		LoadAudioIfNecessary();

		CurrentAnimation = IntroAnimation;
		SafePlayAnimation(StartAnimationState);
		SafePlayAudio(introAudioClip);
	}

	/// <summary>
	/// Plays the animation only; the matching sound comes from QueueWinAudio.
	/// </summary>
	public void PlayWinAnimation()
	{
		CurrentAnimation = WinAnimation;
		SafePlayAnimation(WinAnimationState);
	}
	
	public void PlayFailAnimation()
	{
		CurrentAnimation = FailAnimation;
		SafePlayAnimation(FailAnimationState);
	}
	
	public void MakeActive()
	{
		IterationTools.SetActiveRecursively(gameObject, true);
	}

	/// <summary>
	/// Walks depth-first, parent before children. A component with none of the three clips is left
	/// out with a warning, but its children are still visited.
	/// </summary>
	static void CollectAnimatableObjects(GameObject root, List<AnimatableObject> objects)
	{
		var animatableObject = root.GetComponent<AnimatableObject>();

		if (animatableObject != null)
		{
			bool containsAnyAnimations = ((animatableObject.IntroAnimation != null) ||
				(animatableObject.WinAnimation != null) ||
				(animatableObject.FailAnimation != null));

			if (containsAnyAnimations)
			{
				objects.Add(animatableObject);
			}
			else
			{
				DebugOut.LogWarning(String.Format("Discarding {0} as it has no animations defined at all", DebugUIHelper.ScenePath(root)));
			}
		}

		for (int i = 0; i < root.transform.childCount; ++i)
		{
			CollectAnimatableObjects(root.transform.GetChild(i).gameObject, objects);		
		}
	}

	public static AnimatableObject[] CollectAll(GameObject root)
	{
		var objects = new List<AnimatableObject>();
		CollectAnimatableObjects(root, objects);
		return objects.ToArray();
	}

	
	private enum AudioPhase
	{
		Inert = 0,
		PlayingFromSource1,
		PausedDuringSource1,
		PlayingFromSource2,
		PausedDuringSource2

	}
	
	public float actionWindowStartSlomoTime = -1;
}
