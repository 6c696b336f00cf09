/*
 * Drives sharing, rating and analytics through a career run from StoreTests.Career, sending clicks
 * and popup messages with GameRun.Do. It then checks the profile, the popup stack and what reached
 * the outside services. Posts are read back from social.log in the run's data directory and
 * Android bridge calls from AndroidJavaObject.RecordedCalls. Analytics events come from
 * deltaDNA.DD.RecordedEvents and achievements from PlayGameServices.UnlockedAchievements. Each
 * share test posts twice, to show that the first-login bucks are paid once while every post is
 * still logged.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sharing to Facebook and Twitter (with the first-login bucks), the screenshot share, achievements, rating the
    /// game, and what analytics and notifications are told.</summary>
    public class SocialTests
    {
        static string[] SocialLog(GameRun run)
        {
            string path = Path.Combine(run.DataDir, "social.log");
            // Before the first post the file may not exist; the empty array then lets length
            // checks read zero.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void SharingToFacebookLogsInPostsAndGivesTheLoginBucksOnce()
        {
            using (GameRun run = StoreTests.Career())
            {
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                run.Do("click paintshop/shareButton");
                Assert.Equal(new[] { "SharePopup" }, StoreTests.Popups());
                // The popup advertises the 3-buck first-login reward, the amount checked in
                // playerBucks after the post.
                Assert.Equal("3", StoreTests.Label("SharePopup/GiftAlertFacebookBucks/Label"));
                // Credits are read before the post so the reward can be checked as an exact
                // difference from this figure.
                int credits = run.State.PlayState.PlayerCredits;

                run.Do("send SharePopup OnButtonFacebook");
                // The wait lets the login and the post finish before the log and the profile are
                // read.
                run.Do("wait 3");
                Assert.True(FB.IsLoggedIn);
                Assert.Equal(new[] { "facebook feed: ELBETIA Manager | Check out my new paint scheme in ELBETIA Manager! | http://share.example/manager | http://static.manager.example/mobile/manager_logo.png" }, SocialLog(run));
                Assert.Equal(3, run.State.Profile.playerBucks);
                Assert.True(run.State.Profile.socialHasLoggedInToFacebook);
                Assert.Equal(credits + RewardMechanics.CreditsForSocialPost, run.State.PlayState.PlayerCredits);
                // With the reward claimed, the gift alert is hidden; the second share below then
                // adds nothing to bucks or credits.
                Assert.False(Player.SceneTools.Find("SharePopup/GiftAlertFacebookBucks").activeSelf);

                // a second share: posted, no more bucks or credits
                run.Do("send SharePopup OnButtonFacebook");
                run.Do("wait 3");
                // Two lines: the second post is logged like the first, though it brings no reward.
                Assert.Equal(2, SocialLog(run).Length);
                Assert.Equal(3, run.State.Profile.playerBucks);
                Assert.Equal(credits + RewardMechanics.CreditsForSocialPost, run.State.PlayState.PlayerCredits);
            }
        }

        [Fact]
        public void SharingToTwitterPostsTheConfirmedTextAndGivesTheLoginBucksOnce()
        {
            using (GameRun run = StoreTests.Career())
            {
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                run.Do("click paintshop/shareButton");
                run.Do("send SharePopup OnButtonTwitter");
                Assert.Equal(new[] { "SharePopup", "TwitterConfirmPopup" }, StoreTests.Popups());
                // the player edits the text before it goes
                run.Do("type TwitterConfirmPopup/inputBox My new paint scheme!");
                run.Do("send TwitterConfirmPopup OnConfirmButtonClick");
                run.Do("wait 3");
                // The status carries the text typed into the box, followed by the share link.
                Assert.Equal(new[] { "twitter status: My new paint scheme! http://share.example/manager" }, SocialLog(run));
                Assert.Equal(3, run.State.Profile.playerBucks);
                Assert.True(run.State.Profile.socialHasLoggedInToTwitter);
                // The post also goes out through the Android bridge as a sendSocial call.
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendSocial(Twitter, PostText, "));
                Assert.Contains("social", deltaDNA.DD.RecordedEvents);

                // The second share is confirmed without typing; only the log count and the bucks
                // are checked.
                run.Do("send SharePopup OnButtonTwitter");
                run.Do("send TwitterConfirmPopup OnConfirmButtonClick");
                run.Do("wait 3");
                Assert.Equal(2, SocialLog(run).Length);
                Assert.Equal(3, run.State.Profile.playerBucks);
            }
        }

        [Fact]
        public void RatingIsOfferedAfterALevelUpUntilTheGameIsRated()
        {
            using (GameRun run = StoreTests.Career())
            {
                UserProfile profile = run.State.Profile;
                // experience past the next level's threshold, twice
                profile.AddLevelProgress(profile.ProgressForNextLevel - profile.levelProgress + 1);
                profile.AddLevelProgress(profile.ProgressForNextLevel - profile.levelProgress + 1);
                Assert.Equal(2, profile.playerLevel);
                Assert.Contains("achievement_13", PlayGameServices.UnlockedAchievements);

                // back in the race shop: the level-up, then the rating
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                run.Do("click StatusBarUI/mainBarPane/backButton");
                // The level-up popup appears only when the race shop is re-entered, not when the
                // progress was added.
                Assert.Equal(new[] { "LevelUpPopup" }, StoreTests.Popups());
                // the race shop under it takes no tap
                run.Do("click raceshop/lowerBarMenu/NEXT_RACE_TITLE");
                Assert.Equal("raceshop", run.Screen);
                // the level as the level bar counts it (playerLevel is 0-based)
                Assert.Equal("LEVEL 3!", StoreTests.Label("LevelUpPopup/levelLabel"));
                run.Do("send LevelUpPopup OnContinueButton");
                Assert.Equal(new[] { "RatingPopup" }, StoreTests.Popups());
                run.Do("send RatingPopup OnRateNowButton");
                // Rate now closes the popup and opens the store page through Application.OpenURL,
                // as the session log records.
                Assert.Empty(StoreTests.Popups());
                Assert.Contains("Application.OpenURL: market://details?id=com.melravia.elbetia.manager", run.Session.Log);
                Assert.True(profile.playerHasRatedGame);

                // LEVEL 3 unlocked its sponsor: the paint shop announces it, with the reason
                Assert.True(profile.careerState.SponsorUnlocked("IonBatteries"));
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                Assert.Equal(new[] { "SponsorUnlockPopup" }, StoreTests.Popups());
                Assert.Equal("New sponsor unlocked: Ion Batteries! Reach level 3.", StoreTests.Label("SponsorUnlockPopup/promptLabel"));
                run.Do("click SponsorUnlockPopup/continueButton");
                Assert.Empty(StoreTests.Popups());
                run.Do("click StatusBarUI/mainBarPane/backButton");

                // rated: the next level-up brings no rating
                profile.AddLevelProgress(profile.ProgressForNextLevel - profile.levelProgress + 1);
                // The sponsors round trip re-enters the race shop, which is what raises the
                // level-up popup for the new level.
                run.Do("click raceshop/lowerBarMenu/SPONSORS");
                run.Do("click StatusBarUI/mainBarPane/backButton");
                run.Do("send LevelUpPopup OnContinueButton");
                Assert.Empty(StoreTests.Popups());
            }
        }

        [Fact]
        public void AnalyticsHearOfTheSessionFromStartToQuit()
        {
            using (GameRun run = StoreTests.Career())
            {
                // a first run: a new player, the device, and the career session started
                Assert.Equal(1, deltaDNA.DD.RecordedEvents.Count(e => e == "newPlayer"));
                Assert.Contains("clientDevice", deltaDNA.DD.RecordedEvents);
                Assert.Contains("gameStarted", deltaDNA.DD.RecordedEvents);
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.EndsWith(".setStartSession(True)"));
                Assert.Contains(AndroidJavaObject.RecordedCalls, c => c.Contains("sendEvent(TEC_GLOBAL, MainMenuScreen, OnCareerButtonClick, java.lang.Long(0))"));
                // the come-back reminder is set when play starts
                Assert.Contains(run.Session.Log, l => l.StartsWith("Notification: NI_LONG_TERM for Career at"));
                // The same event is also written to services.log in the data directory, through a
                // tracker obtained with getTracker.
                Assert.Contains(File.ReadAllLines(Path.Combine(run.DataDir, "services.log")), l => l.StartsWith("android call: getTracker(") && l.Contains(".sendEvent(TEC_GLOBAL, MainMenuScreen, OnCareerButtonClick"));

                // gameEnded is only sent at quit, so it is checked after the quit command.
                run.Do("quit");
                Assert.Contains("gameEnded", deltaDNA.DD.RecordedEvents);
            }
        }
    }
}
