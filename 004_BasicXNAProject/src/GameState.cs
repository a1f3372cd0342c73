/*
 * Runs the per-frame logic and 2D drawing for a browser in which the active player views and
 * star-rates gamer avatars, as a state machine over eState: press start, a staged load of the
 * rating list, a short intro, browsing a ring of five 3D avatars, and rating. Update calls
 * UpdateState, which dispatches to one Do*State handler; Render calls RenderState for per-state
 * overlays. Everything is shared through mGame: the ratings list in mAvatarRatings (guarded by its
 * mMutex), the five containers in mAvatars, the buttons, the tooltip and the star widget. The pair
 * mCurrentAvatarListIndex (list entry) and mCurrentVisualListIndex (ring slot) must move together,
 * which ScrollLeft, ScrollRight, RecenterOnAvatar and moveToNextSortType keep in step through
 * SetAvatar. Guide message boxes and their callbacks only set flags, which UpdateState acts on
 * once the Guide has closed, and ResetGame returns everything to the press-start screen.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using XNACommon;

namespace BasicXNAProject
{
    public class GameState
    {
        /// <summary>
        /// Starts true and is cleared only when loading reaches the intro; ResetGame does not set
        /// it back, so the spinning title icon and the logos drawn during PressStart appear only
        /// before the first completed load of the run.
        /// </summary>
        bool mFirstTimeLoad = true;
        /// <summary>
        /// UpdateState and RenderState both switch on this value. A state with no case in a switch
        /// does nothing there, so a new state needs a case in both switches before it updates or
        /// draws anything.
        /// </summary>
        public enum eState
        {
            None,
            PressStart,
            Loading,
            Intro,
            SelectingAvatarToRate,
            RatingAvatar, 
            LookingAtMyRatings,
            Credits

       }

        /// <summary>
        /// The constructor sets None and ResetGame sets PressStart. DoStartState then moves to
        /// Loading, DoLoadingState to Intro, DoIntroState to SelectingAvatarToRate, and from there
        /// A and B or a confirmed vote move between SelectingAvatarToRate and RatingAvatar.
        /// </summary>
        public eState meState;

        /// <summary>
        /// The declaration order is the hall cycle, because moveToNextSortType advances with
        /// mCurrentSortMode + 1 and wraps when it reaches sortTypeMax. Adding or reordering members
        /// changes the order in which the player steps through the halls.
        /// </summary>
        public enum eSortMode
        {
            sortHighToLow,
            sortLowToHigh,
            sortTopRaters,
            sortFriends,
            sortAlphabetically,
            sortTypeMax,
        }
        /// <summary>
        /// The hall currently on screen. The tooltips in FindMyAvatar, FindNextUnratedAvatar,
        /// moveToNextSortType and DoSelectingState all key on it, and sortTopRaters switches the
        /// prompts to rating counts. The starting value matches the last sort that DoLoadingState
        /// requests.
        /// </summary>
        public static eSortMode mLastSortMode = eSortMode.sortAlphabetically;
        /// <summary>
        /// The mode the next hall change will apply, one step ahead of mLastSortMode.
        /// DoLoadingState leaves it at sortHighToLow, so the first B press after the intro moves to
        /// the high-to-low hall.
        /// </summary>
        public static eSortMode mCurrentSortMode = eSortMode.sortHighToLow;
       
        private Game1 mGame;
        /// <summary>
        /// The controller chosen in DoStartState. Every input query, gamepad read and Guide call
        /// for the active player goes through this index, and ResetGame sets it back to the first
        /// controller.
        /// </summary>
        public PlayerIndex mnPlayerIndex;
        /// <summary>
        /// Holds the gamertag of the unplayed friend picked with A until
        /// composeSpecificFriendRecommendation looks that friend up in the friends list.
        /// </summary>
        private string mPromptSpecificFriendRecommendationName = "INVALID";
        /// <summary>
        /// Static and public. DoStartState sets it and ResetGame replaces it with a fixed string.
        /// It is compared with entry names to detect the player's own entry, which changes tooltips
        /// and star captions.
        /// </summary>
        public static string mPlayerGamerTag;
        private AvatarDescription mPlayerAvatarDescription;
        /// <summary>
        /// These three flags form a chain. The trial purchase path sets
        /// mPromptFriendRecommendation; once the Guide closes outside trial mode a thank-you box
        /// opens, and its callback sets mShowFriendRecommendation, which then opens the compose
        /// screen. mPromptSpecificFriendRecommendation is set on its own by pressing A on a friend
        /// who has no avatar data.
        /// </summary>
        bool mPromptFriendRecommendation;
        bool mPromptSpecificFriendRecommendation;
        bool mShowFriendRecommendation;
       
        /// <summary>
        /// Counts Update calls. State handlers set it to zero when a phase begins and read it as a
        /// frame timer, for example to end the intro after 600 updates or the loading phase after
        /// mnTotalIntroUpdates.
        /// </summary>
        public int mUpdates;
        /// <summary>
        /// Reset only by ResetGame, so the camera orbit phase and the title icon rotation carry on
        /// smoothly across state changes instead of jumping back to zero.
        /// </summary>
        private int mCameraUpdates;
        /// <summary>
        /// The next of the five visual containers that DoLoadingState builds, one per frame; it
        /// rises from 0 to 5, and 5 means the ring is complete.
        /// </summary>
        private int mnNextAvatarToAddToArray;
        /// <summary>
        /// Cooldown before the next scroll. Update subtracts the frame step, a scroll is allowed
        /// only while it is below zero, and each scroll or find sets it to 0.95. DoSelectingState
        /// also scales it to shorten the wait when input is released or held hard.
        /// </summary>
        private float mrDebounce;
        /// <summary>
        /// The number of generated entries added during loading. It is also passed as the second
        /// argument of AddHighScore for each one, and its sum with mInitialNumLoadedAvatars decides
        /// when to stop generating.
        /// </summary>
        private int mRandomAvatarsCreated;
        /// <summary>
        /// One-shot flag of this class saying the load has been asked for. It differs from the
        /// ratings object's own mLoadRequested, which DoLoadingState polls to see the load finish.
        /// </summary>
        private bool mLoadRequested;
        /// <summary>
        /// The average rating of the centred entry cast to an int, so 3.7 is stored as 3;
        /// DoIntroState uses it to pick the compliment band.
        /// </summary>
        private float mAverageRating;
        /// <summary>
        /// Flips on every scroll so that the avatar arriving at the centre plays animation 22 and 9
        /// in turn.
        /// </summary>
        private bool mLastGreetingWasWave;
        /// <summary>
        /// Lets the intro reaction animation play at most once per run; ResetGame clears it.
        /// </summary>
        private bool mPlayedPlayerInitialReaction;
        /// <summary>
        /// Cursor over the ten stand choices in getNextStandAnimationIndex; it wraps from 9 to 0.
        /// </summary>
        private int mNextStandIndex;
        /// <summary>
        /// These loading-stage flags each flip once, in the order DoLoadingState runs its stages:
        /// friends, fake clearing, ranking sort, waiting on that sort, then the alphabetical sort.
        /// ResetGame clears all of them so a new load repeats every stage.
        /// </summary>
        private bool mClearedFakeAvatars;
        private bool mSortedInitialList;
        private bool mCalculatedPlayerRanking;
        private bool mAddedFriendList;
        private bool mWaitingOnInitialPlayerRatingCalc;
        /// <summary>
        /// The player's position in the high-to-low sort as returned by GetGlobalPosition, counted
        /// from 0; it is raised by one just before it is shown, so position 0 is announced as 1st.
        /// </summary>
        private int mnPlayerGlobalPosition;
        /// <summary>
        /// The number of friends of the active player on Live; moveToNextSortType skips the friends
        /// hall while it is below 5.
        /// </summary>
        public int mTotalFriends;
        /// <summary>
        /// Rises with the step while in PressStart and falls otherwise, clamped to
        /// 0..mLogoFadeInMaxTime. The disclaimer timer only starts moving once this has fallen back
        /// to 0.
        /// </summary>
        public float mLogoFadeInTimer;
        public float mLogoFadeInMaxTime = 1;
        /// <summary>
        /// Grows toward mDisclaimerTextMaxTime while a trial player has not yet pressed A in
        /// Loading, and shrinks to 0 after the press.
        /// </summary>
        public float mDisclaimerTextFadeInTimer;
        public float mDisclaimerTextMaxTime = 1;
        /// <summary>
        /// -1 means the loaded count has not been recorded yet. It is set to 0 when nothing loaded
        /// and a signed-in gamer is seen, or to the loaded count on the first pass that finds
        /// entries.
        /// </summary>
        private int mInitialNumLoadedAvatars = -1;
        /// <summary>
        /// Kept so that handleQuitRequest can end the same message box that ConfirmQuit opened.
        /// </summary>
        private IAsyncResult mQuitGameResult;
        /// <summary>
        /// Shared with Game1. UpdateState writes the field of view here and UpdateCameraAndAvatars
        /// writes the camera position, target and track rate.
        /// </summary>
        XNARenderProperties mRenderProperties;

        /// <summary>
        /// Screen position of the centred avatar's name; star captions go 47 pixels below it
        /// because (0, -47) is subtracted.
        /// </summary>
        Vector2 mNameTextPos = new Vector2(640, 535);
        Vector2 mTotalRatingsOffset = new Vector2(0, -40);

        /// <summary>
        /// Length of the loading phase in updates. The camera stays fixed for the first half (250),
        /// skipping the trial text jumps to a quarter (125), and the intro starts once mUpdates
        /// passes the full 500.
        /// </summary>
        int mnTotalIntroUpdates = 500;

        /// <summary>
        /// Spin angle of the centred avatar, driven by the right stick's X axis; each scroll or
        /// find sets it back to 0 so the new avatar faces forward.
        /// </summary>
        private float mrBaseSpin;
        /// <summary>
        /// Spacing on X between neighbouring list entries: entry n is placed at x = n * 2, so entry
        /// 7 stands at x = 14.
        /// </summary>
        float mrGap = 2;

        /// <summary>
        /// Filled by AddRatingsAndCompliments. DoIntroState removes each word it shows, so a word
        /// appears at most once until ResetGame refills the lists.
        /// </summary>
        List<string> maCompliments1Star;
        List<string> maCompliments2Star;
        List<string> maCompliments3Star;
        List<string> maCompliments4Star;
        List<string> maCompliments5Star;
        /// <summary>
        /// Word parts that createRandomAvatar joins into generated names; empty entries let a part
        /// drop out.
        /// </summary>
        List<string> maNamePrefix;
        List<string> maNameMiddle;

        List<string> maFinal;

        /// <summary>
        /// Index in the sorted ratings list of the entry shown at the centre; it wraps at both ends
        /// of the list.
        /// </summary>
        public int mCurrentAvatarListIndex;
        /// <summary>
        /// Index 0..4 of the centre slot in mGame.mAvatars. The five slots form a ring, so slot
        /// (centre + k) mod 5 shows list entry centre + k for k from -2 to 2.
        /// </summary>
        int mCurrentVisualListIndex;

        /// <summary>
        /// Floating words spawned in the intro. Update drops each one once its mrTime goes
        /// negative, and the mInFrontOfAvatars flag decides which of the two render passes draws
        /// it.
        /// </summary>
        List<FancyText> maText;

        /// <summary>
        /// While set, DoBusyIcon fades the spinning busy icon in; mrBusyAlpha is its current alpha
        /// in 0..1.
        /// </summary>
        public bool mbShowBusyIcon;
        public float mrBusyAlpha;
        /// <summary>
        /// Alpha of the full-screen vignette drawn by Render, driven by UpdateState per state.
        /// </summary>
        float mrVignetteAlpha;
        /// <summary>
        /// Eased each frame toward 20 times the right trigger, so it ranges from 0 to 20; it
        /// narrows the field of view and lifts the camera target.
        /// </summary>
        float mrZoom;

        /// <summary>
        /// Set once a trial player presses A during Loading; ResetGame leaves it set, so the trial
        /// text is not shown again in the same run.
        /// </summary>
        bool mbPlayerHasSkippedTrialText;

        /// <summary>
        /// Builds every word list before filling it. The state starts as None, so nothing but the
        /// vignette logic and the None drawing runs until ResetGame moves to PressStart.
        /// </summary>
        public GameState(Game1 lGame)
        {
            mGame = lGame;
            meState = eState.None;
            mRenderProperties = mGame.mRenderProperties;

            maCompliments1Star = new List<string>();
            maCompliments2Star = new List<string>();
            maCompliments3Star = new List<string>();
            maCompliments4Star = new List<string>();
            maCompliments5Star = new List<string>();
            maNamePrefix = new List<string>();
            maNameMiddle = new List<string>();
            maFinal = new List<string>();
            maText = new List<FancyText>();

            AddRatingsAndCompliments();
        }

        /// <summary>
        /// Clears every list first, so calling it again from ResetGame rebuilds the lists instead
        /// of appending duplicates and restores the compliments that the intro consumed.
        /// </summary>
        private void AddRatingsAndCompliments()
        {
            maNamePrefix.Clear();
            maNameMiddle.Clear();
            maFinal.Clear();
            maText.Clear();

            maCompliments1Star.Clear();
            maCompliments2Star.Clear();
            maCompliments3Star.Clear();
            maCompliments4Star.Clear();
            maCompliments5Star.Clear();

            // 17 prefixes, one of them empty, so about one generated name in 17 starts directly
            // with the middle part.
            maNamePrefix.Add("Hot");
            maNamePrefix.Add("Sassy");
            maNamePrefix.Add("Northern");
            maNamePrefix.Add("Southern");
            maNamePrefix.Add("Awesome");
            maNamePrefix.Add("Cool");
            maNamePrefix.Add("Mr");
            maNamePrefix.Add("Dj");
            maNamePrefix.Add("Fly");
            maNamePrefix.Add("Super");
            maNamePrefix.Add("Big");
            maNamePrefix.Add("L33T");
            maNamePrefix.Add("Abstract");
            maNamePrefix.Add("Evil");
            maNamePrefix.Add("Angelic");
            maNamePrefix.Add("Teen");
            maNamePrefix.Add("");
            // 18 middle parts here, one of them empty; eight more empties are added below.
            maNameMiddle.Add("Vixen");
            maNameMiddle.Add("Jock");
            maNameMiddle.Add("Killer");
            maNameMiddle.Add("Ninja");
            maNameMiddle.Add("Pirate");
            maNameMiddle.Add("Dude");
            maNameMiddle.Add("Emo");
            maNameMiddle.Add("Goth");
            maNameMiddle.Add("Greebo");
            maNameMiddle.Add("Rocker");
            maNameMiddle.Add("Raver");
            maNameMiddle.Add("Cowboy");
            maNameMiddle.Add("Texan");
            maNameMiddle.Add("Lord");
            maNameMiddle.Add("CandyKisses");
            maNameMiddle.Add("Guy");
            maNameMiddle.Add("Yankee");
            maNameMiddle.Add("");

            // 28 endings, none empty, so every generated name ends with one of these.
            maFinal.Add("1");
            maFinal.Add("2");
            maFinal.Add("5");
            maFinal.Add("123");
            maFinal.Add("999");
            maFinal.Add("500");
            maFinal.Add("831");
            maFinal.Add("!!!!1");
            maFinal.Add("69");
            maFinal.Add("XXX");
            maFinal.Add("Uk");
            maFinal.Add("Dk");
            maFinal.Add("Be");
            maFinal.Add("Fr");
            maFinal.Add("USA");
            maFinal.Add("USAUSA");
            maFinal.Add("87");
            maFinal.Add("88");
            maFinal.Add("89");
            maFinal.Add("90");
            maFinal.Add("91");
            maFinal.Add("92");
            maFinal.Add("93");
            maFinal.Add("94");
            maFinal.Add("95");
            maFinal.Add("96");
            maFinal.Add("97");
            maFinal.Add("98");

            // With these eight, 9 of the 26 middle entries are empty, so about 35 percent of
            // generated names have no middle word, as in a name built from "Big" and "93".
            maNameMiddle.Add("");
            maNameMiddle.Add("");
            maNameMiddle.Add("");
            maNameMiddle.Add("");
            maNameMiddle.Add("");
            maNameMiddle.Add("");
            maNameMiddle.Add("");
            maNameMiddle.Add("");


            // Bands used by DoIntroState on the truncated average: this list for 0, then 2-star
            // for 1, 3-star for 2, 4-star for 3 and 5-star for 4 or more. The lists hold 13, 11,
            // 12, 12 and 46 words.
            maCompliments1Star.Add("appalling");
            maCompliments1Star.Add("awful");
            maCompliments1Star.Add("butt-ugly");
            maCompliments1Star.Add("crater face");
            maCompliments1Star.Add("fugly");
            maCompliments1Star.Add("gross");
            maCompliments1Star.Add("grotty");
            maCompliments1Star.Add("grotesque");
            maCompliments1Star.Add("monstrous");
            maCompliments1Star.Add("naaaaaaasty");
            maCompliments1Star.Add("repulsive");
            maCompliments1Star.Add("repugnant");
            maCompliments1Star.Add("unsightly");

            maCompliments2Star.Add("dowdy");
            maCompliments2Star.Add("drab");
            maCompliments2Star.Add("dull");
            maCompliments2Star.Add("frumpy");
            maCompliments2Star.Add("mismatched");
            maCompliments2Star.Add("outdated");
            maCompliments2Star.Add("scruffy");
            maCompliments2Star.Add("spotty");
            maCompliments2Star.Add("shabby");
            maCompliments2Star.Add("sweaty");
            maCompliments2Star.Add("unstylish");

            maCompliments3Star.Add("common");
            maCompliments3Star.Add("conventional");
            maCompliments3Star.Add("meh");
            maCompliments3Star.Add("generic");
            maCompliments3Star.Add("ordinary");
            maCompliments3Star.Add("mediocre");
            maCompliments3Star.Add("plain");
            maCompliments3Star.Add("so-so");
            maCompliments3Star.Add("unremarkable");
            maCompliments3Star.Add("unmemorable");
            maCompliments3Star.Add("vanilla");
            maCompliments3Star.Add("workaday");

            maCompliments4Star.Add("chic");
            maCompliments4Star.Add("dapper");
            maCompliments4Star.Add("dashing");
            maCompliments4Star.Add("fashionable");
            maCompliments4Star.Add("fly");
            maCompliments4Star.Add("presentable");
            maCompliments4Star.Add("smart");
            maCompliments4Star.Add("snappy");
            maCompliments4Star.Add("striking");
            maCompliments4Star.Add("stylish");
            maCompliments4Star.Add("trendy");
            maCompliments4Star.Add("trim");

            maCompliments5Star.Add("admirable");
            maCompliments5Star.Add("alluring");
            maCompliments5Star.Add("angelic");
            maCompliments5Star.Add("appealing");
            maCompliments5Star.Add("beauteous");
            maCompliments5Star.Add("bewitching");
            maCompliments5Star.Add("charming");
            maCompliments5Star.Add("classy");
            maCompliments5Star.Add("comely");
            maCompliments5Star.Add("cute");
            maCompliments5Star.Add("dazzling");
            maCompliments5Star.Add("delicate");
            maCompliments5Star.Add("delightful");
            maCompliments5Star.Add("divine");
            maCompliments5Star.Add("elegant");
            maCompliments5Star.Add("enticing");
            maCompliments5Star.Add("excellent");
            maCompliments5Star.Add("exquisite");
            maCompliments5Star.Add("fair");
            maCompliments5Star.Add("fascinating");
            maCompliments5Star.Add("fine");
            maCompliments5Star.Add("foxy");
            maCompliments5Star.Add("good-looking");
            maCompliments5Star.Add("gorgeous");
            maCompliments5Star.Add("graceful");
            maCompliments5Star.Add("grand");
            maCompliments5Star.Add("handsome");
            maCompliments5Star.Add("ideal");
            maCompliments5Star.Add("lovely");
            maCompliments5Star.Add("magnificent");
            maCompliments5Star.Add("marvelous");
            maCompliments5Star.Add("nice");
            maCompliments5Star.Add("pleasing");
            maCompliments5Star.Add("pretty");
            maCompliments5Star.Add("radiant");
            maCompliments5Star.Add("ravishing");
            maCompliments5Star.Add("refined");
            maCompliments5Star.Add("resplendent");
            maCompliments5Star.Add("shapely");
            maCompliments5Star.Add("sightly");
            maCompliments5Star.Add("splendid");
            maCompliments5Star.Add("stunning");
            maCompliments5Star.Add("sublime");
            maCompliments5Star.Add("superb");
            maCompliments5Star.Add("well-formed");
            maCompliments5Star.Add("wonderful");
        }

        /// <summary>
        /// Looks for a signed-in gamer at mnPlayerIndex whose gamertag still equals
        /// mPlayerGamerTag. Changing the profile on that controller fails the check as well as
        /// signing out.
        /// </summary>
        public void CheckForSignOut()
        {
            bool lbFoundPlayerGamer = false;
            for (int i = 0; i < Gamer.SignedInGamers.Count; i ++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == mnPlayerIndex)
                {
                    if (Gamer.SignedInGamers[i].Gamertag == mPlayerGamerTag)
                    {
                        lbFoundPlayerGamer = true;
                    }
                }
            }

            if (!lbFoundPlayerGamer)
            {
                // While the Guide is open the check does nothing, and it runs again on the next
                // frame once the Guide has closed.
                if (!Guide.IsVisible)
                {
                    // Fades for one unit of time, then calls SignedOut, which resets the game and
                    // shows the message.
                    mGame.mMenu.FadeToBlack(1, SignedOut);
                }
            }
        }

        /// <summary>
        /// Returns everything to PressStart for a new player: sort modes, buttons, the ratings
        /// list, the visual containers, the word lists and every loading flag. The loading stages
        /// in DoLoadingState depend on these flags being false again.
        /// </summary>
        public void ResetGame()
        {
            mLastSortMode = eSortMode.sortAlphabetically;
            mCurrentSortMode = eSortMode.sortHighToLow;
            mGame.mMenu.mDrawMenuItems = true;

            // Repeats the clear request every 10 ms until the list reports no entries; the calling
            // thread blocks for the whole wait.
            while (mGame.mAvatarRatings.getNumHighScores(0) != 0)
            {
                mGame.mAvatarRatings.requestClear();
                // wait until it clears
                Thread.Sleep(10);
            }

            // Set us back to the beginning
            meState = eState.PressStart;
            // mUpdates is zeroed again below with the other counters; the PressStart drawing uses
            // it as a timer from here.
            mUpdates = 0;
            mTotalFriends = 0;
            mGame.mConfirmRatingButton.mActive = false;
            mGame.mCancelRatingButton.mActive = false;
            mGame.mBeginRatingButton.mActive = false;
            mGame.mPromptJoinButton.mActive = false;
            mGame.mNextUnratedButton.mActive = false;
            mGame.mFindMeButton.mActive = false;
            mGame.mSortListButton.mActive = false;
            mGame.mPurchaseGameButton.mActive = false;
            mGame.mZoomButton.mActive = false;
            mGame.mOptionsButton.mActive = false;
            mGame.mExamineButton.mActive = false;
            // The network session stays disabled until DoLoadingState enables it again; only the
            // quit button stays active on the press-start screen.
            mGame.mMenu.enable(false);
            mGame.mAvatarRatings.mNetworkSessionDisabled = true;
            mGame.mQuitGameButton.mActive = true;
            // With the containers gone, loading must rebuild all five through AddAvatarToList,
            // which is why mnNextAvatarToAddToArray goes back to 0 below.
            mGame.mAvatars.Clear();


            // Restores the compliment words removed during the last intro.
            AddRatingsAndCompliments();

            mnPlayerIndex = 0;
            // A fixed string until DoStartState assigns the gamertag of the next player to press
            // Start.
            mPlayerGamerTag = "DUNNO";

            // Clearing the cached names makes SetAvatar treat every slot as different and load it
            // afresh.
            for (int i = 0; i < mGame.mAvatarNames.Count(); i++)
            {
                mGame.mAvatarNames[i] = "";
            }

            mUpdates = 0;
            mCameraUpdates = 0;
            mnNextAvatarToAddToArray = 0;
            mRandomAvatarsCreated = 0;
            mLoadRequested = false;
            mClearedFakeAvatars = false;
            mSortedInitialList = false;
            mCalculatedPlayerRanking = false;
            mAddedFriendList = false;
            mWaitingOnInitialPlayerRatingCalc = false;
            mnPlayerGlobalPosition = 0;
            // Back to -1 so that the first pass with a loaded list records the count again.
            mInitialNumLoadedAvatars = -1;
            mAverageRating = 0;
            mPlayedPlayerInitialReaction = false;
            mNextStandIndex = 0;
            mCurrentAvatarListIndex = 0;
            mCurrentVisualListIndex = 0;
        }

        /// <summary>
        /// Runs as the fade callback from CheckForSignOut.
        /// </summary>
        private void SignedOut()
        {
            // Taken before ResetGame sets mnPlayerIndex back to the first controller, so the
            // message goes to the controller that lost its profile.
            PlayerIndex lOldIndex = mnPlayerIndex;
            ResetGame();

            Object lTemp = new Object();
            // No callback is passed and the result is not kept, so the game carries on at
            // PressStart whatever the player does with the box.
            IAsyncResult result = Guide.BeginShowMessageBox(lOldIndex,"Active profile changed", "The active profile was signed out. The application will now return to the Press Start screen",
                new string[] { "Ok" },
                0,
                MessageBoxIcon.Alert,
                null,
                lTemp);       
        }

        /// <summary>
        /// Per-frame entry point. The state logic runs before the counters advance, so a handler
        /// that sets mUpdates to 0 leaves it at 1 after this frame.
        /// </summary>
        public void Update(float lrStep, GameTime lGameTime)
        {
            mGame.mParticleSystem.Update(lrStep, Vector2.Zero);
            // Counts the scroll cooldown down by real step time, even in states where scrolling is
            // not possible.
            mrDebounce -= lrStep;

            UpdateState(lrStep, lGameTime);

            mUpdates ++;
            mCameraUpdates ++;
            // Update the text
            for (int i = 0; i < maText.Count(); i++)
            {
                maText[i].Update(lrStep);
            }

            // Expired floating words are dropped after every word has been updated for this frame.
            for (int i = 0; i < maText.Count(); i++)
            {
                if (maText[i].mrTime < 0)
                {
                    maText.Remove(maText[i]);
                }
            }

            // Udate the disembodied avatars
            if (mGame.mAvatar != null)
            {
                mGame.mAvatar.Update(lrStep);
                mGame.mAvatar.Blend(lGameTime.ElapsedGameTime);
            }

            // Only blending runs here; UpdateCameraAndAvatars calls each container's Update in the
            // states that use it.
            for (int i = 0; i < mGame.mAvatars.Count; i++)
            {
                mGame.mAvatars[i].Blend(lGameTime.ElapsedGameTime);
            }
            
        }

        /// <summary>
        /// Moves the ring to the active player's own entry and returns whether it is in the current
        /// list. The ratings mutex is held for the whole method and released on both return paths.
        /// ScrollLeft, ScrollRight and RecenterOnAvatar call SetAvatar, which waits on the same
        /// mutex again, so the code relies on the owning thread being able to take it a second
        /// time.
        /// </summary>
        public bool FindMyAvatar()
        {
            mGame.mAvatarRatings.mMutex.WaitOne();
            
            // Find MY avatar
            bool lbFoundMine = false;
            string lMyGamertagString = "";
            // Reads the gamertag of the profile on mnPlayerIndex directly from the signed-in
            // gamers rather than from mPlayerGamerTag; if several match, the last one wins.
            if (Gamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == mnPlayerIndex)
                    {
                        lMyGamertagString = gamer.Gamertag;
                    }
                }
            }

            

            // A full pass first, so that the walking search below only starts when a match exists.
            for (int i = 0; i < mGame.mAvatarRatings.getNumHighScores(0); i++)
            {
                if (lbFoundMine == false)
                {
                    if (mGame.mAvatarRatings.getHighScore(i, 0).Name == lMyGamertagString)
                    {
                        lbFoundMine = true;
                    }
                }
            }

            if (lbFoundMine == false)
            {
                mGame.mAvatarRatings.mMutex.ReleaseMutex();
                return false;
            }

            int lOldAvatarIndex = mCurrentAvatarListIndex;

            // The search starts one entry below the current one and walks downward with
            // wrap-around, so the current entry is checked last. With 10 entries and current 3 it
            // checks 2, 1, 0, 9, 8 and so on up to 3.
            mCurrentAvatarListIndex --;
            if (mCurrentAvatarListIndex < 0)
            {
                mCurrentAvatarListIndex = mGame.mAvatarRatings.getNumHighScores(0) - 1;
            }

            bool lbAvatarFound = false;
            bool lbLoopComplete = false;
            // Stops on a match, or one step after coming back to the start index. Because the
            // first pass found a match, the walk ends on one.
            while(lbAvatarFound == false)
            {
                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
                if (lRating.Name == lMyGamertagString)
                {
                    lbAvatarFound = true;
                }
                else
                {
                    mCurrentAvatarListIndex --;
                    if (mCurrentAvatarListIndex < 0)
                    {
                        mCurrentAvatarListIndex = mGame.mAvatarRatings.getNumHighScores(0) - 1;
                    }
                }

                if (lbLoopComplete == true)
                {
                    break;
                }
                
                if (lOldAvatarIndex == mCurrentAvatarListIndex)
                {
                    lbLoopComplete = true;
                }
            }

            // The find counts as a scroll: the cooldown restarts and the spin is zeroed.
            mrDebounce = 0.95f;
            mrBaseSpin = 0;
            if (lbAvatarFound)
            {            
                // Targets within two steps are reached by resetting the index and stepping, so the
                // ring reuses slots and the greeting animations play. Old 5 and found 7 gives two
                // ScrollLeft calls, 5 to 6 to 7. The difference is taken on raw indices, so a wrap
                // such as 9 to 0 in a list of 10 gives -9 and falls to RecenterOnAvatar.
                if (mCurrentAvatarListIndex - lOldAvatarIndex == 2)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollLeft(false);
                    ScrollLeft(false);
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == 1)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollLeft(false);
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == 0)
                {
                    // Do nont
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == -1)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollRight(false);
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == -2)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollRight(false);
                    ScrollRight(false);
                }
                else
                {
                    RecenterOnAvatar();
                }

                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
                if (lRating != null)
                {
                    // Loading calls this method at the end of setup, so no tooltip is shown before
                    // the intro is over.
                    if (meState != eState.Intro && meState != eState.Loading)
                    {
                        float lrAverageRating = lRating.GetAverageRating();
                        int lnRating = (int)System.Math.Floor(lrAverageRating);

                        // In the top raters hall the count of avatars the player has rated
                        // replaces the own-entry message.
                        if (mLastSortMode == eSortMode.sortTopRaters)
                        {
                            showRateCountPrompt();
                        }
                        else if (lRating.mPlayerHasRated == false)
                        {
                            mGame.mTooltip.Activate(5, "Look - it's you! Rate an avatar", "and you can then see the total", "number of ratings and the", "average score! Why not try", "rating your own avatar?", "");
                        }
                        else
                        {
                            // Chooses "time" or "times" from the number of ratings, so one rating
                            // reads "rated 1 time".
                            string lTimesWord = "times";
                            int lnNumRatings = lRating.mRatingList.Count();
                            if (lnNumRatings == 1)
                            {
                                lTimesWord = "time";
                            }
                            mGame.mTooltip.Activate(6f, "Look - it's you! You've been", "rated " + lnNumRatings.ToString() + " " + lTimesWord + "! If you update", "your avatar, then people will", "be prompted to re-rate you!",
                            "Try to improve your look in ", "order to get a better rating!");
                        }
                    }
                }
            }

            mGame.mAvatarRatings.mMutex.ReleaseMutex();

            return lbAvatarFound;
        }

        /// <summary>
        /// Moves to the nearest entry the player still needs to rate, that is, one never rated or
        /// whose mRevisionIndex has changed since mLastRatedRevision. Entries without avatar data
        /// are skipped. The mutex is held throughout, as in FindMyAvatar.
        /// </summary>
        public bool FindNextUnratedAvatar()
        {
            mGame.mAvatarRatings.mMutex.WaitOne();

            // Find next unrated avatar
            bool lbFound = false;
            // Checks that at least one such entry exists before walking, so the walk below starts
            // only when there is a target.
            for (int i = 0; i < mGame.mAvatarRatings.getNumHighScores(0); i++)
            {
                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(i, 0);
                if (lRating.mPlayerHasRated == false || (lRating.mLastRatedRevision != lRating.mRevisionIndex))
                {
                    if (lbFound == false)
                    {
                        if (lRating.mDescription != null)
                        {
                            lbFound = true;
                        }
                    }
                }
            }

            if (lbFound == false)
            {
                mGame.mAvatarRatings.mMutex.ReleaseMutex();
                // Avatar not found
                return false;
            }

            int lOldAvatarIndex = mCurrentAvatarListIndex;


            // Walks downward with wrap from one below the current entry, the same order
            // FindMyAvatar uses, so the nearest matching entry below comes first.
            mCurrentAvatarListIndex --;
            if (mCurrentAvatarListIndex < 0)
            {
                mCurrentAvatarListIndex = mGame.mAvatarRatings.getNumHighScores(0) - 1;
            }

            bool lbAvatarFound = false;
            while(lbAvatarFound == false)
            {
                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
                if (lRating != null && lRating.mDescription != null)
                {
                    if (lRating.mPlayerHasRated == false || (lRating.mLastRatedRevision != lRating.mRevisionIndex))
                    {
                        lbAvatarFound = true;
                        break;
                    }
                }
                mCurrentAvatarListIndex --;
                if (mCurrentAvatarListIndex < 0)
                {
                    mCurrentAvatarListIndex = mGame.mAvatarRatings.getNumHighScores(0);
                }
                if (lOldAvatarIndex == mCurrentAvatarListIndex)
                {
                    break;
                }
            }

            // Counts as a scroll, like FindMyAvatar, and the same two-step-or-recentre rule moves
            // the ring below.
            mrDebounce = 0.95f;
            mrBaseSpin = 0;
            if (lbAvatarFound)
            {
                // Scroll if we need to
                if (mCurrentAvatarListIndex - lOldAvatarIndex == 2)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollLeft(false);
                    ScrollLeft(false);
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == 1)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollLeft(false);
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == 0)
                {
                    // Do nont
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == -1)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollRight(false);
                }
                else if (mCurrentAvatarListIndex - lOldAvatarIndex == -2)
                {
                    mCurrentAvatarListIndex = lOldAvatarIndex;
                    ScrollRight(false);
                    ScrollRight(false);
                }
                else
                {
                    RecenterOnAvatar();
                }

                // The top raters hall shows rating counts; every other hall explains why the entry
                // needs rating.
                if (mLastSortMode == eSortMode.sortTopRaters)
                {
                    showRateCountPrompt();
                }
                else
                {
                    showUnratedAvatarPrompt();
                }
            }
          
            mGame.mAvatarRatings.mMutex.ReleaseMutex();

            return lbAvatarFound;

        }

        /// <summary>
        /// Does anything only in the top raters hall. Wording changes for the player's own entry
        /// and for counts of 0, 1 and more, so 1 reads "1 avatar" and 3 reads "3 avatars".
        /// </summary>
        private void showRateCountPrompt()
        {
            AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
            if (lRating != null)
            {
                if (mLastSortMode == eSortMode.sortTopRaters)
                {
                    if (lRating.Name == mPlayerGamerTag)
                    {
                        if (lRating.mNumberPlayerRatings == 0)
                        {
                            mGame.mTooltip.Activate(5, "Hey! You haven't", "rated any avatars yet! What", "are you waiting for? Let's", "rate some avatars!", "", "");
                        }
                        else if (lRating.mNumberPlayerRatings == 1)
                        {
                            mGame.mTooltip.Activate(5, "You've rated a grand", "total of " + lRating.mNumberPlayerRatings.ToString() + " avatar! Thanks!", "Keep up the good work!", "", "", "");
                        }
                        else
                        {
                            mGame.mTooltip.Activate(5, "You've rated a grand", "total of " + lRating.mNumberPlayerRatings.ToString() + " avatars! Thanks!", "Keep up the good work!", "", "", "");
                        }
                    }
                    else
                    {
                        if (lRating.mNumberPlayerRatings == 0)
                        {
                            mGame.mTooltip.Activate(5, lRating.Name + " hasn't", "rated any avatars yet! What", "are they waiting for? We're", "here to rate some avatars!", "", "");
                        }
                        else if (lRating.mNumberPlayerRatings == 1)
                        {
                            mGame.mTooltip.Activate(5, lRating.Name + " has rated", "a total of " + lRating.mNumberPlayerRatings.ToString() + " avatar! Thanks!", "Keep up the good work!", "", "", "");
                        }
                        else
                        {
                            mGame.mTooltip.Activate(5, lRating.Name + " has rated", "a total of " + lRating.mNumberPlayerRatings.ToString() + " avatars! Thanks!", "Keep up the good work!", "", "", "");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether a tooltip was shown, so scroll handlers can hide the old tooltip when
        /// nothing applies. The checks run in order: never rated, then rated an older revision,
        /// then rated the current revision with a stored rating of 0 or more.
        /// </summary>
        private bool showUnratedAvatarPrompt()
        {
            AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
            bool lbShownText = false;
            if (lRating != null)
            {
                if (lRating.mPlayerHasRated == false)
                {
                    if (lRating.Name == mPlayerGamerTag)
                    {
                        mGame.mTooltip.Activate(5, "Look - it's you! Rate an avatar", "and you can then see the total", "number of ratings and the", "average score! Why not try", "rating your own avatar?", "");
                    }
                    else if (lRating.mDescription == null && lRating.mIsFriend)
                    {
                        // The run of spaces in the third line leaves room for the A button icon
                        // placed just below.
                        mGame.mTooltip.Activate(5, "This is one of your friends, but", "they haven't played Rate My", "Avatar yet! Why not press      ", "to send them a message and", "ask them to join in the fun?", "");
                        mGame.mTooltip.mbAButtonVisible = true;
                        // Places the A icon over the gap left in the tooltip text; the offset is
                        // relative to the tooltip.
                        mGame.mTooltip.mAButtonPosition = new Vector2(-60 + 203, 118);
                    }
                    else
                    {
                        mGame.mTooltip.Activate(5, "You haven't rated this avatar", "yet - why not rate them now?", "Rating an avatar will let you", "see their average rating and", "total number of votes!", "");
                    }
                    lbShownText = true;
                }
                else if (lRating.mLastRatedRevision != lRating.mRevisionIndex)
                {
                    if (lRating.Name == mPlayerGamerTag)
                    {
                        mGame.mTooltip.Activate(5, "Oh look! You've changed your", "avatar's appearance since you", "last rated yourself! Why not", "re-rate your new look!", "", "");
                    }
                    else
                    {
                        mGame.mTooltip.Activate(5, "This user has changed their", "avatar's appearance since you", "last rated them! Why not re-rate ", "them and let them know what", "you think!", "");
                    }
                    lbShownText = true;
                }
                else if (lRating.mPlayerHasRated == true)
                {
                    // A negative value means no rating from this player is stored, and then no
                    // tooltip is shown and false is returned.
                    int lnCurrentRating = lRating.GetPlayerRating(mPlayerGamerTag);
                    if (lnCurrentRating >= 0)
                    {
                        // A rating of 1 uses the singular "star"; any other value, including 0,
                        // uses "stars".
                        if (lnCurrentRating == 1)
                        {                            
                            if (lRating.Name == mPlayerGamerTag)
                            {
                                mGame.mTooltip.Activate(5, "You awarded your avatar", lnCurrentRating.ToString() + " star last time! Has your", "opinion changed? Perhaps you", "should re-rate yourself!", "", "");
                            }
                            else
                            {
                                mGame.mTooltip.Activate(5, "You gave " + lRating.Name, lnCurrentRating.ToString() + " star last time! Has your", "opinion changed? Perhaps you", "should re-rate them!", "", "");
                            }
                        }
                        else
                        {                            
                            if (lRating.Name == mPlayerGamerTag)
                            {
                                mGame.mTooltip.Activate(5, "You awarded your avatar", lnCurrentRating.ToString() + " stars last time! Has your", "opinion changed? Perhaps you", "should re-rate yourself!", "", "");
                            }
                            else
                            {
                                mGame.mTooltip.Activate(5, "You gave " + lRating.Name, lnCurrentRating.ToString() + " stars last time! Has your", "opinion changed? Perhaps you", "should re-rate them!", "", "");
                            }
                        }
                        lbShownText = true;
                    }
                }
            }
            return lbShownText;
        }

        // Simple helper - makes sure that the list has the selected avatar in the centre
        private void RecenterOnAvatar()
        {
            // Each neighbour index is wrapped by only one list length, so with 10 entries and
            // current 0 the slots get 8, 9, 0, 1, 2, and with current 9 they get 7, 8, 9, 0, 1.
            int lnListSize = mGame.mAvatarRatings.getNumHighScores(0);

            // Get avatar list indices
            int lnMinus2Avatar = mCurrentAvatarListIndex - 2;
            if (lnMinus2Avatar == -2)
            {
                lnMinus2Avatar = lnListSize - 2;
            }
            else if (lnMinus2Avatar == -1)
            {
                lnMinus2Avatar = lnListSize - 1;
            }

            int lnMinus1Avatar = mCurrentAvatarListIndex - 1;
            if (lnMinus1Avatar == -1)
            {
                lnMinus1Avatar = lnListSize - 1;
            }

            int lnCentreAvatar = mCurrentAvatarListIndex;

            int lnPlus1Avatar = mCurrentAvatarListIndex + 1;
            if (lnPlus1Avatar == lnListSize)
            {
                lnPlus1Avatar = 0;
            }

            int lnPlus2Avatar = mCurrentAvatarListIndex + 2;
            if (lnPlus2Avatar == lnListSize)
            {
                lnPlus2Avatar = 0;
            }
            else if (lnPlus2Avatar == lnListSize + 1)
            {
                lnPlus2Avatar = 1;
            }

            // Writes the five entries into slots 0 to 4 in order and then makes slot 2 the centre,
            // so the ring layout is rebuilt from scratch whatever slot was centred before.
            SetAvatar(lnMinus2Avatar, 0);
            SetAvatar(lnMinus1Avatar, 1);
            SetAvatar(lnCentreAvatar, 2);
            SetAvatar(lnPlus1Avatar, 3);
            SetAvatar(lnPlus2Avatar, 4);

            mCurrentVisualListIndex = 2;
        }

        /// <summary>
        /// Draws only the floating words marked to sit behind the avatars, in a sprite batch of its
        /// own.
        /// </summary>
        public void RenderBehindAvatar()
        {
            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            for (int i = 0; i < maText.Count(); i++)
            {
                if (maText[i].mInFrontOfAvatars == false)
                {
                    maText[i].Render();
                }
            }
            mGame.mSpriteBatch.End();
        }

        /// <summary>
        /// The counterpart pass for words marked to sit in front of the avatars.
        /// </summary>
        public void RenderInFrontOfAvatar()
        {
            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            for (int i = 0; i < maText.Count(); i++)
            {
                if (maText[i].mInFrontOfAvatars)
                {
                    maText[i].Render();
                }
            }
            mGame.mSpriteBatch.End();
        }

        /// <summary>
        /// RenderState runs inside the first batch; the vignette goes in a second batch so it
        /// covers everything RenderState drew.
        /// </summary>
        public void Render(float timeStep)
        {
            // Get all the stuff that is behind the avatars
            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            RenderState(timeStep);
            mGame.mSpriteBatch.End();

            // ** Now - anything we want in front of the avatar renders go here ** //
		    mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            {
                if (mGame.mRenderObjects.mVignette != null)
                {
                    // Float colour components, so the vignette is drawn with alpha
                    // mrVignetteAlpha, which UpdateState keeps between 0 and 1.
                    Color lVignetteColour = new Color(1, 1, 1, mrVignetteAlpha);

                    // Stretched over a fixed 1280x720 rectangle, the same screen size used by the
                    // other full-screen draws.
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mVignette, new Rectangle(0, 0, 1280, 720), lVignetteColour);
                }
            }

            mGame.mSpriteBatch.End();
        }

        /// <summary>
        /// Adds one generated entry with a random avatar description to the ratings list.
        /// </summary>
        private void createRandomAvatar()
        {
            // Wait until we have our first list
            if (mGame.mAvatarRatings.getNumHighScores(0) == 0)
            {
                // Does nothing until the first list has arrived, so generation waits for the load.
                return;
            }

            AvatarDescription desc = AvatarDescription.CreateRandom();

            // Get our gamer tag (XBOX is a test description)
            string lGamerTag = "XBOX";
            if (Gamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == mnPlayerIndex)
                    {
                        lGamerTag = gamer.Gamertag;
                    }
                }
            }

            // Add the random avatar
            string lName = maNamePrefix[mGame.mRand.Next(0, maNamePrefix.Count)];
            if (mGame.mRand.Next(0, 10) == 0)
            {
                lName += "_";
            }
            lName += maNameMiddle[mGame.mRand.Next(0, maNameMiddle.Count)];
            if (mGame.mRand.Next(0, 10) == 0)
            {
                lName += "_";
            }
            lName += maFinal[mGame.mRand.Next(0, maFinal.Count)];
            mGame.mAvatarRatings.AddHighScore(lName, mRandomAvatarsCreated, 0, desc.Description, true);
            // Counted after the add, so the first generated entry gets 0 as its second argument
            // and the counter then reads 1.
            mRandomAvatarsCreated ++;
        }

        /// <summary>
        /// Asks the active player's controller to confirm quitting.
        /// </summary>
        public void PromptQuitConfirm()
        {
            ConfirmQuit(mnPlayerIndex);
        }

        /// <summary>
        /// Opens a Yes/No box for the given controller; the result is stored in mQuitGameResult,
        /// which handleQuitRequest reads when the box closes.
        /// </summary>
        public void ConfirmQuit(PlayerIndex index)
        {
            AsyncCallback callback = new AsyncCallback( handleQuitRequest );
            Object lState = new Object();
            mQuitGameResult = Guide.BeginShowMessageBox( index, 
                        "Quit Game", "Are you sure you want to quit?",
                        new string[] { "Yes", "No" }, 0,
                        MessageBoxIcon.Alert, 
                        callback, lState );
        }

        /// <summary>
        /// Per-frame state logic: vignette, zoom and FOV, logo fade, list growth and sign-out
        /// checks, Guide prompts and purchase flows, then the handler for the current state.
        /// </summary>
        private void UpdateState(float lrStep, GameTime lGameTime)
        {
            // The right trigger drives the zoom; RatingAvatar and PressStart force it to full
            // below.
            float lrTriggerPull = GamePad.GetState(mnPlayerIndex).Triggers.Right;

            // Vignette: off in None, rising by the step to 1 in PressStart and Loading, then
            // falling by a fifth of the step but never below 0.95. From 1.0 with a step of 1/60 it
            // reaches 0.95 after 15 frames.
            if (meState == eState.None)
            {
                mrVignetteAlpha = 0;
            }
            else if (meState == eState.PressStart || meState == eState.Loading)
            {
                mrVignetteAlpha += lrStep;
                if (mrVignetteAlpha > 1.0f)
                {
                    mrVignetteAlpha = 1.0f;
                }
            }
            else
            {
                mrVignetteAlpha -= lrStep / 5;
                if (mrVignetteAlpha < 0.95f)
                {
                    mrVignetteAlpha = 0.95f;
                }
            }

            if (meState == eState.RatingAvatar)
            {
                lrTriggerPull = 1;
            }
            if (meState == eState.PressStart)
            {
                lrTriggerPull = 1;
            }

            // Eases mrZoom toward trigger * 20 by a tenth of the gap per frame, or a hundredth
            // while loading. From 0 toward 20 the first frame gives 2, the next 3.8.
            float lrZoomStep = 10;
            if (meState == eState.Loading)
            {
                lrZoomStep = 100;
            }
            mrZoom -= (mrZoom - (lrTriggerPull * 20)) / lrZoomStep;

            // Field of view falls from 45 at no zoom to 45 - 20 * 1.25 = 20 at full zoom.
            mRenderProperties.mFov = 45 - mrZoom * 1.25f;

            if (meState == eState.PressStart)
            {
                mLogoFadeInTimer += lrStep;
            }
            else
            {
                mLogoFadeInTimer -= lrStep;
            }
            // Keeps the logo timer between 0 and mLogoFadeInMaxTime.
            if (mLogoFadeInTimer > mLogoFadeInMaxTime)
            {
                mLogoFadeInTimer = mLogoFadeInMaxTime;
            }
            if (mLogoFadeInTimer < 0)
            {
                mLogoFadeInTimer = 0;
            }

            if (meState != eState.None)
            {
                // List growth and sign-out are only checked once browsing has begun, after the
                // loading stages have built the ring.
                if (meState != eState.PressStart && meState != eState.Loading)
                {
                    if (mGame.mAvatarRatings.mListHasGrown == true)
                    {
                        // Some avatar ratings have downloaded!
                        mGame.mAvatarRatings.mListHasGrown = false;
                        // Recentres only when the centre is within 3 entries of either end of the
                        // list, where new entries can change which entries the wrap-around
                        // neighbours should be. In the middle of a long list the ring is left
                        // alone.
                        if (mCurrentAvatarListIndex < 3 || mGame.mAvatarRatings.getNumHighScores(0) - mCurrentAvatarListIndex < 3)
                        {
                            RecenterOnAvatar();
                        }
                    }

                    // Runs every frame outside None, PressStart and Loading, so a sign-out during
                    // browsing, the intro or rating returns to press start.
                    CheckForSignOut();
                }
            }

            // Check for a Xbox Guide button press!
            if (meState != eState.None)
            {
                if (meState != eState.Loading)
                {
                    // Check for Xbox guide prompting
                    PlayerIndex lPlayerIndex = mnPlayerIndex;
                    bool lbPromptQuit = false;

                    // If we are at the XNA start screen, then check for any controller pressing the all-important start button
                    if (meState == eState.PressStart)
                    {
                        // On the press-start screen any pending recommendation step is dropped, so
                        // nothing queued by a previous player opens later.
                        mPromptFriendRecommendation = false;
                        mPromptSpecificFriendRecommendation = false;
                        mShowFriendRecommendation = false;
                        // Polls all four controllers; if several press the Guide button in one
                        // frame, the last one polled receives the quit box.
                        for (int i = 0; i < 4; i ++)
                        {
                            if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.GUIDE, i))
                            {
                                lbPromptQuit = true;
                                lPlayerIndex = (PlayerIndex)i;                        
                            }
                        }
                    }
                    else if (  mPromptFriendRecommendation )
                    {
                        if ( !Guide.IsVisible )
                        {
                            // When the Guide closes and the game is no longer a trial, the
                            // purchase went through and the thank-you box opens; if it is still a
                            // trial the flag is simply dropped.
                            if ( !Guide.IsTrialMode )
                            {
                                AsyncCallback callback = new AsyncCallback( promptFriendRecommendationCallback );
                                Object lTempObject =  new Object();
                                IAsyncResult result = Guide.BeginShowMessageBox(  mnPlayerIndex, 
                                    "Thank you!",
                                    "Thank you for purchasing Rate My Avatar - we really appreciate your support! The more people that use the service, the better the experience for everybody! Please take the time to recommend us to your friends!",
                                    new string[] { "OK" },
                                    0,
                                    MessageBoxIcon.None,
                                    callback,
                                    lTempObject );

                                // Cleared at once so the box opens only once; the callback sets
                                // the next flag in the chain.
                                mPromptFriendRecommendation = false;
                            }
                            else
                            {
                                mPromptFriendRecommendation = false;                                
                            }
                        }
                    }
                    else if ( mShowFriendRecommendation )
                    {
                        // Waits for the Guide to close before opening the compose screen, and
                        // clears the flag so it opens once.
                        if ( !Guide.IsVisible )
                        {
                            composeFriendRecommendation();
                            mShowFriendRecommendation = false;
                        }
                    }
                    else if ( mPromptSpecificFriendRecommendation )
                    {
                        if ( !Guide.IsVisible )
                        {
                            composeSpecificFriendRecommendation();
                            mPromptSpecificFriendRecommendation = false;
                        }
                    }

                    // A Guide press on the press-start screen takes priority over the trial
                    // purchase path.
                    if (lbPromptQuit)
                    {
                        ConfirmQuit(lPlayerIndex);
                    }
                    else if (Guide.IsTrialMode)
                    {
                        // In trial mode, a Guide press while browsing with the menu hidden opens
                        // the marketplace for the active player, but only if that profile is
                        // signed in to Live.
                        if (meState == eState.SelectingAvatarToRate)
                        {
                            if (mGame.mMenu.mEnabled == false)
                            {
                                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.GUIDE, (int)mnPlayerIndex))
                                {
                                    bool lbSignedIn = false;
                                    for (int i = 0; i < Gamer.SignedInGamers.Count; i ++)
                                    {
                                        if (Gamer.SignedInGamers[i].PlayerIndex == mnPlayerIndex)
                                        {
                                            if (Gamer.SignedInGamers[i].IsSignedInToLive)
                                            {
                                                Guide.ShowMarketplace(mnPlayerIndex);
                                                lbSignedIn = true;
                                                // Starts the recommendation chain, which continues
                                                // once the Guide closes and the trial has ended.
                                                mPromptFriendRecommendation = true;
                                            }
                                        }
                                    }

                                    // No Live-signed-in profile is on the controller, so an error
                                    // box is shown instead.
                                    if (lbSignedIn == false)
                                    {
                                        Object lTemp = new Object();
                                        IAsyncResult result = Guide.BeginShowMessageBox(mnPlayerIndex,
                                            "Oops!",
                                            "Sorry - the game cannot be purchased using this account! Please ensure you are signed in using an Xbox Live enabled gamertag, and are currently connected to Xbox Live",
                                            new string[] { "OK" },
                                            0,
                                            MessageBoxIcon.Error,
                                            null,
                                            lTemp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Cancel our friend request
            else if ( mPromptFriendRecommendation )
            {
                // Outside the Guide handling, in None, a pending recommendation is cancelled.
                mPromptFriendRecommendation = false;
            }
            switch (meState)
            {
                default:
                    break;

                case eState.Credits:
                    // A or B leaves the credits through a one-unit fade, then calls exitCredits.
                    if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, (int)mnPlayerIndex) ||
                        mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_B, (int)mnPlayerIndex))
                    {
                        mGame.mMenu.FadeToBlack(1, mGame.exitCredits);
                        break;
                    }
                break;

                case eState.PressStart:
                    DoStartState(lrStep);
                break;

                case eState.Loading:
                    DoLoadingState(lrStep);
                break;

                case eState.Intro:
                    DoIntroState(lrStep);
                break;

                case eState.SelectingAvatarToRate:
                    DoSelectingState(lrStep);
                break;

                case eState.RatingAvatar:
                    DoRatingState(lrStep);
                break;
            }
        }

        /// <summary>
        /// Handles the rating screen: B cancels and A records the vote. The camera and star widget
        /// update every frame, including the frame the vote is confirmed.
        /// </summary>
        private void DoRatingState(float lrStep)
        {
            if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_B, (int)mnPlayerIndex))
            {
                // Cancel
                mGame.mRenderObjects.mRatingCancel.Play(0.5f, 0, 0);
                // Deactivate(true) on cancel and Deactivate(false) on confirm close the star
                // widget in two different ways.
                mGame.mTooltip.Deactivate();
                meState = eState.SelectingAvatarToRate;
                mGame.mStarRating.Deactivate(true);
                mGame.mConfirmRatingButton.mActive = false;
                mGame.mCancelRatingButton.mActive = false;
            }
            else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, (int)mnPlayerIndex))
            {
                // Register the vote
                mGame.mRenderObjects.mStarSelect[mGame.mStarRating.mCurrentRating].Play(1, 0, 0);

                // player gamertag
                string lPlayerGamerTag = "XBOX";
                // Uses the gamertag of the profile on mnPlayerIndex, or "XBOX" if none matches;
                // this name is recorded as the rater.
                if (Gamer.SignedInGamers.Count > 0)
                {
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                    {
                        if (gamer.PlayerIndex == mnPlayerIndex)
                        {
                            lPlayerGamerTag = gamer.Gamertag;
                        }
                    }
                }

                // The list is read and written under the mutex until the save has been requested.
                mGame.mAvatarRatings.mMutex.WaitOne();

                // mLastSortMode is held at sortAlphabetically while the entry is looked up and the
                // first-rating count is raised, then put back before the vote is recorded.
                eSortMode lLastSortMode = mLastSortMode;

                mLastSortMode = eSortMode.sortAlphabetically;

                // Get the rating we just viewed
                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);

                // Only the first vote on an entry raises the rater's count; re-rating a changed
                // avatar does not.
                if (lRating.mPlayerHasRated == false)
                {
                    // If this is the first time we've rated this avatar, then increment the number of people that this Avatar is rating
                    for (int i = 0; i < mGame.mAvatarRatings.getNumHighScores(0); i++)
                    {
                        // The count goes on the entry named mPlayerGamerTag, the player's own
                        // entry, which the top raters prompts read.
                        if (mGame.mAvatarRatings.getHighScore(i, 0).Name == mPlayerGamerTag)
                        {
                            // If this is us, then increase the number of avatars we're rating
                            mGame.mAvatarRatings.getHighScore(i, 0).mNumberPlayerRatings = mGame.mAvatarRatings.getHighScore(i, 0).mNumberPlayerRatings + 1;
                        }
                    }
                }

                mLastSortMode= lLastSortMode;

                // Rate it!
                lRating.LocalRateAvatar(lPlayerGamerTag, mGame.mStarRating.mCurrentRating, true, -1);

                // Now online rate it
                mGame.mAvatarRatings.requestSave();

                mGame.mAvatarRatings.mMutex.ReleaseMutex();

                // put him into his next animation
                int lActionAnimationToPlay = 0;
                // Maps the star value to a reaction animation: 5 or more to 10, 4 to 8, 3 to 24, 2
                // to 29, 1 to 25 and 0 to 28. Below 0 the first choice, 0, stays.
                if (mGame.mStarRating.mCurrentRating >= 5)
                {
                    lActionAnimationToPlay = 10;
                }
                else if (mGame.mStarRating.mCurrentRating >= 4)
                {
                    lActionAnimationToPlay = 8;
                }
                else if (mGame.mStarRating.mCurrentRating >= 3)
                {
                    lActionAnimationToPlay = 24;
                }
                else if (mGame.mStarRating.mCurrentRating >= 2)
                {
                    lActionAnimationToPlay = 29;
                }
                else if (mGame.mStarRating.mCurrentRating >= 1)
                {
                    lActionAnimationToPlay = 25;
                }
                else if (mGame.mStarRating.mCurrentRating >= 0)
                {
                    lActionAnimationToPlay = 28;
                }
                // The clip is rewound before playing, so repeated votes start the reaction from
                // the beginning.
                mGame.mAvatarData.avatarAnimations[lActionAnimationToPlay].CurrentPosition = TimeSpan.Zero;

                // Plays on the container in the centre slot, which shows the entry just rated.
                mGame.mAvatars[mCurrentVisualListIndex].PlayAnimationOnce(lActionAnimationToPlay);

                meState = eState.SelectingAvatarToRate;
                mGame.mStarRating.Deactivate(false);
                mGame.mConfirmRatingButton.mActive = false;
                mGame.mCancelRatingButton.mActive = false;

                // Activate our tooltip
                string lstrRatedPlayer = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0).Name;
                // The tooltip wording differs for a self-rating and uses "star" only for a rating
                // of exactly 1.
                if(lstrRatedPlayer == mPlayerGamerTag)
                {
                    if(mGame.mStarRating.mCurrentRating == 1)
                    {
                        mGame.mTooltip.Activate(5, "Hey - thanks for rating!", "You gave yourself " + mGame.mStarRating.mCurrentRating.ToString(), "star - are you sure that's right?!", "Let's rate some more avatars!", "", "");
                    }
                    else
                    {
                        mGame.mTooltip.Activate(5, "Hey - thanks for rating!", "You gave yourself "+ mGame.mStarRating.mCurrentRating.ToString(), "stars - seems about right!", "Let's rate some more avatars!", "", "");
                    }
                }
                else
                {
                    if(mGame.mStarRating.mCurrentRating == 1)
                    {
                        mGame.mTooltip.Activate(5, "Hey - thanks for rating!", "You gave " + lstrRatedPlayer, mGame.mStarRating.mCurrentRating.ToString() + " star - we'll let them know!", "Let's rate some more avatars!", "", "");
                    }    
                    else
                    {
                        mGame.mTooltip.Activate(5, "Hey - thanks for rating!", "You gave " + lstrRatedPlayer, mGame.mStarRating.mCurrentRating.ToString() + " stars - we'll let them know!", "Let's rate some more avatars!", "", "");
                    }
                }
            }

            UpdateCameraAndAvatars(lrStep);

            mGame.mStarRating.Update(lrStep);
        }

        /// <summary>
        /// Runs as the callback of the fade started by B. It sorts the list into the next hall,
        /// then rebuilds the ring at list entry 0 and snaps the camera there.
        /// </summary>
        private void moveToNextSortType()
        {
            // With fewer than 5 friends the friends hall is replaced by the alphabetical one, and
            // the cycle continues from there.
            if (mCurrentSortMode == eSortMode.sortFriends)
            {
                if (mTotalFriends < 5)
                {
                    mCurrentSortMode = eSortMode.sortAlphabetically;
                }
            }

            // Requests the sort, then spins until the ratings object clears mRequestSortList; the
            // calling thread is busy for the whole sort.
            mGame.mAvatarRatings.RequestSortList(true);
            // Wait until the list has been sorted
            do
            {
            } while (mGame.mAvatarRatings.mRequestSortList);

            // The mode just applied becomes the hall on screen and the next one is queued. The
            // cycle runs high-to-low, low-to-high, top raters, friends, alphabetical, then back to
            // high-to-low.
            mLastSortMode = mCurrentSortMode;
            mCurrentSortMode = mCurrentSortMode + 1;
            if (mCurrentSortMode == eSortMode.sortTypeMax)
            {
                mCurrentSortMode = eSortMode.sortHighToLow;
            }

            // Reset our avatar set back to the start
            SetAvatar(mGame.mAvatarRatings.getNumHighScores(0) - 2, 0);
            SetAvatar(mGame.mAvatarRatings.getNumHighScores(0) - 1, 1);

            SetAvatar(0, 2);
            SetAvatar(1, 3);
            SetAvatar(2, 4);

            mCurrentAvatarListIndex = 0;
            mCurrentVisualListIndex = 2;

            // Fast-forward the sparkles
            mGame.mParticleSystem.reset();
            // A large step of 10 fast-forwards the avatars and camera so the new hall appears
            // settled after the fade.
            UpdateCameraAndAvatars(10); 

            // Snaps the view to the new camera at once instead of easing toward it.
            mGame.mRenderProperties.UpdateViewAndProjectionWithoutLerp();

            // The welcome tooltip names the hall now shown; the final else covers the low-to-high
            // hall.
            if (mLastSortMode == eSortMode.sortHighToLow)
            {
                mGame.mTooltip.Activate(5, "Welcome to the Hall of Fame!", "Only the most stylish", "avatars are shown here. Do", "you have what it takes to", "be one of them?", "");

            }
            else if (mLastSortMode == eSortMode.sortAlphabetically)
            {
                mGame.mTooltip.Activate(5, "This is the Global Ratings Hall!", "One day every avatar in the", "world could be here! So many", "to rate...so little time!", "", "");
            }
            else if (mLastSortMode == eSortMode.sortTopRaters)
            {
                mGame.mTooltip.Activate(5, "This is the Top Raters Hall!", "These users have rated the", "most avatars! Thanks guys -", "you're helping to keep", "the community active!", "");
            }
            else if (mLastSortMode == eSortMode.sortFriends)
            {
                mGame.mTooltip.Activate(5, "This is the Friends Hall!", "If your friends have played", "Rate My Avatar then they will", "appear here! You can also send", "messages to them to ask them", "to join in the fun!");
            }
            else 
            {
			    mGame.mTooltip.Activate(5, "Welcome to the Hall of Shame!", "Here are the lowest rated", "avatars in the world! Let's", "hope you're not one of them!", "", "");
            }
        }

        /// <summary>
        /// Advances the cursor first, so after mNextStandIndex is set to 0 the next call returns 1.
        /// Cursor values 0 to 7 return the same number, 8 returns 21 and 9 returns 23.
        /// </summary>
        private int getNextStandAnimationIndex()
        {
            mNextStandIndex++;
            if (mNextStandIndex > 9)
            {
                mNextStandIndex = 0;
            }

            switch(mNextStandIndex)
            {
                default:
                break;

                case 0:
                return 0;

                case 1:
                return 1;

                case 2:
                return 2;

                case 3:
                return 3;

                case 4:
                return 4;

                case 5:
                return 5;

                case 6:
                return 6;

                case 7:
                return 7;

                case 8:
                return 21;
                
                case 9:
                return 23;
            }

            return 0;
        }

	/// <summary>
	/// The browsing screen: the menu toggle, the button bar, X to find the next unrated entry, B to
	/// change hall, Back to find the player, left and right to scroll, and A to rate or to message
	/// an unplayed friend.
	/// </summary>
	private void DoSelectingState(float lrStep)
	{
        UpdateCameraAndAvatars(lrStep);

        mGame.mStarRating.Update(lrStep);

        bool lbHasScrolled = false;

        // Start toggles the menu; opening it hides the tooltip, every button and the stars, and
        // the block below stops re-enabling them while the menu is open.
        if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_START, (int)mnPlayerIndex))
        {
            // Toggle the menu
            if (mGame.mMenu.mEnabled)
            {
                mGame.mMenu.enable(false);
                mGame.mRenderObjects.mMenuOff.Play(0.5f, 0, 0);
            }
            else
            {
                mGame.mMenu.enable(true);
                mGame.mRenderObjects.mMenuOn.Play(0.5f, 0, 0);
                mGame.mTooltip.Deactivate();

                mGame.mBeginRatingButton.mActive = false;
                mGame.mPromptJoinButton.mActive = false;
                mGame.mNextUnratedButton.mActive = false;
                mGame.mFindMeButton.mActive = false;
                mGame.mSortListButton.mActive = false;
                mGame.mZoomButton.mActive = false;
                mGame.mOptionsButton.mActive = false;
                mGame.mPurchaseGameButton.mActive = false;
                mGame.mExamineButton.mActive = false;
                mGame.mStarRating.mVisible = false;

                
            }
        }

        if (mGame.mMenu.mEnabled == false)
        {
            // Every frame while the menu is closed and no fade is running, the button bar is set
            // to match the centred entry.
            if (mGame.mMenu.mFadingToBlack == false)
            {
                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
                // A friend with no avatar data shows the join prompt button in place of the rating
                // button.
                if (lRating != null && lRating.mIsFriend && lRating.mDescription == null)
                {
                    mGame.mBeginRatingButton.mActive = false;
                    mGame.mPromptJoinButton.mActive = true;
                }
                else
                {
                    mGame.mBeginRatingButton.mActive = true;
                    mGame.mPromptJoinButton.mActive = false;
                }
                mGame.mNextUnratedButton.mActive = true;
                mGame.mFindMeButton.mActive = true;
                mGame.mSortListButton.mActive = true;
                mGame.mZoomButton.mActive = true;
                mGame.mOptionsButton.mActive = true;       
                // The purchase button appears only in trial mode.
                if (Guide.IsTrialMode)
                {
                    mGame.mPurchaseGameButton.mActive = true;
                }
                else
                {
                    mGame.mPurchaseGameButton.mActive = false;
                }
                mGame.mExamineButton.mActive = true;
                mGame.mStarRating.mVisible = true;
            }

            if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_X, (int)mnPlayerIndex))
            {
                if (FindNextUnratedAvatar() == false)
                {
                    // We couldn't find it!
                    mGame.mRenderObjects.mSelectFail.Play(0.5f, 0, 0);
                    // Failure tooltips depend on the hall: the high-to-low, low-to-high and top
                    // raters halls suggest switching halls with the B icon, while the other halls
                    // say everything has been rated.
                    if (mLastSortMode == eSortMode.sortLowToHigh)
                    {
                        mGame.mTooltip.Activate(5, "You've rated all the avatars", "in the Hall of Shame! Why not", "return to the Global Ratings Hall", "and find some more to rate?", "press      to cycle through", "the different rating halls!");
                        // Places the B icon over the gap in the fifth tooltip line.
                        mGame.mTooltip.mbBButtonVisible = true;
                        mGame.mTooltip.mBButtonPosition = new Vector2(-60, 198);
                    }
                    else if (mLastSortMode == eSortMode.sortHighToLow)
                    {
                        mGame.mTooltip.Activate(5, "You've rated all the avatars", "in the Hall of Fame! Why not", "return to the Global Ratings Hall", "and find some more to rate?", "press      to cycle through", "the different rating halls!");
                        mGame.mTooltip.mbBButtonVisible = true;
                        mGame.mTooltip.mBButtonPosition = new Vector2(-60, 198);
                    }
                    else if (mLastSortMode == eSortMode.sortTopRaters)
                    {
                        mGame.mTooltip.Activate(5, "You've rated all the avatars", "in the Top Raters Hall! Why not", "return to the Global Ratings Hall", "and find some more to rate?", "press      to cycle through", "the different rating halls!");
                        mGame.mTooltip.mbBButtonVisible = true;
                        mGame.mTooltip.mBButtonPosition = new Vector2(-60, 198);
                    }
                    else
                    {
                        mGame.mTooltip.Activate(5, "You've rated all the avatars!", "But don't worry - more are", "added every day! Make sure", "you check back again soon!", "", "");
                    }  
                }
                else
                {
                    mGame.mRenderObjects.mMenuFind.Play(0.7f, 0, 0);
                }
                mGame.mNextUnratedButton.mbSelected = true;
                lbHasScrolled = true;
            }
            else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_B, (int)mnPlayerIndex))
            {
                // A new hall change is refused while a sort is still pending, so changes cannot
                // pile up.
                if (mGame.mAvatarRatings.mRequestSortList == false)
                {
                    // Switch to the next area
                    if (mGame.mMenu.mFadingToBlack == false)
                    {
                        // The sound plays only when no fade is running, but FadeToBlack is called
                        // either way and moveToNextSortType runs as its callback.
                        mGame.mRenderObjects.mMenuChangeArea.Play(0.2f, 0.05f + (float)mGame.mRand.NextDouble() * 0.05f, 0);
                    }
                    mGame.mMenu.FadeToBlack(0.5f, moveToNextSortType);
                }
            }
            else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_BACK, (int)mnPlayerIndex))
            {
                if (FindMyAvatar() == false)
                {
                    // We couldn't find it!
                    mGame.mRenderObjects.mSelectFail.Play(0.5f, 0, 0);
                    // Failure tooltips for not finding the player depend on the hall; the other
                    // halls show none.
                    if (mLastSortMode == eSortMode.sortLowToHigh)
                    {
                        mGame.mTooltip.Activate(5, "Phew - we couldn't find your", "avatar in the Hall of Shame!", "Return to the Global Ratings Hall", "if you want to see yourself -", "press      to cycle through", "the different rating halls!");
                        mGame.mTooltip.mbBButtonVisible = true;
                        mGame.mTooltip.mBButtonPosition = new Vector2(-60, 198);
                    }
                    else if (mLastSortMode == eSortMode.sortTopRaters)
                    {
                        mGame.mTooltip.Activate(5, "Sorry - we couldn't find your", "avatar in the Top Raters Hall!", "Try rating some more avatars", "to earn a place as a top rater!", "", "");
                    }
                    else if (mLastSortMode == eSortMode.sortHighToLow)
                    {
                        mGame.mTooltip.Activate(5, "Sorry - we couldn't find your", "avatar in the Hall of Fame!", "Return to the Global Ratings Hall", "if you want to see yourself -", "press      to cycle through", "the different rating halls!");
                        mGame.mTooltip.mbBButtonVisible = true;
                        mGame.mTooltip.mBButtonPosition = new Vector2(-60, 198);
                    }
                }
                else
                {
                    mGame.mRenderObjects.mMenuFind.Play(0.7f, 0, 0);
                }
                mGame.mFindMeButton.mbSelected = true;
                lbHasScrolled = true;
            }
            else if (mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mnPlayerIndex, 0.5f) ||
                    mGame.mInputController.wasAnalogInputHeld(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mnPlayerIndex, 0.5f) ||
                    mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)mnPlayerIndex) ||
                    mGame.mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)mnPlayerIndex, 0.3f))
            {
                // Nothing happens until the cooldown has gone below zero; the counting down is
                // done by Update.
                if (mrDebounce < 0)
                {
                    // Held while scrolling and while the tooltip reads the new centre entry, so
                    // the list cannot change in between.
                    mGame.mAvatarRatings.mMutex.WaitOne();

					ScrollRight(true);
                    // Display rating text
                    if (mLastSortMode == eSortMode.sortTopRaters)
                    {
                        showRateCountPrompt();
                    }
                    else if (showUnratedAvatarPrompt() == false)
                    {
                        mGame.mTooltip.Deactivate();
                    }
                    

                    mGame.mAvatarRatings.mMutex.ReleaseMutex();
                    // Each scroll restarts the cooldown at 0.95 and zeroes the spin.
                    mrDebounce = 0.95f;
                    lbHasScrolled = true;
                    mrBaseSpin = 0;
                }         
            }
            else if (mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mnPlayerIndex, -0.5f) ||
                    mGame.mInputController.wasAnalogInputHeld(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mnPlayerIndex, -0.5f) ||
                    mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)mnPlayerIndex) ||
                    mGame.mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)mnPlayerIndex, 0.3f) )
            {
                // Stick left or D-pad left calls ScrollLeft, which moves to the next list entry,
                // under the same cooldown and mutex rules.
                if (mrDebounce < 0)
                {
                    mGame.mAvatarRatings.mMutex.WaitOne();

					ScrollLeft(true);

                    // As scrolling right, the mutex is held while the tooltip reads the list.
                    // Display rating text
                    if (mLastSortMode == eSortMode.sortTopRaters)
                    {
                        showRateCountPrompt();
                    }
                    else if (showUnratedAvatarPrompt() == false)
                    {
                        mGame.mTooltip.Deactivate();
                    }

                    mGame.mAvatarRatings.mMutex.ReleaseMutex();
					

                    mrDebounce = 0.95f;
                    lbHasScrolled = true;
                    mrBaseSpin = 0;
                }
            }
            else
            {
                // With no direction held, a positive cooldown is cut to a quarter each frame, so
                // after a release the next tap comes quickly: 0.95 becomes about 0.24 after one
                // frame.
                mrDebounce *= 0.25f;
            }

            if (lbHasScrolled == false)
            {
                // Friction stuff
                if (mGame.mInputController.wasAnalogInputHeld(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mnPlayerIndex, 0.9f) ||
                    mGame.mInputController.wasAnalogInputHeld(XNAInputController.XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X, (int)mnPlayerIndex, -0.9f) ||
                    mGame.mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)mnPlayerIndex, 0.3f) ||
                    mGame.mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)mnPlayerIndex, 0.3f))
                {
                    // A hard hold shortens the wait by a quarter each frame. With a step of 1/60,
                    // subtracting the step and then multiplying by 0.75 takes 0.95 below zero in
                    // about 11 frames, against about 57 frames from the step alone.
                    mrDebounce *= 0.75f;
                }
            }

            if (lbHasScrolled)
            {
                // Get the currently selected avatar to render
                for (int i = 0; i < mGame.mAvatars.Count(); i ++)
                {
                    // After any scroll or find every container is marked to render again.
                    mGame.mAvatars[i].mbShouldRender = true;
                }
            }

            if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, (int)mnPlayerIndex))
            {
                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);

                // If this is a friend, that has an avatar. then offer to prompt to ask them to play the game
                if (lRating.mPlayerHasRated == false && lRating.mIsFriend && lRating.mDescription == null)
                {
                    mPromptSpecificFriendRecommendation = true;
                    mPromptSpecificFriendRecommendationName = lRating.Name;
                }
                else
                {
                    // Rating
			        mGame.mRenderObjects.mMenuSelect.Play(0.5f, 0.0f, 0);
			        meState = eState.RatingAvatar;
			        mGame.mStarRating.Activate();

                    if (lRating.Name != mPlayerGamerTag)
                    {
			            // The fifth tooltip line leaves a gap for the A icon placed below, and the
			            // wording differs when the centred entry is the player's own.
			            mGame.mTooltip.Activate(5, "This is " + lRating.Name, "What do you think? Try to be", "fair! Use the left analog stick", "to change your rating, then", "press      to confirm!", "");
                    }
                    else
                    {
			            mGame.mTooltip.Activate(5, "Check you out! Don't be shy -", "what do you think of yourself?", "Use the left analog stick to ", "change your rating, then", "press      to confirm!", "");
                    }

                    mGame.mTooltip.mbAButtonVisible = true;
                    mGame.mTooltip.mAButtonPosition = new Vector2(-60 + 30, 198);


                    // Get our gamertag
                    string lGamertagString = "";
                    if (Gamer.SignedInGamers.Count > 0)
                    {
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            if (gamer.PlayerIndex == mnPlayerIndex)
                            {
                                lGamertagString = gamer.Gamertag;
                            }
                        }
                    }

                    // The star widget starts at this player's earlier rating; a negative value,
                    // meaning no earlier rating, starts it at 0.
                    mGame.mStarRating.mCurrentRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0).GetPlayerRating(lGamertagString);
                    mGame.mStarRating.mCurrentFraction = 0;
			        if(mGame.mStarRating.mCurrentRating < 0)
			        {
				        mGame.mStarRating.mCurrentRating = 0;
			        }

			        mGame.mConfirmRatingButton.mActive = true;
			        mGame.mCancelRatingButton.mActive = true;

			        // Animation 23 plays on the centred avatar while it is being rated.
			        mGame.mAvatars[mCurrentVisualListIndex].SetAnimation(23);

			        // The whole button bar except confirm and cancel is hidden while rating.
			        mGame.mBeginRatingButton.mActive = false;
                    mGame.mPromptJoinButton.mActive = false;
			        mGame.mNextUnratedButton.mActive = false;
			        mGame.mFindMeButton.mActive = false;
			        mGame.mSortListButton.mActive = false;
			        mGame.mZoomButton.mActive = false;
			        mGame.mOptionsButton.mActive = false;
                    mGame.mPurchaseGameButton.mActive = false;
                }
            }

            mGame.mStarRating.Update(lrStep);
        }
    }



        /// <summary>
        /// Moves the ring one entry forward in the list and one slot forward in the ring. The slot
        /// that leaves the far side is reused two slots ahead of the new centre and loaded with
        /// entry index + 2.
        /// </summary>
        private void ScrollLeft(bool lbMakeNoise)
        {
            // The avatar leaving the centre goes back to a stand animation.
            mGame.mAvatars[mCurrentVisualListIndex].SetAnimation(getNextStandAnimationIndex());
			if(lbMakeNoise)
			{
				mGame.mRenderObjects.mMenuMoveL.Play(0.2f,  0.0f + (float)mGame.mRand.NextDouble() * 0.05f, 0);
			}


            mCurrentAvatarListIndex ++;
            if (mCurrentAvatarListIndex >= mGame.mAvatarRatings.getNumHighScores(0))
            {
                mCurrentAvatarListIndex = 0;
            }

            mCurrentVisualListIndex ++;
            if (mCurrentVisualListIndex > 4)
            {
                mCurrentVisualListIndex = 0;
            }

            // With 10 entries and current 9, the index wraps to 0, the new far entry is 2, and
            // with visual slot 4 the centre wraps to 0 and slot 2 is refilled.
            int lNewAvatar = mCurrentAvatarListIndex + 2;
            int lNumAvatars = mGame.mAvatarRatings.getNumHighScores(0);
            if (lNewAvatar >= lNumAvatars)
            {
                lNewAvatar -= lNumAvatars;
            }

            // Slot arithmetic is mod 5: centre + 2 past slot 4 subtracts 5, so centre 4 refills
            // slot 1.
            int lNewVisualAvatar = mCurrentVisualListIndex + 2;
            if (lNewVisualAvatar > 4)
            {
                lNewVisualAvatar -= 5;
            }

            SetAvatar(lNewAvatar, lNewVisualAvatar);

            // The arriving avatar plays animation 22 or 9 in turn, and the flag records which one
            // played last.
            if (mLastGreetingWasWave)
            {
                mLastGreetingWasWave = false;
                mGame.mAvatars[mCurrentVisualListIndex].ResetAnimation(22);
                mGame.mAvatars[mCurrentVisualListIndex].PlayAnimationOnce(22);
            }
            else
            {
                mLastGreetingWasWave = true;
                mGame.mAvatars[mCurrentVisualListIndex].ResetAnimation(9);
                mGame.mAvatars[mCurrentVisualListIndex].PlayAnimationOnce(9);
            }
        }

        /// <summary>
        /// Mirror of ScrollLeft: the list index and the centre slot both step back, and the slot
        /// two below the new centre is loaded with entry index - 2.
        /// </summary>
        private void ScrollRight(bool lbMakeNoise)
        {
            mGame.mAvatars[mCurrentVisualListIndex].SetAnimation(getNextStandAnimationIndex());
			if(lbMakeNoise)
			{
				mGame.mRenderObjects.mMenuMoveR.Play(0.2f,  0.05f + (float)mGame.mRand.NextDouble() * 0.05f, 0);
			}

            mCurrentAvatarListIndex --;
            if (mCurrentAvatarListIndex < 0)
            {
                mCurrentAvatarListIndex = mGame.mAvatarRatings.getNumHighScores(0) - 1;
            }

            mCurrentVisualListIndex --;
            if (mCurrentVisualListIndex < 0)
            {
                mCurrentVisualListIndex = 4;
            }

            // With 10 entries and new current 1, entry -1 wraps to 9; with centre slot 0, slot -2
            // wraps to 3.
            int lNewAvatar = mCurrentAvatarListIndex - 2;
            if (lNewAvatar < 0)
            {
                lNewAvatar += mGame.mAvatarRatings.getNumHighScores(0);
            }

            int lNewVisualAvatar = mCurrentVisualListIndex - 2;
            if (lNewVisualAvatar < 0)
            {
                lNewVisualAvatar += 5;
            }

            SetAvatar(lNewAvatar, lNewVisualAvatar);

            if (mLastGreetingWasWave)
            {
                mLastGreetingWasWave = false;
                mGame.mAvatars[mCurrentVisualListIndex].ResetAnimation(22);
                mGame.mAvatars[mCurrentVisualListIndex].PlayAnimationOnce(22);
            }
            else
            {
                mLastGreetingWasWave = true;
                mGame.mAvatars[mCurrentVisualListIndex].ResetAnimation(9);
                mGame.mAvatars[mCurrentVisualListIndex].PlayAnimationOnce(9);
            }
        }

        /// <summary>
        /// Returns the gamertag of the profile on mnPlayerIndex, or an empty string if none
        /// matches; RenderState uses it to keep the player's own entry from showing the updated
        /// caption.
        /// </summary>
        private string GetPlayerGamerTag()
        {
            // player gamertag
            string lPlayerGamerTag = "";
            if (Gamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == mnPlayerIndex)
                    {
                        lPlayerGamerTag = gamer.Gamertag;
                    }
                }
            }
            return lPlayerGamerTag;
        }

        /// <summary>
        /// The intro shows the stars of the centred entry and, for entries the player has rated on
        /// their current revision, floats compliment words matched to the average, then moves to
        /// browsing after 600 updates.
        /// </summary>
        private void DoIntroState(float lrStep)
        {
            mGame.mStarRating.Deactivate(false);
            mGame.mStarRating.mVisible = true;
            mGame.mStarRating.Update(lrStep);

            // The intro sound plays once, at update 45.
            if (mUpdates == 45)
            {
                mGame.mRenderObjects.mIntroSound.Play(0.3f, 0, 0);
            }

            // re-rate the current avatar
            if (mUpdates % 30 == (30 - 1))
            {
                AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
                // The int cast truncates, so an average of 3.7 picks from the 4-star list with
                // animation 8.
                mAverageRating = (int)lRating.GetAverageRating();

                string lstrSpecialComment = "BLANK";
                // Words are shown only when the player has rated the entry's current revision.
                if (lRating.mPlayerHasRated && lRating.mLastRatedRevision == lRating.mRevisionIndex)
                {
                    int lnNextAnimationIndex = 0;
                    if (mAverageRating == 0)
                    {
                        // Each band takes a random word and removes it, so a band can run dry; an
                        // empty band leaves the comment as "BLANK" and no text is spawned.
                        int lIndex = mGame.mRand.Next(0, maCompliments1Star.Count);
                        if (maCompliments1Star.Count > 0)
                        {
                            lstrSpecialComment = maCompliments1Star[lIndex];
                            maCompliments1Star.RemoveAt(lIndex);
                            lnNextAnimationIndex = 28;
                        }
                    }
                    else if (mAverageRating <= 1)
                    {
                        if (maCompliments2Star.Count > 0)
                        {
                            int lIndex = mGame.mRand.Next(0, maCompliments2Star.Count);
                            lstrSpecialComment = maCompliments2Star[lIndex];
                            maCompliments2Star.RemoveAt(lIndex);
                            lnNextAnimationIndex = 25;
                        }
                    }
                    else if (mAverageRating <= 2)
                    {
                        if (maCompliments3Star.Count > 0)
                        {
                            int lIndex = mGame.mRand.Next(0, maCompliments3Star.Count);
                            lstrSpecialComment = maCompliments3Star[lIndex];
                            maCompliments3Star.RemoveAt(lIndex);
                            lnNextAnimationIndex = 29;
                        }
                    }
                    else if (mAverageRating <= 3)
                    {
                        if (maCompliments4Star.Count > 0)
                        {
                            int lIndex = mGame.mRand.Next(0, maCompliments4Star.Count);
                            lstrSpecialComment = maCompliments4Star[lIndex];
                            maCompliments4Star.RemoveAt(lIndex);
                            lnNextAnimationIndex = 8;
                        }
                    }
                    else
                    {
                        if (maCompliments5Star.Count > 0)
                        {
                            int lIndex = mGame.mRand.Next(0, maCompliments5Star.Count);
                            lstrSpecialComment = maCompliments5Star[lIndex];
                            maCompliments5Star.RemoveAt(lIndex);
                            lnNextAnimationIndex = 10;
                        }
                    }

                    // The first qualifying pick also plays a reaction animation on the centred
                    // avatar, once per run.
                    if (mPlayedPlayerInitialReaction == false)
                    {
                        if (mGame.mAvatars.Count > 0)
                        {
                            mGame.mAvatars[mCurrentVisualListIndex].PlayAnimationOnce(lnNextAnimationIndex);
                        }
                        mPlayedPlayerInitialReaction = true;
                    }
                }

                // New words stop after update 450, so the ones on screen can expire before the
                // intro ends.
                if (mUpdates < 450 && lstrSpecialComment != "BLANK")
                {
                    // Add some text one top of an avatar.
                    Vector2 lPos = new Vector2(mGame.mRand.Next(380, 900), mGame.mRand.Next(150, 570));
                    Vector2 lVel = new Vector2(mGame.mRand.Next(-50, 50), mGame.mRand.Next(-50, 50));
                    bool lbGoodText = mGame.mRand.NextDouble() > 0.3f;
                    float lrScale = 0.9f + 0.2f * (float)mGame.mRand.NextDouble();
                    FancyText lFancy = new FancyText(mGame, lPos, lVel, lrScale, lstrSpecialComment, 2.0f, lbGoodText);
                    maText.Add(lFancy);
            }
            }

            UpdateCameraAndAvatars(lrStep);

            // After 600 updates the first container is set to stand animation 1 and browsing
            // begins with a how-to tooltip.
            if (mUpdates > 600)
            {
                if (mGame.mAvatars.Count > 0)
                {
                    mNextStandIndex = 0;
                    mGame.mAvatars[0].SetAnimation(getNextStandAnimationIndex());
                }
                mbShowBusyIcon = false;
                meState = eState.SelectingAvatarToRate;
                mGame.mTooltip.Activate(5, "Alright - lets get started! Use", "the left analog stick to browse", "the list of avatars and find", "someone you like the look of!", "Just press      to start rating!", "");
                mGame.mTooltip.mbAButtonVisible = true;
                mGame.mTooltip.mAButtonPosition = new Vector2(-60+37, 198);
                mUpdates = 0;
            }

        }

        

        /// <summary>
        /// Brings the ratings list up in stages. After the load completes, each frame runs only the
        /// first unfinished stage of the else-if chain: record or add own avatars, fill to 20
        /// entries, add friends, clear extra fakes, rank the player, sort alphabetically, build the
        /// five containers, then wait for the intro.
        /// </summary>
        private void DoLoadingState(float lrStep)
        {           
			mGame.mAvatarRatings.mNetworkSessionDisabled = false;

            // mUpdates is held at 0 until the avatar data exists, so the loading timers do not run
            // early.
            if (mGame.mAvatarData == null)
            {
                mUpdates = 0;
            }

            // A trial player must press A first; until then mUpdates is held at 0 and nothing
            // loads. The press jumps mUpdates to 125, a quarter of the loading length.
            if (Guide.IsTrialMode && mbPlayerHasSkippedTrialText == false)
            {
                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, 
                    (int)mnPlayerIndex))
                {
                    mUpdates = mnTotalIntroUpdates / 4;
                    mbPlayerHasSkippedTrialText = true;
                }
                else
                {
                    mUpdates = 0;
                    return;
                }
            }

	        if (mGame.mAvatarRatings == null)
	        {
		        return;
	        }

            // The first pass asks for the load once; later passes continue only once the ratings
            // object's own flag has cleared.
            if (mLoadRequested == false)
            {
                mGame.mAvatarRatings.requestLoad();
                mLoadRequested = true;
            }
            else if (mGame.mAvatarRatings.mLoadRequested == false)
            {
                // Get the number of non-null scores that we have
                int lNumLoadedAvatars = mGame.mAvatarRatings.getNumNonNullScores(0);

                // If we didn't load any, then create a new one for him
                if (lNumLoadedAvatars == 0)
                {
                    // With nothing loaded, each signed-in gamer with a valid avatar is added with
                    // zero values. The count is set to 0 inside the loop, so with nobody signed in
                    // it stays -1.
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                    {
                        if (gamer.Avatar.IsValid)
                        {
                            mGame.mAvatarRatings.AddHighScore(gamer.Gamertag, 0, 0, gamer.Avatar.Description, false);
                        }
                        mInitialNumLoadedAvatars = 0;
                    }
                }
                else
                {

                    // If we haven't set our initial state yet, then do so
                    if (mInitialNumLoadedAvatars == -1)
                    {
                        // Runs once, on the first pass with loaded entries, and records how many
                        // there were.
                        mInitialNumLoadedAvatars = lNumLoadedAvatars;

                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            if (gamer.Avatar.IsValid)
                            {
                                // Each signed-in avatar is looked up in the list; a negative
                                // position means it is missing and it is added.
                                int lnGlobalPosition = mGame.mAvatarRatings.GetGlobalPosition(gamer.Gamertag, 0);

                                // Avatar Data is saved in global list
                                if (lnGlobalPosition >= 0)
                                {
                                    AvatarRating lRating = mGame.mAvatarRatings.getHighScore(lnGlobalPosition, 0);

                                    bool lbSameDescription = true;
                                    // Compares the stored description with the current one byte by
                                    // byte. At the first difference the stored copy is replaced
                                    // and mRevisionIndex is raised by one, so earlier raters see
                                    // the entry as updated.
                                    for (int i = 0; i < lRating.mDescription.Count(); i++)
                                    {
                                        if (lRating.mDescription[i] != gamer.Avatar.Description[i])
                                        {
                                            lbSameDescription = false;
                                            lRating.mDescription = gamer.Avatar.Description;
                                            lRating.mRevisionIndex++;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // The avatar wasn't found at all.
                                    mGame.mAvatarRatings.AddHighScore(gamer.Gamertag, 0, 0, gamer.Avatar.Description, false);
                                }
                            }
                        }
                    }
                }

                // Add enough random Avatars to give us 20
                if (mInitialNumLoadedAvatars + mRandomAvatarsCreated < 20)
                {
                    createRandomAvatar();
                    mUpdates = 0;
                }
                else if (mAddedFriendList == false)
                {                    
                    // Add our friends!
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                    {
                        if (gamer.Gamertag == mPlayerGamerTag)
                        {
                            if (gamer.IsSignedInToLive)
                            {                                            
                                mTotalFriends = gamer.GetFriends().Count;

                                foreach (FriendGamer friend in gamer.GetFriends())
                                {
                                    mGame.mAvatarRatings.AddFriend(friend.Gamertag, 0);
                                }
                            }
                        }
                    }
                    mAddedFriendList = true;
                }                
                else if (mClearedFakeAvatars == false)
                {
                    // Clear out our filler if we have more than 20
                    int lNumToClear = mInitialNumLoadedAvatars + mRandomAvatarsCreated - 20;

                    int lNumAvatars = mGame.mAvatarRatings.getNumNonNullScores(0);
                    // We now need to clear out avatars
                    for (int i = 0; i < lNumAvatars && lNumToClear > 0; i++)
                    {
                        if (mGame.mAvatarRatings.getHighScore(i, 0).mIsFake == true)
                        {
                            if (mGame.mAvatarRatings.DeleteHighScore(i, 0))
                            {
                                // If we deleted one, then step back so that we can check the i'th index again - it will now be deleted, but will have been shunted one back
                                lNumAvatars = mGame.mAvatarRatings.getNumHighScores(0);
                                lNumToClear--;
                                // Deleting shifts the list, so the same index is checked again
                                // with the new count.
                                i--;
                            }
                        }
                    }

                    mClearedFakeAvatars = true;
                }
                else if (mCalculatedPlayerRanking == false)
                {                                        
                    // Sorts high-to-low first so that the player's world ranking can be read once
                    // the sort has finished.
                    mCurrentSortMode = eSortMode.sortHighToLow;
                    mGame.mAvatarRatings.RequestSortList(true);
                    mCalculatedPlayerRanking = true;
                    mWaitingOnInitialPlayerRatingCalc = true;
                }
                else if (mWaitingOnInitialPlayerRatingCalc == true)
                {
                    // If we are waiting on the initial player rating, then wait for it
                    if (mGame.mAvatarRatings.mRequestSortList == false)
                    {
                        // The position is read only after the sort flag has cleared.
                        mnPlayerGlobalPosition = mGame.mAvatarRatings.GetGlobalPosition(mPlayerGamerTag, 0);
                        mWaitingOnInitialPlayerRatingCalc = false;
                    }
                }
                else if (mSortedInitialList == false)
                {
                    // The browsing list then starts alphabetical, matching the initial value of
                    // mLastSortMode.
                    mCurrentSortMode = eSortMode.sortAlphabetically;
                    mGame.mAvatarRatings.RequestSortList(true);
                    mSortedInitialList = true;
                }
                // Wait for this to finish before doing anything further
                else if (mGame.mAvatarRatings.mRequestSortList == false)
                {
                    // Load in the avatars
                    if (mnNextAvatarToAddToArray < 5)
                    {
                        if (AddAvatarToList(mnNextAvatarToAddToArray))
                        {
                            mnNextAvatarToAddToArray ++;
                            // After the fifth, the ring moves to the player's own entry, is
                            // recentred, and the growth flag is cleared so UpdateState does not
                            // recentre again at once.
                            if (mnNextAvatarToAddToArray == 5)
                            {
                                    FindMyAvatar();
                                RecenterOnAvatar();
                                mGame.mAvatarRatings.mListHasGrown = false;
                            }
                            mUpdates = 0;
                        }
                    }
                    else if (mUpdates > mnTotalIntroUpdates)
                    {
                        mCurrentSortMode = eSortMode.sortHighToLow;

                        // Work out how many top ratings we have
                        int lPlayerPosition = mGame.mAvatarRatings.GetGlobalPosition(mPlayerGamerTag, 0);
                        if (mGame.mAvatarRatings.getHighScore(lPlayerPosition, 0).mPlayerHasRated)
                        {
                            // Converts the position from counting at 0 to counting at 1.
                            mnPlayerGlobalPosition ++;

                            // Guess the ordinate
                            int lLastTwoDigits = mnPlayerGlobalPosition % 100;
                            int lLastDigit = mnPlayerGlobalPosition % 10;
						    string lOrdinalSuffix = null;
						    if(lLastTwoDigits == 11 || lLastTwoDigits == 12 || lLastTwoDigits == 13)
						    {
								lOrdinalSuffix = "th";
						    }
						    else if(lLastDigit == 1)
						    {
								lOrdinalSuffix = "st";
						    }
						    else if(lLastDigit == 2)
						    {
								lOrdinalSuffix = "nd";
						    }
						    else if(lLastDigit == 3)
						    {
								lOrdinalSuffix = "rd";
						    }
						    else 
						    {
								lOrdinalSuffix = "th";
						    }

                            mGame.mTooltip.Activate(5, "Welcome to Rate My Avatar,", "the app that lets you view and", "rate avatars from around the", "world! You're currently ranked", mnPlayerGlobalPosition.ToString() + lOrdinalSuffix + " in the world! Keep", "up the good work!");
                        }
                        else
                        {
						    mGame.mTooltip.Activate(5, "Welcome to Rate My Avatar,", "the app that lets you view and", "rate avatars from around the", "world! Make sure you log in", "regularly to check your rating!", "Now, let's rate some avatars!");
                        }

                        meState = eState.Intro;

                        // Stops the title icon and logos from drawing on later PressStart screens.
                        mFirstTimeLoad = false;

                        mGame.mZoomButton.mActive = true;
                        mGame.mExamineButton.mActive = true;
                        mUpdates = 0;
                    }

                }

                // The camera and avatars update only once the load has completed.
                UpdateCameraAndAvatars(lrStep);
            }
        }

        /// <summary>
        /// Polls all four controllers for Start. The first controller whose signed-in profile has a
        /// valid avatar becomes the active player and loading begins; otherwise an error box goes
        /// to that controller.
        /// </summary>
        private void DoStartState(float lrStep)
        {
            UpdateCameraAndAvatars(lrStep);

            // Player gamertag
            for (int i = 0; i < 4; i ++)
            {
                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_START, i))
                {
                    PlayerIndex pIndex = (PlayerIndex)i;

                    bool lbFound = false;
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                    {
                        // Requires a profile on the pressing controller with a non-null, valid
                        // avatar.
                        if (gamer.PlayerIndex == pIndex && gamer.Avatar != null && gamer.Avatar.IsValid)
                        {
                            // Set us up to rate this avatar!
                            mnPlayerIndex = gamer.PlayerIndex;
                            mPlayerGamerTag = gamer.Gamertag;
                            // The ratings object is told which controller is active.
                            mGame.mAvatarRatings.mActivePlayerIndex = mnPlayerIndex;
                            mPlayerAvatarDescription = gamer.Avatar;
                        
                            // The button bar, including quit, is hidden for loading; the loading
                            // stages turn zoom and examine back on.
                            mGame.mZoomButton.mActive = false;
                            mGame.mOptionsButton.mActive = false;
                            mGame.mPurchaseGameButton.mActive = false;
                            mGame.mExamineButton.mActive = false;
                            mGame.mQuitGameButton.mActive = false;

                            meState = eState.Loading;
                            mGame.mRenderObjects.mStartSound.Play(1, 0, 0);
                            mUpdates = 0;
                            lbFound = true;
                        }
                    }
                    if (lbFound == false)
                    {
                        Object lTempObject =  new Object();
                        IAsyncResult result =
                            Guide.BeginShowMessageBox(pIndex,
                            "Avatar Data not found",
                            "Please ensure that a profile is signed in and has a valid avatar associated with it",
                            new string[] { "Ok" },
                            0,
                            MessageBoxIcon.Error,
                            null,
                            lTempObject);
                    }
                }
            }

        }

        /// <summary>
        /// Loads list entry avatarIndex into ring slot visualListIndex under the ratings mutex. A
        /// null entry leaves the slot unchanged.
        /// </summary>
        private void SetAvatar(int avatarIndex, int visualListIndex)
        {
            mGame.mAvatarRatings.mMutex.WaitOne();

            AvatarRating lRating = mGame.mAvatarRatings.getHighScore(avatarIndex, 0);
            if (lRating != null)
            {
                // Slots are cached by name: a slot whose stored name already matches is not
                // reloaded, even if the entry's description has changed.
                if (mGame.mAvatarNames[visualListIndex] != lRating.Name)
                {
                    AvatarDescription lDescription = null;
                    // An entry with avatar data gets its own look and one colour pair. An entry
                    // without data, such as an unplayed friend, gets a random look and the (-1000)
                    // colour pair.
                    if (lRating.mDescription != null)
                    {
                        lDescription = new AvatarDescription(lRating.mDescription);
                        mGame.mAvatars[visualListIndex].SetAvatarDescription(lDescription);
                        mGame.mAvatars[visualListIndex].SetColour(new Vector3(0.40f, 0.40f, 0.40f), new Vector3(0.55f, 0.55f, 0.55f));
                    }
                    else
                    {
                        lDescription = AvatarDescription.CreateRandom();
                        mGame.mAvatars[visualListIndex].SetAvatarDescription(lDescription);
                        mGame.mAvatars[visualListIndex].SetColour(new Vector3(-1000), new Vector3(-1000));
                    }
			        // Placed at x = avatarIndex * 2 and z = -6, so a wrap from the last entry to
			        // entry 0 puts neighbouring slots far apart on X.
			        mGame.mAvatars[visualListIndex].SetPos(new Vector3(avatarIndex * mrGap, 0, -6));
			        mGame.mAvatars[visualListIndex].SetAnimation(getNextStandAnimationIndex());

                    mGame.mAvatarNames[visualListIndex] = lRating.Name;
                }
            }
            mGame.mAvatarRatings.mMutex.ReleaseMutex();
        }

        /// <summary>
        /// Callback of the thank-you box; it only sets a flag, and UpdateState opens the compose
        /// screen once the Guide has closed.
        /// </summary>
        void promptFriendRecommendationCallback( IAsyncResult result )
        {
            mShowFriendRecommendation = true;
        }

        // Let's send a message about playing our awesome game!
        void composeFriendRecommendation()
        {
            // Find the gamer in order to invite us to the game
             for (int i = 0; i < Gamer.SignedInGamers.Count; i ++)
             {
                if (Gamer.SignedInGamers[i].PlayerIndex == mnPlayerIndex)
                {
                    Guide.ShowComposeMessage(mnPlayerIndex,
                        "Hey - I just bought Rate My Avatar from Xbox Live Indie Games - why not give it a try? It's only 80pts - if we both get it, then we can rate each other's avatars! :)",
                        Gamer.SignedInGamers[i].GetFriends() );
                    return;
                }
            }        
        }

        /// <summary>
        /// Opens a message to the one friend whose gamertag was stored when A was pressed; if that
        /// friend is not in the list, nothing opens.
        /// </summary>
        void composeSpecificFriendRecommendation()
        {
            // Find the gamer in order to invite us to the game
             for (int i = 0; i < Gamer.SignedInGamers.Count; i ++)
             {
                // Look for our friend
                if (Gamer.SignedInGamers[i].PlayerIndex == mnPlayerIndex)
                {
                    foreach (Gamer friend in Gamer.SignedInGamers[i].GetFriends())
                    {
                        if (friend.Gamertag == mPromptSpecificFriendRecommendationName)
                        {
                            List <Gamer> lRecipients = new List<Gamer>();
                            lRecipients.Add(friend);
                            Guide.ShowComposeMessage(mnPlayerIndex,
                                    "Hey - I'm playing Rate My Avatar - only 80pts on Xbox Live Indie Games. If we both get it, then we can rate each other's avatars! :)",
                                     lRecipients);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends the stored quit box and exits only for result 0, the first button, Yes; any other
        /// result, including none, keeps the game running.
        /// </summary>
        void handleQuitRequest( IAsyncResult result )
        {
            int? lnReturnValue = Guide.EndShowMessageBox( mQuitGameResult );
            if ( lnReturnValue == 0 )
            {
                mGame.Exit();
            }
        }

        /// <summary>
        /// Creates a container for list entry lnScoreIndex at x = lnScoreIndex * 2 and z = 0, then
        /// appends it to mGame.mAvatars. It returns false for a null entry, and the caller retries
        /// on the next frame.
        /// </summary>
        private bool AddAvatarToList(int lnScoreIndex)
        {
            AvatarContainer lContainer = new AvatarContainer(mGame, mGame.mAvatarData);
            AvatarRating lRating = mGame.mAvatarRatings.getHighScore(lnScoreIndex, 0);

            if (lRating != null)
            {
                AvatarDescription lAvatarDescription = null;
                // An entry without avatar data gets a random description, as in SetAvatar.
                if (lRating.mDescription != null)
                {
                    lAvatarDescription = new AvatarDescription(lRating.mDescription);
                }
                else
                {
                    lAvatarDescription = AvatarDescription.CreateRandom();
                }

                if (lAvatarDescription != null)
                {
                    lContainer.SetAvatarDescription(lAvatarDescription);
                    lContainer.SetPos(new Vector3(lnScoreIndex * mrGap, 0, 0));
                    lContainer.SetAnimation(getNextStandAnimationIndex());
                    mGame.mAvatars.Add(lContainer);
                    return true;
                }             
            }
            return false;
        }

        /// <summary>
        /// Moves the camera and updates the five containers. While nothing is built or in the first
        /// half of loading, the view is fixed; after that the camera orbits the centred avatar.
        /// </summary>
        private void UpdateCameraAndAvatars(float lrStep)
        {
            // Update the avatar bouncing, etc
            Vector3 lLoadingAvatarPos = mGame.mAvatar.GetPos();
            // The loading row avatar's Y rises by the step each frame here; DrawLoadingAvatars
            // sets its position again when it draws.
            lLoadingAvatarPos.Y += lrStep;
            mGame.mAvatar.SetPos(lLoadingAvatarPos);

            // Fixed view when no container exists yet or while loading has run fewer than 250
            // updates, with a slow track rate of 1.
            if (mGame.mAvatars.Count == 0 || (meState == eState.Loading && mUpdates < mnTotalIntroUpdates/2 ))
            {
                mRenderProperties.SetCameraTarget(new Vector3(0, 0.7f, -6));
                mRenderProperties.SetCameraPos(new Vector3(0, 1.2f, -8.5f));
                mRenderProperties.SetCameraPos(new Vector3(7.3f, 1.2f, -9));
                mRenderProperties.SetCameraTarget(new Vector3(7.3f, 0.7f, -6));
                mRenderProperties.mrTrackRate = 1.0f;
                mRenderProperties.UpdateViewAndProjection();
            }
            else
            {

                // The orbit offset is sin on X with radius 1 and cos on Z with radius 0.5, shifted
                // 3 units toward the camera; one full orbit takes 2 * pi * 240, about 1508
                // updates.
                float lrCamX = (float)(System.Math.Sin(mCameraUpdates / 240.0f) * 1);
                float lrCamZ = (float)(System.Math.Cos(mCameraUpdates / 240.0f) * 0.5f) - 3;

                int lnAvatarIndex = mCurrentVisualListIndex;

                lrCamX += mGame.mAvatars[lnAvatarIndex].GetPos().X;
                lrCamZ += mGame.mAvatars[lnAvatarIndex].GetPos().Z;

                Vector3 lCamPos = new Vector3(lrCamX, 1.2f, lrCamZ);
                // The target is 0.7 above the centred avatar plus zoom / 40, so full zoom raises
                // it by 0.5.
                Vector3 lTarget = mGame.mAvatars[lnAvatarIndex].GetPos() + new Vector3(0, 0.7f + mrZoom / 40, 0);

                // The right stick's X axis turns the centred avatar at up to 3 radians per unit of
                // step.
                mrBaseSpin += GamePad.GetState(mnPlayerIndex).ThumbSticks.Right.X * lrStep * 3;

                // Look range scales with the trigger, forced to full while rating, giving 0.85; a
                // floor of 0.25 keeps some look range with no trigger.
                float lrZoom = GamePad.GetState(mnPlayerIndex).Triggers.Right;
                if (meState == eState.RatingAvatar)
                {
                    lrZoom = 1.0f;
                }
                float lrLookScale = lrZoom * 0.85f;
                if (lrLookScale < 0.25f)
                {
                    lrLookScale = 0.25f;
                }
                // The right stick's Y axis tilts the target, and looking up is quartered. With no
                // trigger, full up gives 0.25 / 4 = 0.0625 and full down gives -0.25.
                float lrHeightScalar = GamePad.GetState(mnPlayerIndex).ThumbSticks.Right.Y * lrLookScale;
                if (lrHeightScalar > 0)
                {
                    lrHeightScalar /= 4;
                }
                lTarget.Y += lrHeightScalar;

                mRenderProperties.SetCameraTarget(lTarget);
                mRenderProperties.SetCameraPos(lCamPos);
                // Track rate is 10 while browsing. During loading it is 400 - mUpdates, so at
                // update 300 it is 100, and it never goes below 10.
                mRenderProperties.mrTrackRate = 10.0f;
                if (meState == eState.Loading)
                {
                    mRenderProperties.mrTrackRate = 400 - mUpdates;
                }
                if (mRenderProperties.mrTrackRate < 10)
                {
                    mRenderProperties.mrTrackRate = 10;
                }

                mRenderProperties.UpdateViewAndProjection();

                // Update our avatars!
                for (int i = 0; i < mGame.mAvatars.Count; i ++)
                {
                    // The centred avatar takes the stick spin; the others lose 15 percent of their
                    // rotation each frame, easing back to face forward.
                    if (i == mCurrentVisualListIndex)
                    {
                        mGame.mAvatars[mCurrentVisualListIndex].mrRot = mrBaseSpin;
                    }
                    else
                    {
                            mGame.mAvatars[i].mrRot *= 0.85f;
                    }
                    mGame.mAvatars[i].Update(lrStep);
                }
            }
        }


        private int GetWrappedListIndex(int lnIndex)
        {
            int lnNumEntries = mGame.mAvatars.Count();
            if (lnIndex < 0)
            {
                lnIndex = lnNumEntries + lnIndex;
            }
            else
            {
                if (lnNumEntries == 0)
                {
                    return lnNumEntries;
                }
                lnIndex = lnIndex % lnNumEntries;
            }

            return lnIndex;
        }

        private int GetWrappedAvatarIndex(int lnIndex)
        {
            int lnNumEntries = mGame.mAvatarRatings.getNumHighScores(0);
            lnNumEntries --;

            if (lnIndex < 0)
            {
                lnIndex = lnNumEntries + lnIndex;
            }
            else
            {
                if (lnNumEntries == 0)
                {
                    return 0;
                }
                lnIndex = lnIndex % lnNumEntries;

            }

            return lnIndex;
        }

	    float mrLoadingAvatarsTime;

        float mrLoadZ;

        /// <summary>
        /// Draws the single loading avatar 15 times in a row along X, from -17 to 4 plus a drift of
        /// elapsed time / 6. It ends the caller's sprite batch for the 3D draws and begins a new
        /// AlphaBlend batch, so it must be called inside an open batch.
        /// </summary>
        private void DrawLoadingAvatars(float lrStep)
        {            
            mrLoadingAvatarsTime += lrStep;

            // End the main batch
            mGame.mSpriteBatch.End();

            if (mGame.mAvatar != null)
            {
                for (int i = 10; i < 25; i ++)
                {
                    // While loading, Z moves back by step / 5 for each of the 15 copies, so 3 *
                    // step per frame; in other states it is held at 0.
                    if (meState == eState.Loading)
                    {
                        mrLoadZ -= lrStep / 5;
                    }
                    else
                    {
                        mrLoadZ = 0;
                    }

                    mGame.mAvatar.SetColour(new Vector3(-1000), new Vector3(1000));
                    mGame.mAvatar.SetPos(new Vector3(-32 + i * 1.5f + mrLoadingAvatarsTime / 6, -1, mrLoadZ));
                    mGame.mAvatar.Update(lrStep);
                    mGame.mAvatar.Render3d();
                }
            }

            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
        }

        public bool mbMusicPlaying;

        /// <summary>
        /// Fades the busy alpha toward 1 while mbShowBusyIcon is set and toward 0 otherwise, then
        /// draws the icon with it.
        /// </summary>
        private void DoBusyIcon(float lrStep)
        {
            if (this.mbShowBusyIcon)
            {
                mrBusyAlpha += lrStep;
                if (mrBusyAlpha > 1.0f)
                {
                    mrBusyAlpha = 1.0f;
                }
            }
            else
            {
                mrBusyAlpha -= lrStep;
                if (mrBusyAlpha < 0.0f)
                {
                    mrBusyAlpha = 0.0f;
                }
            }

            // Drawn at (1132, 88) around its centre (32, 32), rotating by mUpdates / 10 radians,
            // with scale alpha / 2 so it grows to 0.5 as it fades in.
            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mBusyIcon, new Vector2(1218 - 64 - 22, 88), null, new Color(1, 1, 1, mrBusyAlpha), mUpdates / 10.0f, new Vector2(32, 32), mrBusyAlpha / 2, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws the 2D overlay for the current state inside the batch that Render opened; the
        /// PressStart branch closes and reopens that batch itself.
        /// </summary>
        private void RenderState(float lrStep)
        {
            Color lColour;
            DoBusyIcon(lrStep); 

            if (meState != eState.None && meState != eState.Loading)
            {
                if (meState != GameState.eState.PressStart)
                {
                    lColour = Color.White;
                    // The status line fades with the examine button's active timer divided by its
                    // maximum time, scaled to 0..255.
                    lColour.A = (byte)(255 * ((mGame.mExamineButton.mActiveTimer) / (mGame.mExamineButton.mMaxActiveTime)));

                    if (Guide.IsTrialMode)
                    {
                        mGame.DrawRightJustifiedStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(1218 - 64, 67), "Online ratings disabled in trial mode", lColour, 1.0f);
                    }
                    else
                    {
                        // Outside trial mode the status line shows the ratings object's
                        // mDebugString.
                        mGame.DrawRightJustifiedStringWithShadow(mGame.mRenderObjects.mSmallFont, new Vector2(1218 - 64, 67), mGame.mAvatarRatings.mDebugString, lColour, 1.0f);
                    }
                }
            }
            
            switch (meState)
            {
                default:
                    break;

                case eState.Credits:
                    {
                        // Credits: a white full-screen quad, then the credits texture, then three
                        // text lines.
                        Color lCreditsColour = Color.White;
                        mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mWhite, new Rectangle(0, 0, 1280, 720), lCreditsColour);
                        mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mCreditsTexture, 
                                new Vector2(0, 0), 
                                null,
                                lCreditsColour,
                                0,
                                new Vector2(0, 0),
                                1.0f,
                                SpriteEffects.None,
                                0);

                            mGame.DrawNonCenteredStringWithShadow(mGame.mRenderObjects.mFont,
                                    new Vector2(640-160, 128),
                                    "V 1.1",
                                    Color.White,
                                    1.0f);     
                            mGame.DrawNonCenteredStringWithShadow(mGame.mRenderObjects.mFont,
                                    new Vector2(640-160, 160),
                                    "- Improved networking",
                                    Color.White,
                                    0.85f);  
                            mGame.DrawNonCenteredStringWithShadow(mGame.mRenderObjects.mFont,
                                    new Vector2(640-160, 192),
                                    "- Hall of Friends added",
                                    Color.White,
                                    0.85f);  
                    }

                break;

                case eState.None:
                    
                    // The warm background fades in at 2 alpha per update, so it is opaque from
                    // update 128, clamped to 0..255.
                    int lFadeInAlpha = mUpdates * 2;
                    if (lFadeInAlpha > 255)
                    {
                        lFadeInAlpha = 255;
                    }
                    if (lFadeInAlpha < 0)
                    {
                        lFadeInAlpha = 0;
                    }
                    Color lTemp;
                    lTemp = new Color((byte)255, (byte)200, (byte)100, (byte)lFadeInAlpha);
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mWhite, new Rectangle(0, 0, 1280, 720), lTemp);
                    
                    lTemp = new Color((byte)255, (byte)255, (byte)255, (byte)255);
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mTitleIcon, new Vector2(640, 360), null, lTemp, mCameraUpdates / 10.0f, new Vector2(64, 64), 2, SpriteEffects.None, 0);
                    
                    // The logos rise 3 pixels per update from y = 720 and stop at 500, after about
                    // 74 updates.
                    float lrLogoY = 720 - mUpdates * 3;
                    if (lrLogoY < -300 + 800)
                    {
                        lrLogoY = -300 + 800;
                    }
                    
                    RenderTitleLogos(lrLogoY);
                
                    mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(640, 360), "V 1.1", Color.White, 1);
                    break;

                case eState.PressStart:

                    // The music starts once; nothing in this class sets mbMusicPlaying back to
                    // false, not even ResetGame, so the song keeps playing across resets.
                    if (mbMusicPlaying == false)
                    {
                        MediaPlayer.Play(mGame.mRenderObjects.maSongs[0]);
                        MediaPlayer.Volume = 0.75f;
                        MediaPlayer.IsRepeating = true;

                        mbMusicPlaying = true;
                    }

                    // The batch is ended so the particle system can draw, then a new batch is
                    // begun for the background.
                    mGame.mSpriteBatch.End();

                    Color lBackgroundColour = new Color((byte)255, (byte)200, (byte)100, (byte)255);
                    
                    
                    
                    // Spawn some particles!
                    Vector2 lFringePos = new Vector2(mGame.mRand.Next(0, 1280), mGame.mRand.Next(0, 720));
                    Vector2 lFringeVel = new Vector2(mGame.mRand.Next(-1000, 1000), mGame.mRand.Next(-1000, 1000));
                    lFringeVel /= 50;
                    mGame.mParticleSystem.AddDirectionalExpandingParticle(lFringePos, // position
                    lFringeVel,
                    mGame.mRenderObjects.mTitleIcon, 
                    false, // billboard
                    false, // spin
                    0.1f, // start scale
                    10, // end scale
                    new Vector4(1, 1, 1, 0.25f), // color
                    -1, // fade in
                    60, // fade out 
                    0f + (float)mGame.mRand.NextDouble() / 5, // layer
                    0); // texture sheet index
                                                            

                    mGame.mParticleSystem.Render(SpriteBlendMode.AlphaBlend, 1);

                    mGame.mSpriteBatch.Begin();
                    
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mWhite, new Rectangle(0, 0, 1280, 720), lBackgroundColour);
                    
                    DrawLoadingAvatars(lrStep);

                    // The spinning title icon shrinks from scale 2 by 1/60 per update and stops
                    // drawing after 120 updates, and only before the first completed load.
                    float lrStartImageScale = 2 - (float)mUpdates / 60;
                    if (mFirstTimeLoad)
                    {
                        if (lrStartImageScale > 0)
                        {
                            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mTitleIcon, new Vector2(640, 360), null, new Color((byte)255, (byte)255, (byte)255, (byte)255), mCameraUpdates / 10.0f, new Vector2(64, 64), lrStartImageScale, SpriteEffects.None, 0);
                        }
                    }

                    // Draw the logos at the start as well
                    float lrFinalLogoY = 500 + (float)mUpdates * (float)mUpdates * 2 / 12;
                    if (lrFinalLogoY < -300 + 800)
                    {
                        lrFinalLogoY = -300 + 800;
                    }
                    RenderTitleLogos(lrFinalLogoY);
                break;

                case eState.Loading:

                    // The background fades out as 500 - mUpdates, clamped to 0..255, so it stays
                    // opaque until update 245 and clears at 500; it is forced opaque while the
                    // ratings load is pending.
                    int lFadeOutAlpha = mnTotalIntroUpdates - mUpdates;
                    if (lFadeOutAlpha > 255)
                    {
                        lFadeOutAlpha = 255;
                    }
                    if (lFadeOutAlpha < 0)
                    {
                        lFadeOutAlpha = 0;
                    }

                    if (mGame.mAvatarRatings.mLoadRequested)
                    {
                        lFadeOutAlpha = 255;
                    }

                    // Particles keep spawning while a trial player has not yet pressed A.
                    if (Guide.IsTrialMode && mbPlayerHasSkippedTrialText == false)
                    {
                        // Spawn some particles!
                        Vector2 lLoadingFringePos = new Vector2(mGame.mRand.Next(0, 1280), mGame.mRand.Next(0, 720));
                        Vector2 lLoadingFringeVel = new Vector2(mGame.mRand.Next(-1000, 1000), mGame.mRand.Next(-1000, 1000));
                        lLoadingFringeVel /= 50;
                        mGame.mParticleSystem.AddDirectionalExpandingParticle(lLoadingFringePos, // position
                        lLoadingFringeVel,
                        mGame.mRenderObjects.mTitleIcon, 
                        false, // billboard
                        false, // spin
                        0.1f, // start scale
                        10, // end scale
                        new Vector4(1, 1, 1, 0.25f), // color
                        -1, // fade in
                        60, // fade out 
                        0f + (float)mGame.mRand.NextDouble() / 5, // layer
                        0); // texture sheet index
                    }

                    Color lLoadingColour = new Color((byte)255, (byte)200, (byte)100, (byte)lFadeOutAlpha);
                    
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mWhite, new Rectangle(0, 0, 1280, 720), lLoadingColour);
                    
                    DrawLoadingAvatars(lrStep);

                    Color lDisclaimerTextFadeColour = Color.White;

                    // The disclaimer timer moves only in trial mode and once the logo timer has
                    // reached 0: it rises until A is pressed and then falls to 0.
                    if (Guide.IsTrialMode && mLogoFadeInTimer == 0)
                    {
                        if (mbPlayerHasSkippedTrialText)
                        {
                            mDisclaimerTextFadeInTimer -= lrStep;
                            if (mDisclaimerTextFadeInTimer < 0)
                            {
                                mDisclaimerTextFadeInTimer = 0;
                            }
                        }
                        else
                        {
                            mDisclaimerTextFadeInTimer += lrStep;
                            if (mDisclaimerTextFadeInTimer > mDisclaimerTextMaxTime)
                            {
                                mDisclaimerTextFadeInTimer = mDisclaimerTextMaxTime;
                            }
                        }
                    }

                break;

                case eState.Intro:

                    // The intro shows the centred entry's name fading with the star widget's fade
                    // timer.
                    AvatarRating lIntroRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
                    if (lIntroRating != null)
                    {
                        Color lIntroColour = Color.White;
                        lIntroColour.A = (byte)(255 * ((mGame.mStarRating.mFadeTimer) / (mGame.mStarRating.mMaxFadeTime)));
                        mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos, lIntroRating.Name.ToString(), lIntroColour, 1.0f);

                        // The average is split into whole stars and a fraction, so 3.6 gives 3
                        // stars and 0.6 of the next.
                        float lrAverageRating = lIntroRating.GetAverageRating();

                        // Update our stars
                        int lIntroStarRating = (int)System.Math.Floor(lrAverageRating);

                        // Display the current fraction
                        float lrIntroStarFraction = lrAverageRating - lIntroStarRating;

                        mGame.mStarRating.mCurrentRating = lIntroStarRating;
                        mGame.mStarRating.mCurrentFraction = lrIntroStarFraction;
                        mGame.mStarRating.mNumRatings = lIntroRating.mRatingList.Count;

                        // A caption marks entries the player has never rated, or whose look
                        // changed since the player rated them unless the entry is the player's
                        // own; either case draws the stars with the first flag set.
                        if (lIntroRating.mPlayerHasRated == false)
                        {
                            mGame.mStarRating.Render(true, false);
                            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos - new Vector2(0, -47), "Rate My Avatar!", Color.Gold, 0.8f);
                        }
                        else if (lIntroRating.mLastRatedRevision != lIntroRating.mRevisionIndex && lIntroRating.Name != GetPlayerGamerTag())
                        {
                            mGame.mStarRating.Render(true, false);
                            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos - new Vector2(0, -47), "Recently Updated!", Color.Gold, 0.8f);
                        }
                        else
                        {
                            mGame.mStarRating.Render(false, true);
                        }
                    }

                    if (mUpdates > 600)
                    {
                        int lTextAlpha = mUpdates - 600;
                        if (lTextAlpha > 255)
                        {
                            lTextAlpha = 255;
                        }
                        Color lIntroColour = new Color((byte)255, (byte)255, (byte)255, (byte)lTextAlpha);

                        mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(640, 360 + 240), "You look 5-star to me!", lIntroColour, 1.0f);
                    }

                    if (mUpdates > 600 + 120)
                    {
                        Color lHideScreenColour = new Color(0, 0, 0, 0.5f);
                    }
                break;

                case eState.SelectingAvatarToRate:

                    // Same star and caption logic as the intro, with the name and captions fading
                    // as the menu opens: alpha = 255 * (1 - mActiveFraction).
                    AvatarRating lRating = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);
                    if (lRating != null)
                    {
                        Color lColourName = Color.Gold;
                        Color lColourWhite = Color.White;
                        if (mGame.mMenu.mEnabled)
                        {
                            lColourName.A = (byte)(255 * (1 - mGame.mMenu.mActiveFraction));
                            lColourWhite.A = lColourName.A;
                        }
                        mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos, lRating.Name.ToString(), lColourWhite, 1.0f);

                        float lrAverageRating = lRating.GetAverageRating();

                        // Update our stars
                        int lnStarRating = (int)System.Math.Floor(lrAverageRating);

                        // Display the current fraction
                        float lrStarFraction = lrAverageRating - lnStarRating;

                        mGame.mStarRating.mCurrentRating = lnStarRating;
                        mGame.mStarRating.mCurrentFraction = lrStarFraction;
                        mGame.mStarRating.mNumRatings = lRating.mRatingList.Count;

                        if (lRating.mPlayerHasRated == false)
                        {
                            mGame.mStarRating.Render(true, false);
                            // A never-rated friend with no avatar data gets its own caption.
                            if (lRating.mIsFriend && lRating.mDescription == null)
                            {
                                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos - new Vector2(0, -47), "Unrated Friend!", Color.Gold, 0.8f);
                            }
                            else
                            {
                                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos - new Vector2(0, -47), "Rate My Avatar!", lColourName, 0.8f);
                            }
                        }
                        else if (lRating.mLastRatedRevision != lRating.mRevisionIndex && lRating.Name != GetPlayerGamerTag())
                        {
                            mGame.mStarRating.Render(true, false);
                            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos - new Vector2(0, -47), "Recently Updated!", lColourName, 0.8f);
                        }
                        else
                        {
                            mGame.mStarRating.Render(false, true);
                        }
                    }

                    break;

                case eState.RatingAvatar:
                case eState.LookingAtMyRatings:

                    // During rating the name and captions fade with the find-me button's active
                    // timer, and the stars are drawn with the entry's rated flag as the second
                    // argument.
                    AvatarRating lRatingAvatar = mGame.mAvatarRatings.getHighScore(mCurrentAvatarListIndex, 0);

                    Color lColourName1 = Color.White;
                    lColourName1.A = (byte)(255 * ((mGame.mFindMeButton.mActiveTimer) / (mGame.mFindMeButton.mMaxActiveTime)));

                    Color lColourGold = Color.Gold;
                    lColourGold.A = lColourName1.A;

                    if (lRatingAvatar.mPlayerHasRated == false)
                    {
                        mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos - new Vector2(0, -47), "Rate My Avatar!", lColourGold, 0.8f);
                    }
                    else if (lRatingAvatar.mLastRatedRevision != lRatingAvatar.mRevisionIndex && lRatingAvatar.Name != GetPlayerGamerTag())
                    {
                        mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos - new Vector2(0, -47), "Recently Updated!", lColourGold, 0.8f);
                    }

                    mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mNameTextPos, lRatingAvatar.Name.ToString(), lColourName1, 1.0f);
                    mGame.mStarRating.Render(false, lRatingAvatar.mPlayerHasRated);
                    break;

            }
        }

        /// <summary>
        /// Draws the three logos around lrLogoY, and only before the first completed load.
        /// </summary>
        void RenderTitleLogos(float lrLogoY)
        {
            if (mFirstTimeLoad)
            {
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mVelnefenLogo, 
                        new Vector2(720 + 160, lrLogoY - 64), 
                        Color.White);

                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPGLogo, 
                        new Vector2(490, lrLogoY + 32), 
                        Color.White); 

                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mCyraviaLogo, 
                        new Vector2(80, lrLogoY), 
                        Color.White);
            }
        }
    }
}
