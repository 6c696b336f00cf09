/*
 * Boots a GameRun from its boot scene and checks that the game scene loads to the main menu. It
 * looks for the scene-load log line, a Game object in the scene, and the menu panes' and status
 * bar's labels as the screen command dumps them. It then checks which panes start locked for a new
 * player, and exercises the inbox button and taps on the background.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void BootSceneLoadsGameSceneToTheMainMenu()
        {
            using (GameRun run = new GameRun())
            {
                Assert.Contains(run.Session.Log, line => line.Contains("Loading game scene: OBB Downloader"));
                Assert.NotNull(Object.FindObjectOfType(typeof(Game)));
                Assert.Equal("main", run.Screen);
                // The main menu with its panes and the status bar.
                string screen = run.Do("screen");
                Assert.Contains("screen: main", screen);
                Assert.Contains("paneGrid/tutorialPane/titleLabel: TUTORIALS", screen);
                Assert.Contains("paneGrid/careerPane/titleLabel: CAREER", screen);
                Assert.Contains("paneGrid/seasonPane4/subtitleLabel: TIER 5", screen);
                Assert.Contains("paneGrid/seasonPane4/paneLabel: 7/7", screen);
                Assert.Contains("StatusBarUI/mainBarPane/energyBar/energyLabel: 5", screen);
                Assert.Contains("StatusBarUI/mainBarPane/bucksLabel: 000", screen);
                Assert.Contains("StatusBarUI/mainBarPane/levelBar/label: LEVEL 01", screen);
                // The level bar shows its formatted text, LEVEL 01, and never the raw text key.
                Assert.DoesNotContain("LEVEL_BAR", screen);
                MainMenuScreen main = (MainMenuScreen)run.State.FrontEnd.CurrentScreen;
                // A new player has the tutorials open while the career and its reset button are
                // locked.
                Assert.False(main.tutorialPane.locked);
                Assert.True(main.careerPane.locked);
                Assert.True(main.resetCareerButton.locked);

                // The inbox button opens Appoxee's inbox; a double tap on the background hides the menu's UI.
                MenuTests.CloseDailyReward(run);
                run.Do("click main/optionButtons/inboxButton");
                Assert.Contains("appoxee open inbox", File.ReadAllLines(Path.Combine(run.DataDir, "services.log")));
                run.Do("click main/background");
                // One tap leaves the menu camera on; only the second of the pair turns it off.
                Assert.True(main.menuUICamera.enabled);
                run.Do("click main/background");
                Assert.False(main.menuUICamera.enabled);
            }
        }
    }
}
