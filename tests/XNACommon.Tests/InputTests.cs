/*
 * Drives XNAInputController through the fake keyboard and virtual pad of InputDevices, calling
 * Update with a 0.1 s step after each change. Keys and pad are process-wide, so each test first
 * sets both to rest and runs one Update to record that state before pressing anything. The tests
 * check the press edge, which is true only on the first Update a button is down, held durations
 * summed from the Update steps, and analog thresholds whose sign picks the direction. Tests that
 * move the pad put it back to rest at the end.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Xunit;
using BUTTON = XNACommon.XNAInputController.XNAInputData.InputDataButtons;
using ANALOG = XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs;

namespace XNACommon.Tests
{
    public class InputTests
    {
        [Fact]
        public void KeyboardDrivesPadZeroWithPressEdgeAndHeldDuration()
        {
            // Pad at rest so only the keys below count.
            InputDevices.SetPad(null);
            var ic = new XNAInputController();

            InputDevices.SetKeys(Keys.Left, Keys.F2);
            ic.Update(0.1f);
            // Left arrow maps to DPAD_LEFT and F2 to GUIDE on pad 0.
            Assert.True(ic.wasButtonPressed(BUTTON.DPAD_LEFT, 0));
            Assert.True(ic.wasButtonPressed(BUTTON.GUIDE, 0));
            Assert.False(ic.wasButtonPressed(BUTTON.DPAD_LEFT, 1));   // the keyboard is pad 0 only

            ic.Update(0.1f);
            // A second Update with the key still down is no longer a press.
            Assert.False(ic.wasButtonPressed(BUTTON.DPAD_LEFT, 0));
            Assert.True(ic.wasButtonHeld(BUTTON.DPAD_LEFT, 0));       // 003's two-argument form
            Assert.True(ic.wasButtonHeld(BUTTON.DPAD_LEFT, 0, 0.15f));  // held past a threshold
            Assert.False(ic.wasButtonHeld(BUTTON.DPAD_LEFT, 0, 0.25f));
            // Two Updates of 0.1 s give 0.2, which passes the 0.15 threshold above and fails 0.25.
            Assert.Equal(0.2f, ic.getButtonHeldDuration(BUTTON.DPAD_LEFT, 0), 4);

            InputDevices.SetKeys();
            ic.Update(0.1f);
            Assert.False(ic.wasButtonHeld(BUTTON.DPAD_LEFT, 0));
            // Releasing the key resets the duration to zero.
            Assert.Equal(0.0f, ic.getButtonHeldDuration(BUTTON.DPAD_LEFT, 0));
        }

        [Fact]
        public void PadReportsButtonsAndAnalogValues()
        {
            var ic = new XNAInputController();
            InputDevices.SetKeys();
            InputDevices.SetPad(null);
            // Records the rest state, so the next change counts as a press.
            ic.Update(0.1f);

            InputDevices.SetPad(new Dictionary<int, float> { { InputDevices.AXIS_LEFT_X, 1.0f }, { InputDevices.AXIS_TRIGGER_RIGHT, 1.0f } },
                InputDevices.BUTTON_B, InputDevices.BUTTON_GUIDE);
            ic.Update(0.1f);
            Assert.Equal(1.0f, ic.getAnalogValue(ANALOG.LEFT_ANALOG_X, 0), 3);
            Assert.Equal(1.0f, ic.getAnalogValue(ANALOG.RIGHT_TRIGGER, 0), 3);
            // Only one virtual pad is attached, so pad 1 reads zero.
            Assert.Equal(0.0f, ic.getAnalogValue(ANALOG.LEFT_ANALOG_X, 1));
            // The stick crossed 0.5 on this Update, so it is a press and not yet held.
            Assert.True(ic.wasAnalogInputPressed(ANALOG.LEFT_ANALOG_X, 0, 0.5f));
            Assert.False(ic.wasAnalogInputHeld(ANALOG.LEFT_ANALOG_X, 0, 0.5f));
            Assert.True(ic.wasButtonPressed(BUTTON.BUTTON_B, 0));   // 004's menu back is B
            Assert.True(ic.wasButtonPressed(BUTTON.GUIDE, 0));

            ic.Update(0.1f);
            Assert.False(ic.wasAnalogInputPressed(ANALOG.LEFT_ANALOG_X, 0, 0.5f));
            // One Update later the same level reads as held instead of pressed.
            Assert.True(ic.wasAnalogInputHeld(ANALOG.LEFT_ANALOG_X, 0, 0.5f));
            InputDevices.SetPad(null);
        }

        [Fact]
        public void StickPushedDownCountsOnlyForANegativeLevel()
        {
            var ic = new XNAInputController();
            InputDevices.SetKeys();
            InputDevices.SetPad(null);
            ic.Update(0.1f);

            // SetPad takes up as positive and flips Y for SDL, so -1 here is the stick pushed
            // down.
            InputDevices.SetPad(new Dictionary<int, float> { { InputDevices.AXIS_LEFT_Y, -1.0f } });
            ic.Update(0.1f);

            Assert.True(ic.wasAnalogInputPressed(ANALOG.LEFT_ANALOG_Y, 0, -0.5f));
            // A positive level asks for the value to go above it, which -1 never does.
            Assert.False(ic.wasAnalogInputPressed(ANALOG.LEFT_ANALOG_Y, 0, 0.5f));
            InputDevices.SetPad(null);
        }
    }
}
