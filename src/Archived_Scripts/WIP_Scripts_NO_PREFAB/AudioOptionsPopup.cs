/*
 * Options popup with paired on/off buttons for music and sound effects. Each handler records an
 * analytics event, sets the matching disable flag on GameState.Profile and re-syncs. Re-syncing
 * relocks the buttons and asks AudioController to apply the new settings at once. The profile is
 * written to storage only when the back button confirms and dismisses the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioOptionsPopup : BasicPopup
{
   public MenuButton2 offMusic;
   public MenuButton2 onMusic;
   public MenuButton2 offSFX;
   public MenuButton2 onSFX;

   /// <summary>
   /// Locks the button for the current state and unlocks the other. With enabledState true, off is
   /// unlocked and on is locked. Either button may be missing.
   /// </summary>
   private void SyncOnOffPair(MenuButton2 off, MenuButton2 on, bool enabledState) {
      if (off != null) {
         off.locked = !enabledState;
         off.SyncChildren();
      }
      if (on != null) {
         on.locked = enabledState;
         on.SyncChildren();
      }
   }

   private void SyncChildren() {
      SyncOnOffPair(offMusic, onMusic, !GameState.Profile.disableMusic);
      SyncOnOffPair(offSFX, onSFX, !GameState.Profile.disableSFX);

      // Applying here makes each toggle take effect straight away, before the profile is saved.
      if (AudioController.instance != null) {
         AudioController.instance.ApplySettingsChange();
      }
   }

   private void MusicOn() {
      TrackAnalytics("Music", "On");
      GameState.Profile.disableMusic = false;
      SyncChildren();
   }

   private void MusicOff() {
      TrackAnalytics("Music", "Off");
      GameState.Profile.disableMusic = true;
      SyncChildren();
   }

   private void SFXOn() {
      TrackAnalytics("SFX", "On");
      GameState.Profile.disableSFX = false;
      SyncChildren();
   }

   private void SFXOff() {
      TrackAnalytics("SFX", "Off");
      GameState.Profile.disableSFX = true;
      SyncChildren();
   }

   private void TrackAnalytics(string option, string setting)
   {
      Dictionary<string, object> parameters =
         new Dictionary<string, object>()
            {
               {"option", option},
               {"action", setting}
            };

      // The event label joins option and setting, e.g. "Music:Off".
      Analytics.S_Instance().TrackEvent(
         Analytics.TrackingEventCategories_e.TEC_GLOBAL,
         option + ":" + setting,
         "options",
         1,
         "options",
         parameters);
   }

   protected override void OnBecameActive()
   {
      base.OnBecameActive();
      SyncChildren();
   }

   public override void OnBackButton()
   {
      OnConfirm();
   }

   private void OnConfirm()
   {
      GameState.Profile.Save();
      frontEnd.DismissPopup();
   }
}
