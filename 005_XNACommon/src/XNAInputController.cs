/*
 * Polls the keyboard and four gamepads on each Update and folds them into per-player records. In
 * those records each button holds how long it has been down, in summed time steps, and each analog
 * input holds its latest value. Before each poll a copy of the previous values is taken, which
 * lets the queries tell a fresh press or crossing from a hold. Keyboard keys feed player 0's
 * buttons only. Every per-player query returns false or zero when gamer services are enabled and
 * the Guide is visible, or when the index is outside 0–3. Each pad also has a rumble that fades
 * linearly over its duration and is advanced by Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace XNACommon
{
    public class XNAInputController
    {
        public class XNAInputData
        {
            /// <summary>
            /// Values index mButtonsPressed; BUTTON_MAX is the count, not a button.
            /// </summary>
            public enum InputDataButtons
            {
                DPAD_LEFT,
                DPAD_RIGHT,
                DPAD_UP,
                DPAD_DOWN,
                BUTTON_A,
                BUTTON_X,
                BUTTON_B,
                BUTTON_Y,
                BUMPER_LEFT,
                BUMPER_RIGHT,
                BUTTON_START,
                BUTTON_BACK,
                GUIDE,
                BUTTON_MAX
            };

            /// <summary>
            /// Values index mAnalogValues; INPUT_MAX is the count, not an input.
            /// </summary>
            public enum InputDataAnalogInputs
            {
                LEFT_ANALOG_X,
                LEFT_ANALOG_Y,
                RIGHT_ANALOG_X,
                RIGHT_ANALOG_Y,
                LEFT_TRIGGER,
                RIGHT_TRIGGER,
                INPUT_MAX
            };

            /// <summary>
            /// Held time per button in summed timeStep units; zero means the button is up.
            /// </summary>
            public float[] mButtonsPressed;
            /// <summary>
            /// Stick axes and triggers copied straight from the GamePadState, with no dead zone
            /// applied here.
            /// </summary>
            public float[] mAnalogValues;

            public XNAInputData()
            {
                mButtonsPressed = new float[(int)InputDataButtons.BUTTON_MAX];
                mAnalogValues = new float[(int)InputDataAnalogInputs.INPUT_MAX];
            }

        };

        ///////////////////////////////////////////////////////////////////////////////////////
        // Rumble fx manager class 
        ///////////////////////////////////////////////////////////////////////////////////////

        public class XNAPadRumble
        {
            /// <summary>
            /// Cast to PlayerIndex when sending vibration, so it should be 0–3.
            /// </summary>
            int mPlayerIndex;
            float mTime;
            /// <summary>
            /// Fraction of the rumble time left, which scales both motors.
            /// </summary>
            float mRatio;
            float mCurrTime;
            float mLeftMotor;
            float mRightMotor;

            public XNAPadRumble(int playerIndex)
            {
                mPlayerIndex = playerIndex;
            }

            public void Stop()
            {
                GamePad.SetVibration((PlayerIndex)mPlayerIndex, 0, 0);
            }

            /// <summary>
            /// ShakePad(2, 1, 0.5) then Update(0.5) leaves 1.5 of 2 seconds, ratio 0.75, so the
            /// motors get 0.75 and 0.375. Before any ShakePad, mCurrTime starts at zero and goes
            /// negative, so each call sends zero vibration.
            /// </summary>
            public void Update(float TimeElapsed)
            {
                mCurrTime -= TimeElapsed;
                mRatio = mCurrTime / mTime;

                if (mCurrTime <= 0)
                {
                    Stop();
                }
                else
                {
                    GamePad.SetVibration((PlayerIndex)mPlayerIndex, mLeftMotor * mRatio, mRightMotor * mRatio);
                }

            }

            public void ShakePad(float Time, float LeftMotor, float RightMotor)
            {
                mLeftMotor = LeftMotor;
                mRightMotor = RightMotor;
                // Restarts at full strength and replaces any rumble already running.
                mCurrTime = mTime = Time;
            }

        };

        ///////////////////////////////////////////////////////////////////////////////////////
        // XNA Input Controller
        ///////////////////////////////////////////////////////////////////////////////////////

        public GamePadState[] mPadState = new GamePadState[4];

        /// <summary>
        /// Update copies each player's current record into the last-frame record before polling,
        /// and the edge queries compare the two.
        /// </summary>
        XNAInputData[] mPlayerInputDataThisFrame = new XNAInputData[4];
        XNAInputData[] mPlayerInputDataLastFrame = new XNAInputData[4];
        XNAPadRumble[] mPadRumble = new XNAPadRumble[4];

        /// <summary>
        /// A false slot is not polled, copied or rumbled, so its values freeze and its queries keep
        /// giving the answers they gave at the last poll.
        /// </summary>
        bool[] mbUpdateThisController = new bool[4];

        KeyboardState mKeyboardState;
        KeyboardState mKeyboardStateLastFrame;

        public bool mbGamerServicesEnabled;

        public XNAInputController()
        {
            for (int i = 0; i < 4; ++i)
            {
                mPlayerInputDataThisFrame[i] = new XNAInputData();
                mPlayerInputDataLastFrame[i] = new XNAInputData();
                mPadRumble[i] = new XNAPadRumble(i);
                mbUpdateThisController[i] = true;
            }
        }

        /// <summary>
        /// Nothing in this class sets the flag back to true; an ID outside 0–3 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void DontCareAboutThisController(int lnControllerID)
        {
            mbUpdateThisController[lnControllerID] = false;
        }

        /// <summary>
        /// Keyboard states are left alone. A button still held after Reset reads as newly pressed
        /// on the next Update, because last frame is copied as 0 and this frame becomes timeStep.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < (int)XNAInputData.InputDataButtons.BUTTON_MAX; ++j)
                {
                    mPlayerInputDataLastFrame[i].mButtonsPressed[j] = 0.0f;
                    mPlayerInputDataThisFrame[i].mButtonsPressed[j] = 0.0f;
                }

                for (int k = 0; k < (int)XNAInputData.InputDataAnalogInputs.INPUT_MAX; ++k)
                {
                    mPlayerInputDataLastFrame[i].mAnalogValues[k] = 0.0f;
                    mPlayerInputDataThisFrame[i].mAnalogValues[k] = 0.0f;
                }
            }
        }

        private void UpdateButton(float timeStep, int playerIndex, KeyboardState keyboard, GamePadState pad, Keys keyboardKey, Buttons padButton, XNAInputData.InputDataButtons inputButton)
        {
            // Update button depending on input
            if ((playerIndex == 0 && keyboard.IsKeyDown(keyboardKey)) || pad.IsButtonDown(padButton))
            {
                // Three frames at 1/60 each give 0.05; releasing resets the value to zero.
                mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)inputButton] += timeStep;
            }
            else
            {
                mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)inputButton] = 0;
            }

        }

        private void updateLastFrameValues(int playerIndex)
        {
            for (int i = 0; i < (int)XNAInputData.InputDataButtons.BUTTON_MAX; ++i)
            {
                mPlayerInputDataLastFrame[playerIndex].mButtonsPressed[i] = mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[i];
            }

            for (int i = 0; i < (int)XNAInputData.InputDataAnalogInputs.INPUT_MAX; ++i)
            {
                mPlayerInputDataLastFrame[playerIndex].mAnalogValues[i] = mPlayerInputDataThisFrame[playerIndex].mAnalogValues[i];
            }
        }

        public void Update(float timeStep)
        {
            // Shifted before reading, so the edge checks compare two consecutive polls. Before the
            // first Update both states report no keys down.
            mKeyboardStateLastFrame = mKeyboardState;
            mKeyboardState = Keyboard.GetState();

            for (int playerIndex = 0; playerIndex < 4; ++playerIndex)
            {
                if (mbUpdateThisController[playerIndex])
                {
                    // Must run before polling; otherwise last frame would equal this frame and no
                    // press would be detected.
                    updateLastFrameValues(playerIndex);

                    GamePadState pad = GamePad.GetState((PlayerIndex)playerIndex);
                    mPadState[playerIndex] = pad;

                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.Left, Buttons.DPadLeft, XNAInputData.InputDataButtons.DPAD_LEFT);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.Right, Buttons.DPadRight, XNAInputData.InputDataButtons.DPAD_RIGHT);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.Up, Buttons.DPadUp, XNAInputData.InputDataButtons.DPAD_UP);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.Down, Buttons.DPadDown, XNAInputData.InputDataButtons.DPAD_DOWN);

                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.A, Buttons.A, XNAInputData.InputDataButtons.BUTTON_A);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.X, Buttons.X, XNAInputData.InputDataButtons.BUTTON_X);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.Z, Buttons.B, XNAInputData.InputDataButtons.BUTTON_B);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.S, Buttons.Y, XNAInputData.InputDataButtons.BUTTON_Y);

                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.Q, Buttons.LeftShoulder, XNAInputData.InputDataButtons.BUMPER_LEFT);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.E, Buttons.RightShoulder, XNAInputData.InputDataButtons.BUMPER_RIGHT);

                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.Escape, Buttons.Start, XNAInputData.InputDataButtons.BUTTON_START);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.F1, Buttons.Back, XNAInputData.InputDataButtons.BUTTON_BACK);
                    this.UpdateButton(timeStep, playerIndex, mKeyboardState, pad, Keys.F2, Buttons.BigButton, XNAInputData.InputDataButtons.GUIDE);

                    mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X] = pad.ThumbSticks.Left.X;
                    mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_Y] = pad.ThumbSticks.Left.Y;

                    mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_X] = pad.ThumbSticks.Right.X;
                    mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_Y] = pad.ThumbSticks.Right.Y;

                    mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_TRIGGER] = pad.Triggers.Left;
                    mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_TRIGGER] = pad.Triggers.Right;

                    // Only polled controllers advance their rumble, so a rumble on a skipped slot
                    // never fades.
                    mPadRumble[playerIndex].Update(timeStep);
                }
            }
        }

        /// <summary>
        /// Only the first frame of a hold is true: on the second frame both records are above zero.
        /// </summary>
        public bool wasButtonPressed(XNAInputData.InputDataButtons button, int playerIndex)
        {
            if (this.mbGamerServicesEnabled)
            {
                if (Guide.IsVisible)
                    return false;
            }

            if (!isPlayerIndexValid(playerIndex))
                return false;

            // Return true if button down this frame but not last
            return ((mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button] > 0) &&
                    (mPlayerInputDataLastFrame[playerIndex].mButtonsPressed[(int)button] == 0));
        }

        /// <summary>
        /// Keyboard queries ignore player index and the per-controller flags.
        /// </summary>
        public bool wasKeyboardButtonPressed(Keys key)
        {
            if (this.mbGamerServicesEnabled)
            {
                if (Guide.IsVisible)
                    return false;
            }
            // Return true if button down this frame but not last
            return ((mKeyboardState.IsKeyDown(key)) &&
                    (!mKeyboardStateLastFrame.IsKeyDown(key)));
        }
    
        public bool wasKeyboardButtonHeld(Keys key)
        {
            if (this.mbGamerServicesEnabled)
            {
                if (Guide.IsVisible)
                    return false;
            }
            // Return true if button down this frame and last
            return ((mKeyboardState.IsKeyDown(key)) &&
                    (mKeyboardStateLastFrame.IsKeyDown(key)));
        }

        /// <summary>
        /// Strictly greater, so the default 0 is true from the first frame down. With 0.5 and 1/60
        /// steps it turns true after about half a second.
        /// </summary>
        public bool wasButtonHeld(XNAInputData.InputDataButtons button, int playerIndex, float moreThanDuration = 0.0f)
        {
            if (this.mbGamerServicesEnabled)
            {
                if (Guide.IsVisible)
                    return false;
            }

            if (!isPlayerIndexValid(playerIndex))
                return false;

            // Return true if button down over a certain duration
            return ((mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button] > moreThanDuration));
        }

       /// <summary>
       /// Zero both when the button is up and when a query is blocked, so callers cannot tell the
       /// two apart.
       /// </summary>
       public float getButtonHeldDuration(XNAInputData.InputDataButtons button, int playerIndex)
        {
            if (this.mbGamerServicesEnabled)
            {
                if (Guide.IsVisible)
                    return (0.0f);
            }

            if (!isPlayerIndexValid(playerIndex))
                return (0.0f);

            return mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button];
        }

        public float getAnalogValue(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex)
        {
            if (this.mbGamerServicesEnabled)
            {
                if (Guide.IsVisible)
                    return (0.0f);
            }

            if (!isPlayerIndexValid(playerIndex))
                return (0.0f);

            return mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput];
        }

        /// <summary>
        /// Detects a crossing of the level. With level 0.5, last 0.3 and now 0.7 it returns true. A
        /// last value exactly at the level does not count, and a level of 0 uses the upward branch.
        /// </summary>
        public bool wasAnalogInputPressed(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex, float requiredInputLevel)
        {
            if ( this.mbGamerServicesEnabled )
            {
                if (Guide.IsVisible)
                    return false;
            }

            if ( !isPlayerIndexValid(playerIndex) )
                return false;

            // Values greater than zero mean triggering on a push 'up', less than zero on a push 'down'

            if (requiredInputLevel < 0.0f)
            {
                return ( ( mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel ) &&
                            ( mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel ) );
            }
            else
            {
                return ( ( mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel ) &&
                            ( mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel ) );
            }
        }

        /// <summary>
        /// Both frames must be past the level, so the first frame beyond it reads as pressed but
        /// not yet held.
        /// </summary>
        public bool wasAnalogInputHeld(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex, float requiredInputLevel)
        {
            if ( this.mbGamerServicesEnabled )
            {
                if (Guide.IsVisible)
                    return false;
            }

            if ( !isPlayerIndexValid(playerIndex) )
                return false;


            // Values lower than zero mean held if less than minus required value
            if(requiredInputLevel < 0.0f)
            {
                return( ( mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel ) &&
                        ( mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel ) );
            }
            else
            {
                return( ( mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel ) &&
                        ( mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel ) );
            }
        }

        /// <summary>
        /// Four slots, matching the four pads polled in Update.
        /// </summary>
        private bool isPlayerIndexValid(int index)
        {
            if((index >= 0) && (index < 4))
                return true;

            return false;
        }

        // rumblePads on xbox power
        #region Pad Haptic Feedback

        public void RumblePad(int playerIndex, float time, float leftMotor, float rightMotor)
        {
            // Count() is the array length, 4, so the range matches isPlayerIndexValid.
            if (playerIndex >= 0 && playerIndex < mPadRumble.Count())
            {
                mPadRumble[playerIndex].ShakePad(time, leftMotor, rightMotor);
            }
        }

        /// <summary>
        /// Only sends zero vibration once; a rumble still in progress resumes on the next Update
        /// because its remaining time is unchanged.
        /// </summary>
        public void StopRumble(int playerIndex)
        {
            if (playerIndex >= 0 && playerIndex < mPadRumble.Count())
            {
                mPadRumble[playerIndex].Stop();
            }
        }

        #endregion
    }
}
