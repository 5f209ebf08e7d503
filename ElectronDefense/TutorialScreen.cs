/*
 * Runs a scripted tutorial on top of the normal in-game screen. LoadContent builds an ordered
 * queue of TutorialStep objects, each pairing a required TutorialAction with a HUD popup and, for
 * some steps, a set of grid tiles; the front of the queue is always the active step. HandleInput
 * lets through only the controller input that suits CurrentAction, forwards it to the inherited
 * Input* handlers, and calls TryCurrentStep to check whether the player did the right thing.
 * Update removes finished steps, starts the next one, counts down start delays and flags the level
 * complete once the queue is empty, while Draw renders the active popup over the game. LoadContent
 * must run before Update, HandleInput or Draw, since it fills the queue and begins the first step.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
using NortaZo.Core;
using NortaZo.HexGrid;
using NortaZo.Graphics;

#endregion

namespace TD
{
    /// <summary>
    /// Screen that plays a fixed queue of TutorialStep objects. The queue is used from the front,
    /// so index 0 is the live step, and an empty list means the tutorial is over.
    /// </summary>
    public class TutorialScreen : InGameScreen
    {
        // The sequence of steps in this tutorial
        private List<TutorialStep> _tutorialSteps = new List<TutorialStep>();

        /// <summary>
        /// Returns the first queued step, or null once every step has been removed. When Update
        /// removes a finished step, the next one moves to index 0 and becomes current without any
        /// index bookkeeping.
        /// </summary>
        public TutorialStep CurrentStep
        {
            get
            {
                if (_tutorialSteps != null && _tutorialSteps.Count > 0)
                {
                    return _tutorialSteps[0];
                }
                else
                {
                    return null;
                }
            }
        }

        // What the player must do to beat the current step
        public TutorialAction CurrentAction
        {
            get
            {
                // Yields the step's action only while it is waiting for player input: the step
                // exists, its action is not yet done, it is not finished, and its start delay has
                // run out. Otherwise it yields None, so during a delay or after completion every
                // TryCurrentStep call fails and most input branches in HandleInput stay closed.
                if (CurrentStep != null && !CurrentStep.ActionCompleted && !CurrentStep.IsFinished && CurrentStep.StartDelay <= TimeSpan.Zero)
                {
                    return CurrentStep.Action;
                }
                else
                {
                    return TutorialAction.None;
                }
            }
        }

        /// <summary>
        /// Only passes the level to the base screen; no steps exist until LoadContent runs.
        /// </summary>
        public TutorialScreen(Level level)
            : base(level)
        {
        }

        /// <summary>
        /// Builds the whole script in play order. Each step is appended, so its place in the list
        /// is its place in the tutorial. Most action steps come right after a Continue step whose
        /// popup explains what to do.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            // Creep popups are hidden here, before the tutorial's own popups are queued.
            HUD.HideCreepPopups();

            // Disable HUD input until tutorial steps frees us
            HUD.IgnoreInput = true;

            /* Set up tutorial steps*/

            string message;

            /* -------------------------------------------------------- Basics -------------------------------------------------------------- */

            // Intro
            var tutorialStep = new TutorialStep(TutorialAction.Continue);
            // The final bool argument is true on every Continue and FinishTutorial popup in this
            // script and false on every short action prompt.
            tutorialStep.Popup = new HUDPopup(null, "Welcome", "Welcome to the Electron Defense tutorial!  Only YOU can stop these dastardly\n" +
                                              "particles from escaping the game grid and causing a world-ending calamity!\n" +
                                              "Or whatever!  Please press the A BUTTON to continue.", true);
            // TimeSpan(days, hours, minutes, seconds, milliseconds), so this is 1500 ms, or 1.5
            // seconds before the welcome popup starts.
            tutorialStep.Popup.StartDelay = new TimeSpan(0, 0, 0, 0, 1500);
            _tutorialSteps.Add(tutorialStep);

            // Particles enter 
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Particles enter the grid from the swirling, light-colored tiles.  They'll head\n" +
                                              "straight for an exit (the dark tiles that look vaguely like a hole), and once too\n" +
                                              "many escape, it's game over, man.  We need to put something in their way.", true);
            _tutorialSteps.Add(tutorialStep);

            message = "I'm thinking we need guns, lots of guns.  But first things first - we need" +
                      "\nto move the cursor to the location where we want to build our tower.";
            message += "\n\nUse the LEFT THUMBSTICK (or the D-PAD) to move the cursor to the\n" +
                       "highlighted grid tile.";

            // Move cursor - Instructions
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, message, true);
            _tutorialSteps.Add(tutorialStep);

            // Move cursor - Actual step
            tutorialStep = new TutorialStep(TutorialAction.MoveCursor);
            tutorialStep.Popup = new HUDPopup(null, null, "Move the cursor to the\nhighlighted grid tile\n(LEFT THUMBSTICK)", false);
            // The level grid must hold a GridTile at (3, 2), because the as-cast yields null for
            // any other item and HighlightTiles later sets Highlighted on each stored tile. The
            // same tile is added to the next several steps, so it stays marked through the whole
            // build lesson.
            tutorialStep.AddTile(Level.Grid[3, 2] as GridTile);
            _tutorialSteps.Add(tutorialStep);

             // Start build mode
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            message = "Let's build a tower here.";
            message += "  To do that, we'll need to select a tower in\n" +
                       "Build Mode.\n\nUse the LEFT and RIGHT SHOULDER buttons to cycle through available\n" +
                       "towers or hold the RIGHT TRIGGER to open the build menu (release\n" +
                       "it to select a tower).";
            tutorialStep.Popup = new HUDPopup(null, null, message, true);
            tutorialStep.AddTile(Level.Grid[3, 2] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            // BuildMode steps compare TowerType with the tower currently chosen for building, so
            // this one completes only once the Gun tower is selected.
            tutorialStep = new TutorialStep(TutorialAction.BuildMode);
            tutorialStep.Popup = new HUDPopup(null, null, "Enter Build Mode,\nSelect the Gun Tower\n(RIGHT TRIGGER)", false);
            tutorialStep.TowerType = TowerType.Gun;
            tutorialStep.AddTile(Level.Grid[3, 2] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            // Build tower
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            message = "Now we just need to build our tower.";
            message += "  As long as the tower is highlighted\nin green, we're clear to build.  You can build it by pressing the A BUTTON.";
            tutorialStep.Popup = new HUDPopup(null, null, message, true);
            tutorialStep.AddTile(Level.Grid[3, 2] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            // Completes when the player presses A in Build Mode with the Gun tower chosen and the
            // cursor on (3, 2). HandleInput calls InputBuildTower only if TryCurrentStep accepts
            // the attempt.
            tutorialStep = new TutorialStep(TutorialAction.BuildTower);
            tutorialStep.Popup = new HUDPopup(null, null, "Build a Gun Tower on\nthe highlighted grid tile\n(A BUTTON)", false);
            tutorialStep.AddTile(Level.Grid[3, 2] as GridTile);
            tutorialStep.TowerType = TowerType.Gun;
            _tutorialSteps.Add(tutorialStep);

            // Exit Build Mode
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            message = "Excellent.";
            message += "  You can exit Build Mode at any time by pressing the B BUTTON.";
            tutorialStep.Popup = new HUDPopup(null, null, message, true);
            // 200 ms delay.
            tutorialStep.Popup.StartDelay = new TimeSpan(0, 0, 0, 0, 200);
            tutorialStep.AddTile(Level.Grid[3, 2] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            // TryCurrentStep has no case for Cancel, so success keeps its default of true.
            // HandleInput calls it for this action only after a B press, which is what ends this
            // step.
            tutorialStep = new TutorialStep(TutorialAction.Cancel);
            tutorialStep.Popup = new HUDPopup(null, null, "Exit Build Mode\n(B BUTTON)", false);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Let's test our defense.  You can send a wave of particles by clicking\n" +
                                              "the LEFT THUMBSTICK.", true);
            _tutorialSteps.Add(tutorialStep);

            // SendWave also has no case in TryCurrentStep and always succeeds when called.
            // HandleInput calls it only right after InputNextWave on a left-stick click, so
            // sending a wave is what ends the step.
            tutorialStep = new TutorialStep(TutorialAction.SendWave);
            tutorialStep.Popup = new HUDPopup(null, null, "Send the next wave\n(CLICK LEFT STICK)", false);
            _tutorialSteps.Add(tutorialStep);

             // Not enough towers
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Well, that wasn't COMPLETELY terrible, but some particles still escaped.\n" +
                                              "We need to improve our defense - let's try building a maze to slow the\n" +
                                              "particles down so our towers have more time to take them out.", true);
            // The three-argument TimeSpan is hours, minutes, seconds, so this popup waits 19
            // seconds, giving the first wave time to play out.
            tutorialStep.Popup.StartDelay = new TimeSpan(0, 0, 19);
            _tutorialSteps.Add(tutorialStep);

            // Sell this tower!
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            // The AutoSelectTower setting is read once, while the script is built. The text picked
            // here does not change if the setting changes during the tutorial.
            if (TDGame.Instance.Player.AutoSelectTower)
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Why don't we start with a clean slate.  First, select the gun tower by\n" +
                                              "moving the cursor over it.",
                                              true);
            }
            else
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Why don't we start with a clean slate.  First, select the gun tower by\n" +
                                                  "moving the cursor over it and pressing the A BUTTON.",
                                                  true);
            }
            _tutorialSteps.Add(tutorialStep);

            // Succeeds when the tile under the cursor holds a Gun tower. With AutoSelectTower on,
            // hovering is enough, because HandleInput runs InputSelectTower and this check every
            // frame.
            tutorialStep = new TutorialStep(TutorialAction.SelectTower);
            if (TDGame.Instance.Player.AutoSelectTower)
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Move the cursor to\nthe Gun Tower", false);
            }
            else
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Select the Gun Tower\n(A BUTTON)", false);
            }
            tutorialStep.TowerType = TowerType.Gun;
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Selecting a tower will tell you everything you need to know about it -\n" +
                                              "including how much you can sell it for, which is what we're going to do.\n\n" +
                                              "Sell that guy by pressing the Y BUTTON.", true);
            _tutorialSteps.Add(tutorialStep);

            // This step adds no tiles, so the tile loop in TryCurrentStep has nothing to match.
            // Its result rests on the selected tower being a Gun and on the step's remaining-tile
            // count.
            tutorialStep = new TutorialStep(TutorialAction.SellTower);
            tutorialStep.Popup = new HUDPopup(null, null, "Sell the Gun Tower\n(Y BUTTON)", false);
            tutorialStep.TowerType = TowerType.Gun;
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Selling a tower will refund you a percentage of what you spent\n" +
                                              "(including whatever you spent on upgrades).\n\n" +
                                              "The refund is based on your level progress - At the beginning of\n" +
                                              "a level you'll get ALL your cash back, but at the end you'll only\n" +
                                              "get back 10% of what you spent.", true);
            _tutorialSteps.Add(tutorialStep);

            /* ----------------------- Tower Bases to create maze (use bases so we can't make a dead end)  -----------------------------*/

            // Build Tower Bases
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            // Opens the tower-base part of the script. The next three steps share the same ten
            // tiles, five in row 1 and five in row 3, so the maze outline stays highlighted
            // through the instructions and the build.
            tutorialStep.Popup = new HUDPopup(null, null, "Ok, we're ready to build our maze. The cheapest and fastest\n" +
                                              "way to do this is with Tower Bases.\n\n" +
                                              "Go into Build Mode and select the Tower Base.", true);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.BuildMode);
            tutorialStep.Popup = new HUDPopup(null, null, "Enter Build Mode,\nselect the Tower Base\n(RIGHT TRIGGER)", false);
            // TowerType Wall is the type the BuildMode check expects for the Tower Base selection.
            tutorialStep.TowerType = TowerType.Wall;
            tutorialStep.AddTile(Level.Grid[0, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[1, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[3, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[4, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[3, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[4, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[5, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[6, 3] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            message = "Alright, let's get building!  As long as you don't exit Build Mode, you can\n" +
                      "keep building towers on all of the highlighted tiles by pressing the A BUTTON\n" +
                      "(which you should do now).";
            tutorialStep.Popup = new HUDPopup(null, null, message, true);
            // This Continue step also carries the wall type and tiles, but the Continue case in
            // TryCurrentStep looks at neither. Here they only feed the tile list.
            tutorialStep.TowerType = TowerType.Wall;
            tutorialStep.AddTile(Level.Grid[0, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[1, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[3, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[4, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[3, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[4, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[5, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[6, 3] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            // Each accepted A press removes one of the ten tiles. When all tiles must be
            // completed, the first nine presses return true early without completing the step, and
            // the tenth empties the list and completes it.
            tutorialStep = new TutorialStep(TutorialAction.BuildTower);
            tutorialStep.Popup = new HUDPopup(null, null, "Build Tower Bases on\nthe highlighted tiles\n(A BUTTON)", false);
            tutorialStep.TowerType = TowerType.Wall;
            tutorialStep.AddTile(Level.Grid[0, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[1, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[3, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[4, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[3, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[4, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[5, 3] as GridTile);
            tutorialStep.AddTile(Level.Grid[6, 3] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            /* ------------------------- Create Beatzzzz -------------------------- */

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Now we just need some offense.  Good thing you can build other\n" +
                                              "towers on top of Tower Bases! (Otherwise you'd have to sell your\nexisting tower first.)\n\n" +
                                              "Enter Build Mode (RIGHT TRIGGER or SHOULDER BUTTONS) and\nbuild some Gun Towers on the highlighted grid tiles.", true);
            _tutorialSteps.Add(tutorialStep);

            // Both tiles are also in the tower-base set, so these Gun towers go on top of bases.
            // HandleInput's A branch allows building onto a TowerBase as long as the chosen type
            // is not Wall.
            tutorialStep = new TutorialStep(TutorialAction.BuildTower);
            tutorialStep.Popup = new HUDPopup(null, null, "Build Gun Towers on\nthe highlighted tiles\n(A BUTTON)", false);
            tutorialStep.TowerType = TowerType.Gun;
            tutorialStep.AddTile(Level.Grid[4, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 3] as GridTile);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "You don't HAVE to start with a Tower Base when building towers, but\n" +
                                              "they make great placeholders while you're figuring things out.\n" +
                                              "Plus other towers build a little faster when you start with a base.", true);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            if (TDGame.Instance.Player.AutoSelectTower)
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Select one of the Gun Towers you just built (it doesn't matter which one)\n" +
                                                  "by highlighting it with the cursor and pressing the A BUTTON.\n" +
                                                  "(Or exit build mode with the B BUTTON and it will auto-select).",
                                                  true);
            }
            else
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Select one of the Gun Towers you just built (it doesn't matter which one)\n" +
                                                  "by highlighting it with the cursor and pressing the A BUTTON.",
                                                  true);
            }
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.SelectTower);
            if (TDGame.Instance.Player.AutoSelectTower)
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Select a Gun Tower.", false);
            }
            else
            {
                tutorialStep.Popup = new HUDPopup(null, null, "Select a Gun Tower\n(A BUTTON)", false);
            }
            tutorialStep.TowerType = TowerType.Gun;
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            // The popup local is reused for later steps that need a StartDelay set before the
            // popup is attached.
            HUDPopup popup = new HUDPopup(null, null, "Notice the ring surrounding your tower - that's its range.  Towers\n" +
                                          "will only fire at particles if they're in range.", true);
            tutorialStep.Popup = popup;
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "It would be nice if we could upgrade this tower to make it stronger,\n" +
                                              "but we don't have enough cash (notice the upgrade cost is RED).\n" +
                                              "We'll just have to take our chances.\n\n" +
                                              "Send the next wave of particles by clicking the LEFT THUMBSTICK.", true);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.SendWave);
            tutorialStep.Popup = new HUDPopup(null, null, "Send the next wave\n(CLICK LEFT STICK)", false);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            popup = new HUDPopup(null, null, "So close!  A few tweaks to our defense and those particles are toast.\n" +
                                 "\n" +
                                 "Oh - notice how the Wave Timer at the top of the screen is telling you\n" +
                                 "it's 'WAITING'?  That's normally a countdown clock - the next wave of\n" +
                                 "particles will spawn automatically when the timer reaches zero.", true);
            // 30-second delay, letting the second wave play out before the popup appears.
            popup.StartDelay = new TimeSpan(0, 0, 30);
            tutorialStep.Popup = popup;
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Of course, you can always send the next wave early (before the timer\n" +
                                              "reaches zero) if you think your defense can handle it.  You'll even get a\n" +
                                              "bonus at the end of the mission based on how often you sent waves early.", true);
            _tutorialSteps.Add(tutorialStep);

            // And a final lesson of upgrading is a good thing

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Hey!  Now we have enough cash to upgrade, and upgrading is a GOOD thing.\n" +
                                              "Select one of your Gun Towers and press the X BUTTON to upgrade it.", true);
            _tutorialSteps.Add(tutorialStep);

            // Upgrade is checked against SelectedTower, and a tile is accepted only if the cursor
            // is on it. With MustCompleteAllTiles false, the first matching tile completes the
            // step.
            tutorialStep = new TutorialStep(TutorialAction.UpgradeTower);
            tutorialStep.Popup = new HUDPopup(null, null, "Upgrade a Gun Tower\n(X BUTTON)", false);
            tutorialStep.TowerType = TowerType.Gun;
            tutorialStep.AddTile(Level.Grid[4, 1] as GridTile);
            tutorialStep.AddTile(Level.Grid[2, 3] as GridTile);
            tutorialStep.MustCompleteAllTiles = false; // Upgrading either tower is enough
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            popup = new HUDPopup(null, null, "Note that your newly upgraded tower does twice the damage and has a\n" +
                                        "bigger range.  All towers in Electron Defense have four upgrade levels.", true);
            // 650 ms delay.
            popup.StartDelay = new TimeSpan(0, 0, 0, 0, 650);
            tutorialStep.Popup = popup;
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Upgrading is cheaper than building new towers, and there are\n" +
                                              "other benefits.  Some particles (like Stealths) REQUIRE you to upgrade\n" +
                                              "if you want to damage them at all.  It's usually (but not always)\n" +
                                              "your best option.", true);
            _tutorialSteps.Add(tutorialStep);

            // Repeat last wave

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "Let's try sending one last wave of particles and see how we do.\n" +
                                              "I'm confident this time!", true);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.SendWave);
            tutorialStep.Popup = new HUDPopup(null, null, "Send the next wave\n(CLICK LEFT STICK)", false);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            popup = new HUDPopup(null, null, "No problem!  They never stood a chance!\n\n" +
                                 "As you can see, upgrading towers and controlling particle movement\n" +
                                 "is crucial to a good defense.", true);
            // TimeSpan(0, 0, 0, 25, 500) is 25 seconds plus 500 ms, so 25.5 seconds.
            popup.StartDelay = new TimeSpan(0, 0, 0, 25, 500);
            tutorialStep.Popup = popup;
            _tutorialSteps.Add(tutorialStep);
            

            // Level advice - Target Bank Scores, etc.
            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "We're almost done, but one quick note about Campaign Mode:\n\n" +
                                              "In the campaign, your cash carries over between missions. And you'll\n" +
                                              "need it - if you haven't saved enough credits, you'll have a tough time\n" +
                                              "defeating the later missions.", true);
            _tutorialSteps.Add(tutorialStep);

            tutorialStep = new TutorialStep(TutorialAction.Continue);
            tutorialStep.Popup = new HUDPopup(null, null, "To help you out, each mission has a TARGET BANK value - if you can\n" +
                                              "save anything close to that amount by the end of a mission, you shouldn't\n" +
                                              "have too many problems on future missions.", true);
            _tutorialSteps.Add(tutorialStep);

            // The last step. TryCurrentStep is never called for FinishTutorial; an A press in
            // HandleInput switches GameState to Menu instead.
            tutorialStep = new TutorialStep(TutorialAction.FinishTutorial);
            tutorialStep.Popup = new HUDPopup(null, "Tutorial Complete",
                                              "So that's it!  Basics covered.  You could always check out the\n" +
                                              "instructions for more info and advanced strategies, but who\n" +
                                              "reads a game manual?  Enjoy the rest of Electron Defense!", true);
            _tutorialSteps.Add(tutorialStep);

            /* Start tutorial */
            CurrentStep.Begin();
        }

        /// <summary>
        /// Sets or clears the Highlighted flag on every tile the step lists. Update calls it with
        /// false when a step finishes, so that step's tiles stop being marked once it is dropped.
        /// </summary>
        public void HighlightTiles(TutorialStep step, bool highlight)
        {
            foreach (GridTile tile in step.Tiles)
            {
                tile.Highlighted = highlight;
            }
        }

        /// <summary>
        /// Check Cursor.Griditem - returns true if it's the next tile to complete in this tutorial step
        /// </summary>
        public bool TryCurrentStep()
        {
            // Starts as true, so actions without their own checks (Cancel, SendWave, Continue,
            // ClearPopup) complete on any call. The cases below turn it false when their condition
            // is not met.
            bool success = true;
            // Switches on CurrentAction, not on the step's raw Action. A step still in its start
            // delay, or already completed, lands in the None case and fails.
            switch (CurrentAction)
            {
                case TutorialAction.None:
                    success = false;
                    break;

                // Succeeds if the cursor rests on any listed tile. It compares the cursor's grid
                // item with each tile by reference.
                case TutorialAction.MoveCursor:
                    success = false;
                    foreach (GridTile tile in CurrentStep.Tiles)
                    {
                        if (Cursor.GridPosition == tile)
                        {
                            success = true;
                            break;
                        }
                    }
                    break;

                case TutorialAction.BuildMode:
                    // Compares the step's tower type with the type currently chosen for building;
                    // grid position plays no part.
                    success = CurrentStep.TowerType == BuildTower.TowerType;
                    break;

                case TutorialAction.BuildTower:
                    // On a type match, looks for the cursor's tile among the tiles still to be
                    // built, unhighlights it and removes it. The loop exits right after Remove, by
                    // break or return, so the collection is never enumerated again after it
                    // changes.
                    if (CurrentStep.TowerType == BuildTower.TowerType)
                    {
                        foreach (GridTile tile in CurrentStep.RemainingTiles)
                        {
                            if (Cursor.GridPosition == tile)
                            {
                                tile.Highlighted = false;
                                CurrentStep.RemainingTiles.Remove(tile);

                                // Example with ten tiles, all required: after the 4th accepted
                                // tile, six remain, so the else branch returns true and skips
                                // Complete. The caller still builds the tower, but the step stays
                                // active. After the 10th, Count is 0, success is set and the step
                                // completes below.
                                if (CurrentStep.RemainingTiles.Count <= 0 || CurrentStep.MustCompleteAllTiles == false)
                                {
                                    success = true;
                                }
                                else
                                {
                                    // Tile accepted, but the step still has tiles left
                                    return true;
                                }
                                break;
                            }
                        }
                    }
                    // This catches a wrong tower type, or a cursor that is not on any remaining
                    // tile. Example: type mismatch with three tiles left and all required gives
                    // false, so HandleInput plays the failure sound instead of building.
                    if (CurrentStep.RemainingTiles.Count > 0 && CurrentStep.MustCompleteAllTiles == true)
                    {
                        success = false;
                    }
                    break;

                case TutorialAction.UpgradeTower:
                    // Same tile bookkeeping as BuildTower, but the type comes from SelectedTower,
                    // which HandleInput only lets through when it is not null. A removed tile's
                    // highlight is not cleared here.
                    if (CurrentStep.TowerType == SelectedTower.TowerType)
                    {
                        foreach (GridTile tile in CurrentStep.RemainingTiles)
                        {
                            if (Cursor.GridPosition == tile)
                            {
                                CurrentStep.RemainingTiles.Remove(tile);

                                if (CurrentStep.RemainingTiles.Count <= 0 || CurrentStep.MustCompleteAllTiles == false)
                                {
                                    success = true;
                                }
                                else
                                {
                                    // Accepted but not finished: returning true lets HandleInput
                                    // run InputUpgrade while the step waits for more tiles.
                                    return true;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A wrong tower type fails right away and skips the remaining-tile check.
                        success = false;
                        break;
                    }
                    if(CurrentStep.RemainingTiles.Count > 0 && CurrentStep.MustCompleteAllTiles == true)
                    {
                        success = false;
                    }
                    break;

                case TutorialAction.SellTower:
                    // Same pattern for selling. HandleInput calls this before InputSell, so
                    // SelectedTower is still the tower about to be sold when it is checked.
                    if (CurrentStep.TowerType == SelectedTower.TowerType)
                    {
                        foreach (GridTile tile in CurrentStep.RemainingTiles)
                        {
                            if (Cursor.GridPosition == tile)
                            {
                                CurrentStep.RemainingTiles.Remove(tile);
                                if (CurrentStep.RemainingTiles.Count <= 0 || CurrentStep.MustCompleteAllTiles == false)
                                {
                                    success = true;
                                }
                                else
                                {
                                    return true;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        success = false;
                        break;
                    }
                    if (CurrentStep.RemainingTiles.Count > 0 && CurrentStep.MustCompleteAllTiles == true)
                    {
                        success = false;
                    }
                    break;

                case TutorialAction.SelectTower:
                    // The is-test guards the casts that follow. The check passes only when the
                    // hovered tile holds a tower of the step's type, whether or not the tower was
                    // formally selected.
                    if (Cursor.GridPosition is GridTile && (Cursor.GridPosition as GridTile).Tower != null &&
                        (Cursor.GridPosition as GridTile).Tower.TowerType == CurrentStep.TowerType)
                    {
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }
                    break;
                // Continue and ClearPopup leave success true, so they always complete when called.
                case TutorialAction.Continue:
                    break;
                case TutorialAction.ClearPopup:
                    break;
            }

            // Complete runs only on full success. Partial tile progress returns earlier and never
            // reaches this point.
            if (success)
            {
                CurrentStep.Complete();
            }
            return success;
        }

        /// <summary>
        /// Advances the tutorial queue each frame, then lets the base screen run the game.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            // While paused, the popup's visibility still follows the HUD, but delays, popup
            // animation and the base update are all skipped for this frame.
            if (TDGame.Instance.Paused)
            {
                if (CurrentStep != null)
                {
                    CurrentStep.Popup.IsVisible = HUD.IsVisible;
                }
                return;
            }

            if (CurrentStep != null)
            {
                CurrentStep.Popup.IsVisible = HUD.IsVisible;
                // A finished step is retired here: its tiles are unhighlighted, and it is removed
                // from the front so the next step becomes current. The next step is then Setup,
                // and begun at once if it has no start delay.
                if (CurrentStep.IsFinished)
                {
                    HighlightTiles(CurrentStep, false);

                    // The step is removed by reference. CurrentStep is read before removal, so it
                    // is the step just checked.
                    _tutorialSteps.Remove(CurrentStep);

                    if (CurrentStep != null)
                    {
                        CurrentStep.Setup();
                        // A step with a positive start delay is only Setup here. The countdown
                        // branch below begins it on a later frame.
                        if (CurrentStep.StartDelay <= TimeSpan.Zero)
                        {
                            CurrentStep.Begin();
                        }
                    }
                }
                else if (CurrentStep.StartDelay > TimeSpan.Zero)
                {
                    // Count down start timer till popup begins
                    CurrentStep.StartDelay -= gameTime.ElapsedGameTime;
                    // Example: a 500 ms delay at 60 frames per second runs about 30 updates before
                    // Begin. Any overshoot below zero is harmless, because the check uses
                    // less-or-equal.
                    if (CurrentStep.StartDelay <= TimeSpan.Zero)
                    {
                        CurrentStep.Begin();
                    }
                }
                else
                {
                    // Popup animation only runs once the step has started.
                    CurrentStep.Popup.Update(gameTime);
                }
            }

            // Once every step has been removed, the level-complete flag is set on each frame, and
            // the inherited update can then act on it.
            if (CurrentStep == null)
            {
                _levelComplete = true;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        // InGameScreen override
        protected override GameState HandleInput(GameTime gameTime)
        {
            // The state captured on entry is what this method returns. The FinishTutorial branch
            // writes the GameState property directly instead of changing this local.
            GameState gameState = GameState;

            TimeSpan totalTime = gameTime.TotalGameTime;
            TimeSpan elapsedTime = gameTime.ElapsedGameTime;

            // Pause is handled before any tutorial gating, so Start works on every step.
            if (XInputHelper.ActiveGamePad.StartPressed)
            {
                InputPause();
            }

            // Wait till player has pressed A button while the step has no pending action
            if (CurrentAction == TutorialAction.None && !XInputHelper.ActiveGamePad.APressed)
            {
                // When A is pressed in a None state, the rest of the method still runs, but each
                // TryCurrentStep call then fails through the None case.
                return gameState;
            }

            // If step requires moving the cursor, we can do that now
            if (CurrentAction == TutorialAction.MoveCursor)
            {
                // Runs every frame with no button needed, so the MoveCursor step completes as soon
                // as the cursor reaches a target tile.
                TryCurrentStep();
            }

            // If AutoSelectTower is on (default), we need to change the input mode back to selected, or the cursor
            // will just sit on one tile
            if (TDGame.Instance.Player.AutoSelectTower == true)
            {
                if (_inputMode == InputMode.Nothing || _inputMode == InputMode.Selected)
                {
                    // Selection follows the cursor here. Checking SelectTower right after lets
                    // simply hovering a Gun tower complete that step.
                    InputSelectTower();
                    if (CurrentAction == TutorialAction.SelectTower)
                    {
                        TryCurrentStep();
                    }
                }
            }

            // B always cancels the current input mode, but it only advances the tutorial when the
            // step asks for Cancel.
            if (XInputHelper.ActiveGamePad.BPressed)
            {
                InputCancel();
                if (CurrentAction == TutorialAction.Cancel)
                {
                    TryCurrentStep();
                }
            }
            else if (XInputHelper.ActiveGamePad.LeftStickPressed && CurrentAction == TutorialAction.SendWave)
            {
                // Waves can be sent only when the step asks for it. TryCurrentStep is called after
                // InputNextWave so the step completes on the wave actually sent.
                InputNextWave(gameTime.TotalGameTime);
                TryCurrentStep();
            }
            else if (RadialMenu.IsShowing && XInputHelper.ActiveGamePad.RightTrigger == 0.0f)
            {
                // Releasing the right trigger while the radial menu is open closes it, refreshes
                // the cursor with local copies of the frame times, enters Build mode and chooses
                // the highlighted tower by its type's integer value.
                RadialMenu.CloseMenu();
                Cursor.Update(ref totalTime, ref elapsedTime);

                _inputMode = InputMode.Build;
                InputSelectBuildTower((int)RadialMenu.SelectedType);
                if (CurrentAction == TutorialAction.BuildMode)
                {
                    TryCurrentStep();
                }
            }
            else
            {
                // Mostly for builing on lots of tiles
                if (XInputHelper.ActiveGamePad.RightTrigger > 0.0f &&
                    (CurrentAction == TutorialAction.BuildMode || CurrentAction == TutorialAction.BuildTower))
                {
                    // On the first frame the trigger is held, the current mode is cancelled and
                    // the menu opens. On later frames the menu handles input itself. This is gated
                    // to the build steps.
                    if (!RadialMenu.IsShowing)
                    {
                        InputCancel();
                        RadialMenu.ShowMenu();
                    }
                    else
                    {
                        RadialMenu.HandleInput();
                    }
                }
                /* RADIAL MENU END */
                else if (XInputHelper.ActiveGamePad.LeftShoulderPressed &&
                         (CurrentAction == TutorialAction.BuildMode || CurrentAction == TutorialAction.BuildTower))
                {
                    // Shoulders step the build index down or up by one, only during build steps. A
                    // BuildMode step is re-checked after each change of choice.
                    InputSelectBuildTower(_buildTowerIndex - 1);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.RightShoulderPressed &&
                         (CurrentAction == TutorialAction.BuildMode || CurrentAction == TutorialAction.BuildTower))
                {
                    InputSelectBuildTower(_buildTowerIndex + 1);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D1))
                {
                    // Number keys D1 to D7 pick build indices 0 to 6 directly and force Build
                    // mode. Unlike the shoulders and trigger, they are not limited to build steps.
                    _inputMode = InputMode.Build;
                    InputSelectBuildTower(0);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D2))
                {
                    _inputMode = InputMode.Build;
                    InputSelectBuildTower(1);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D3))
                {
                    _inputMode = InputMode.Build;
                    InputSelectBuildTower(2);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D4))
                {
                    _inputMode = InputMode.Build;
                    InputSelectBuildTower(3);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D5))
                {
                    _inputMode = InputMode.Build;
                    InputSelectBuildTower(4);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D6))
                {
                    _inputMode = InputMode.Build;
                    InputSelectBuildTower(5);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D7))
                {
                    _inputMode = InputMode.Build;
                    InputSelectBuildTower(6);
                    if (CurrentAction == TutorialAction.BuildMode)
                    {
                        TryCurrentStep();
                    }
                }
                else if (XInputHelper.ActiveGamePad.XPressed &&
                         CurrentAction == TutorialAction.UpgradeTower && SelectedTower != null)
                {
                    // The upgrade is performed only if TryCurrentStep accepts the selected tower
                    // and the cursor tile, so upgrading the wrong tower does nothing.
                    if (TryCurrentStep())
                    {
                        InputUpgrade();
                    }
                }
                else if (XInputHelper.ActiveGamePad.APressed)
                {
                    // A is the catch-all button: it advances Continue steps, leaves the tutorial
                    // on the final step, builds, or selects, depending on the step and what the
                    // cursor is over.
                    if (CurrentAction == TutorialAction.Continue)
                    {
                        TryCurrentStep();
                    }
                    else if (CurrentAction == TutorialAction.FinishTutorial)
                    {
                        // Setting the screen state to Menu ends the tutorial from its last popup.
                        GameState = GameState.Menu;
                    }
                    else if (_inputMode == InputMode.Build && CurrentAction == TutorialAction.BuildTower &&
                             ((Cursor.GridPosition as GridTile).Tower == null ||
                              ((Cursor.GridPosition as GridTile).Tower is TowerBase && Level.AvailableTowers[_buildTowerIndex].TowerType != TowerType.Wall)))
                    {
                        if (TryCurrentStep())
                        {
                            InputBuildTower();
                        }
                        else
                        {
                            // The step rejected this tile or tower type, so no tower is built and
                            // the failure sound plays.
                            Sound.Play("Build Failed");
                        }

                    }
                    else if (Cursor.GridPosition is GridTile && (Cursor.GridPosition as GridTile).Tower != null)
                    {
                        // A on an occupied tile selects its tower. A SelectTower step is then
                        // checked against the hovered tower's type.
                        InputSelectTower();
                        if (CurrentAction == TutorialAction.SelectTower)
                        {
                            TryCurrentStep();
                        }
                    }
                }
            }

            // Sell sits outside the if/else chain above, so a Y press is checked even on frames
            // where another branch already handled input. TryCurrentStep must accept the attempt
            // before InputSell runs.
            if (XInputHelper.ActiveGamePad.YPressed &&
                CurrentAction == TutorialAction.SellTower && SelectedTower != null)
            {
                if (TryCurrentStep())
                {
                    InputSell();
                }
            }

            return gameState;
        }

        public override void Draw(GameTime gameTime)
        {
            // The base screen is drawn first, so the tutorial popup is rendered on top of the game
            // and HUD.
            base.Draw(gameTime);

            if (CurrentStep != null)
            {
                // The popup gets its own alpha-blended SpriteBatch Begin/End pair, so it does not
                // rely on any batch state left by the base draw.
                GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                CurrentStep.Popup.Render();
                GraphicsManager.Instance.SpriteBatch.End();
            }
        }

        protected override void Dispose(bool all)
        {
            // Only forwards to the base class. The step list and its popups are not released here.
            base.Dispose(all);
        }
    }
}
