/*
 * Tracks input for four players, with the keyboard standing in for player 0's pad. For each player
 * it keeps this frame's and last frame's values: how long each button has been held and the stick
 * and trigger positions. Update must be called once per frame. It copies this frame into last
 * frame, reads the keyboard and each pad, adds the time step to every held button, and advances
 * each pad's rumble fade. The query methods only compare the two stored frames and never poll the
 * hardware. A rumble request sets a duration and motor strengths, and each Update scales the
 * motors down linearly until the time runs out.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNACommon
{
    public class XNAInputController
    {
        /// <summary>
        /// Class to store input data for game types
        /// </summary>
        public class XNAInputData
        {
            /// <summary>
            /// Each value is an index into mButtonsPressed, and BUTTON_MAX is the count that sizes
            /// the array. A new button has to go before BUTTON_MAX and also needs an UpdateButton
            /// call in Update.
            /// </summary>
            public enum InputDataButtons
            {
                DPAD_LEFT = 0,
                DPAD_RIGHT = 1,
                DPAD_UP = 2,
                DPAD_DOWN = 3,
                BUTTON_A = 4,
                BUTTON_X = 5,
                BUTTON_B = 6,
                BUTTON_Y = 7,
                BUMPER_LEFT = 8,
                BUMPER_RIGHT = 9,
                BUTTON_START = 10,
                BUTTON_BACK = 11,

                BUTTON_MAX = 12,
            }

            /// <summary>
            /// Each value is an index into mAnalogValues, and INPUT_MAX is the array length.
            /// </summary>
            public enum InputDataAnalogInputs
            {
                LEFT_ANALOG_X = 0,
                LEFT_ANALOG_Y = 1,
                RIGHT_ANALOG_X = 2,
                RIGHT_ANALOG_Y = 3,
                LEFT_TRIGGER = 4,
                RIGHT_TRIGGER = 5,

                INPUT_MAX = 6,
            }

            /// <summary>
            /// How long each button has been held, counted in the units of the time step passed to
            /// Update; 0 means the button is up.
            /// </summary>
            public float[] mButtonsPressed;
            /// <summary>
            /// Raw stick axes and trigger values copied from the pad state.
            /// </summary>
            public float[] mAnalogValues;
            public XNAInputData()
            {
                mButtonsPressed = new float[(int)InputDataButtons.BUTTON_MAX];
                mAnalogValues = new float[(int)InputDataAnalogInputs.INPUT_MAX];
            }
        }

        // Class which handles pad rumble - seems to stick with 2 seconds and not recover
        // so this is here to control it better
        public class XNAPadRumble
        {
            /// <summary>
            /// mTime is the full rumble length, mCurrTime the time left and mRatio their quotient,
            /// used to scale both motors.
            /// </summary>
            int mPlayerIndex = 0;
            float mTime = 0.0f;
            float mRatio = 0.0f;
            float mCurrTime = 0.0f;
            float mLeftMotor = 0.0f;
            float mRightMotor = 0.0f;

            public XNAPadRumble(int playerIndex)
            {
                mPlayerIndex = playerIndex;
            }

            public void Stop()
            {
                GamePad.SetVibration((PlayerIndex)mPlayerIndex, 0.0f, 0.0f);
            }

            /// <summary>
            /// Example: after ShakePad(2, 1, 0.5), 0.5 of elapsed time leaves 1.5, so the ratio is
            /// 0.75 and the motors run at 0.75 and 0.375.
            /// </summary>
            public void Update(float TimeElapsed)
            {
                mCurrTime -= TimeElapsed;
                // Before any ShakePad, mTime is 0 and this quotient is not finite. mCurrTime is
                // then already at or below zero, so the branch below stops the pad before the
                // ratio is used.
                mRatio = (float)mCurrTime / (float)mTime;
                
                // Once the time runs out, every later Update calls Stop again and keeps setting
                // zero vibration each frame.
                if (mCurrTime <= 0.0f)
                {
                    Stop();
                    return;
                }
                GamePad.SetVibration((PlayerIndex)mPlayerIndex, mLeftMotor * mRatio, mRightMotor * mRatio);
            }

            /// <summary>
            /// Replaces any rumble in progress and restarts the fade from full strength; a Time of
            /// 0 or less stops the pad on the next Update.
            /// </summary>
            public void ShakePad(float Time, float LeftMotor, float RightMotor)
            {
                mLeftMotor = LeftMotor;
                mRightMotor = RightMotor;
                mCurrTime = mTime = (float)Time;
            }
        }


        /// <summary>
        /// Two frames of data per player; comparing them is how presses and threshold crossings are
        /// found.
        /// </summary>
        XNAInputData[] mPlayerInputDataThisFrame;
        XNAInputData[] mPlayerInputDataLastFrame;
        XNAPadRumble[] mPadRumble;
        /// <summary>
        /// Kept separately from the per-player arrays so that wasKeyboardButtonPressed and
        /// wasKeyboardButtonHeld can check any key, not only the mapped ones.
        /// </summary>
        KeyboardState mKeyboardState;
        KeyboardState mKeyboardStateLastFrame;

        // Initialise all of the input arrays
        public XNAInputController()
        {
            // Four slots, matching the four PlayerIndex values that Update casts each index to.
            mPlayerInputDataThisFrame = new XNAInputData[4];
            mPlayerInputDataLastFrame = new XNAInputData[4];
            mPadRumble = new XNAPadRumble[4];
            for (int i = 0; i < 4; i++)
            {
                mPlayerInputDataThisFrame[i] = new XNAInputData();
                mPlayerInputDataLastFrame[i] = new XNAInputData();
                mPadRumble[i] = new XNAPadRumble(i);
            }
        }

        // Reset all data to 0 so inputs aren't acted on
        public void Reset()
        {
            // Clears both frames, so a button that is still held looks like a new press on the
            // next Update. Keyboard states and rumble are left unchanged.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < (int)XNAInputData.InputDataButtons.BUTTON_MAX; j++)
                {
                    mPlayerInputDataLastFrame[i].mButtonsPressed[j] = 0.0f;
                    mPlayerInputDataThisFrame[i].mButtonsPressed[j] = 0.0f;
                }
                for (int j = 0; j < (int)XNAInputData.InputDataAnalogInputs.INPUT_MAX; j++)
                {
                    mPlayerInputDataLastFrame[i].mAnalogValues[j] = 0.0f;
                    mPlayerInputDataThisFrame[i].mAnalogValues[j] = 0.0f;
                }
            }
        }

        /// <summary>
        /// Adds timeStep while the button is down and resets it to 0 on release. Example: with a
        /// step of 0.016, three held frames give 0.048. With a step of 0, a new press stays at 0
        /// and is not seen until a frame with a positive step.
        /// </summary>
        private void UpdateButton(float timeStep, int playerIndex, KeyboardState keyboard, GamePadState pad, Keys keyboardKey, Buttons padButton, XNAInputData.InputDataButtons inputButton)
        {
            // The keyboard feeds only player 0; the pad button counts for every player.
            if ((playerIndex == 0 && keyboard.IsKeyDown(keyboardKey)) || pad.IsButtonDown(padButton))
                mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)inputButton] += timeStep;
            else
                mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[((int)inputButton)] = 0.0f;
        }

        /// <summary>
        /// Must run before this frame's values are written, or last frame would hold the new values
        /// and no press or crossing would ever be seen.
        /// </summary>
        private void updateLastFrameValues(int playerIndex)
        {
            for (int i = 0; i < (int)XNAInputData.InputDataButtons.BUTTON_MAX; i++)
                mPlayerInputDataLastFrame[playerIndex].mButtonsPressed[i] = mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[i];
            for (int i = 0; i < (int)XNAInputData.InputDataAnalogInputs.INPUT_MAX; i++)
                mPlayerInputDataLastFrame[playerIndex].mAnalogValues[i] = mPlayerInputDataThisFrame[playerIndex].mAnalogValues[i];
        }

        // Update the pads and keyboard and monitor how long each button has been held for
        public void Update(float timeStep)
        {
            // The keyboard state is shifted once per Update, before the player loop, so both
            // keyboard queries compare two consecutive calls.
            mKeyboardStateLastFrame = mKeyboardState;
            mKeyboardState = Keyboard.GetState();
            // For each player, last frame is copied first, then the pad is read, then buttons and
            // analog values are updated, and the rumble is advanced last.
            for (int i = 0; i < 4; i++)
            {
                // Update the last frame data
                updateLastFrameValues(i);

                // Get the current pad state
                GamePadState currPadState = GamePad.GetState((PlayerIndex)i);

                // Translate the buttons pressed into XNA input data - including keyboard inputs

                // Dpad
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.Left, Buttons.DPadLeft, XNAInputData.InputDataButtons.DPAD_LEFT);
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.Right, Buttons.DPadRight, XNAInputData.InputDataButtons.DPAD_RIGHT);
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.Up, Buttons.DPadUp, XNAInputData.InputDataButtons.DPAD_UP);
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.Down, Buttons.DPadDown, XNAInputData.InputDataButtons.DPAD_DOWN);

                // ..and face buttons
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.A, Buttons.A, XNAInputData.InputDataButtons.BUTTON_A);
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.X, Buttons.X, XNAInputData.InputDataButtons.BUTTON_X);
                // On the keyboard, Z stands for pad button B and S for pad button Y.
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.Z, Buttons.B, XNAInputData.InputDataButtons.BUTTON_B);
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.S, Buttons.Y, XNAInputData.InputDataButtons.BUTTON_Y);

                // .. shoulder buttons
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.Q, Buttons.LeftShoulder, XNAInputData.InputDataButtons.BUMPER_LEFT);
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.E, Buttons.RightShoulder, XNAInputData.InputDataButtons.BUMPER_RIGHT);

                // and menu buttons
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.Escape, Buttons.Start, XNAInputData.InputDataButtons.BUTTON_START);
                UpdateButton(timeStep, i, mKeyboardState, currPadState, Keys.F1, Buttons.Back, XNAInputData.InputDataButtons.BUTTON_BACK);

                // If the controller is a game pad then update analog values
                if (GamePad.GetCapabilities((PlayerIndex)i).GamePadType == GamePadType.GamePad)
                {
                    // Only written when the device reports itself as a game pad; for any other
                    // device the analog values keep whatever they last held.
                    mPlayerInputDataThisFrame[i].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X] = currPadState.ThumbSticks.Left.X;
                    mPlayerInputDataThisFrame[i].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_Y] = currPadState.ThumbSticks.Left.Y;
                    mPlayerInputDataThisFrame[i].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_X] = currPadState.ThumbSticks.Right.X;
                    mPlayerInputDataThisFrame[i].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_Y] = currPadState.ThumbSticks.Right.Y;
                    mPlayerInputDataThisFrame[i].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_TRIGGER] = currPadState.Triggers.Left;
                    mPlayerInputDataThisFrame[i].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_TRIGGER] = currPadState.Triggers.Right;
                }

                // Update the rumble
                mPadRumble[i].Update(timeStep);
            }
        }

        // Return whether a button was pressed for a certain player
        public bool wasButtonPressed(XNAInputData.InputDataButtons button, int playerIndex)
        {
            // True on the first frame a button is down, because last frame still holds 0.
            if (!isPlayerIndexValid(playerIndex))
                return false;

            // Example: last frame 0 and this frame 0.016 gives true; on the next frame last is
            // 0.016 and it gives false.
            return mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button] > 0.0f &&
                mPlayerInputDataLastFrame[playerIndex].mButtonsPressed[(int)button] == 0.0f;
        }

        public bool wasKeyboardButtonPressed(Keys key)
        {
            // Independent of player index; before the first Update both states are defaults with
            // no keys down, so this returns false.
            return (mKeyboardState.IsKeyDown(key) && !mKeyboardStateLastFrame.IsKeyDown(key));
        }

        public bool wasKeyboardButtonHeld(Keys key)
        {
            // True on every frame after the first one a key is down, since both the previous and
            // the current state must show it pressed.
            return (mKeyboardState.IsKeyDown(key) && mKeyboardStateLastFrame.IsKeyDown(key));
        }

        // Return whether a button has been held down (is greater than a certain time)
        public bool wasButtonHeld(XNAInputData.InputDataButtons button, int playerIndex, float moreThanDuration)
        {
            if (!isPlayerIndexValid(playerIndex))
                return false;

            // The comparison is strict: with a limit of 1.0, a button held for exactly 1.0 is not
            // yet held.
            return mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button] > moreThanDuration;
        }

        // Retrieve how long a button has been held down for
        public float getButtonHeldDuration(XNAInputData.InputDataButtons button, int playerIndex)
        {
            if (!isPlayerIndexValid(playerIndex))
                return 0.0f;

            // Returns 0 for a released button or an invalid player.
            return mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button];
        }

        // Get an analog value
        public float getAnalogValue(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex)
        {
            if (!isPlayerIndexValid(playerIndex))
                return 0.0f;

            // Returns the value from the most recent Update, or the last value stored if the pad
            // was not a game pad.
            return mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput];
        }

        // Get whether an analog input crossed a certain threshold (pressed)
        public bool wasAnalogInputPressed(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex, float requiredInputLevel)
        {
            if (!isPlayerIndexValid(playerIndex))
                return false;

            // Example: with a level of -0.5, last frame -0.3 and this frame -0.7 gives true. Equal
            // values on either frame give false because both comparisons are strict.
            if (requiredInputLevel < 0.0f) // It's negative, so go from top to bottom (lessthan)
                return (mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel && 
                    mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel);
            // Example: with a level of 0.5, last frame 0.3 and this frame 0.7 gives true, and the
            // next frame gives false. A level of exactly 0 uses this branch.
            return (mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel &&
                mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel);
        }

        // Check if the index is valid
        private bool isPlayerIndexValid(int index)
        {
            // Fixed at four players, matching the array sizes set in the constructor.
            return (index >= 0 && index < 4);
        }

        // Rumble a pad
        public void RumblePad(int playerIndex, float time, float leftMotor, float rightMotor)
        {
            // Count() here is the LINQ extension on the array, so it equals the array length of 4;
            // an out-of-range index is ignored.
            if (playerIndex >= 0 && playerIndex < mPadRumble.Count())
                mPadRumble[playerIndex].ShakePad(time, leftMotor, rightMotor);
        }

        // Stop the rumble - it seems to cut off after 2 secs normally
        // although it should last for about 3.5. This fixes it.
        public void StopRumble(int playerIndex)
        {
            // Only zeroes the motors now: the remaining time is left as it is, so if rumble time
            // is left the next Update sets the vibration again.
            if (playerIndex >= 0 && playerIndex < mPadRumble.Count())
                mPadRumble[playerIndex].Stop();
        }
    }
}
