/*
 * Turns a parsed device button event into an action. The send button injects the measured value
 * with its unit. The two arrow buttons either inject key input or switch the device's unit,
 * depending on the ButtonMode in the app configuration.
 */
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using CalleZo.Exceptions;
using CalleZo.Interfaces;
using System;
using System.Threading.Tasks;

namespace CalleZo.Services
{
    public class ButtonEventHandler : IButtonEventHandler
    {
        private readonly IInputInjector _inputInjector;
        private readonly IConfigurationManager _configurationManger;
        private readonly ConnectionManager _connectionManager;

        public ButtonEventHandler(IInputInjector inputInjector, IConfigurationManager configurationManger, ConnectionManager connectionManager)
        {
            _inputInjector = inputInjector;
            _configurationManger = configurationManger;
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// HandleMessage is virtual so a subclass can gate it; the measurement and unit are read up
        /// front, but only the send button uses them.
        /// </summary>
        public virtual async Task HandleMessage(ButtonEventData message)
        {
            var measurement = message.Measurement;
            var unit = message.LengthUnit;
            switch (message.Button)
            {
                case DeviceButton.SendButton:
                    {
                        await _inputInjector.SendButton1Input(measurement, unit);
                        break;
                    }
                // In KeyCombination mode the left arrow injects input, and in UnitChange mode it
                // switches the device to millimetres; in any other mode the press does nothing.
                case DeviceButton.LeftArrowButton:
                    if (_configurationManger.AppConfiguration.ButtonMode == ButtonMode.KeyCombination)
                    {
                        await _inputInjector.SendButton2Input();
                    }
                    else if (_configurationManger.AppConfiguration.ButtonMode == ButtonMode.UnitChange)
                    {
                        await _connectionManager.ChangeUnitAsync(DeviceLengthUnit.Millimeter);
                    }
                    break;

                case DeviceButton.RightArrowButton:
                    if (_configurationManger.AppConfiguration.ButtonMode == ButtonMode.KeyCombination)
                    {
                        await _inputInjector.SendButton3Input();
                    }
                    else if (_configurationManger.AppConfiguration.ButtonMode == ButtonMode.UnitChange)
                    {
                        // The right arrow mirrors the left one but switches the device to
                        // centimetres.
                        await _connectionManager.ChangeUnitAsync(DeviceLengthUnit.Centimeter);
                    }
                    break;
                // Any DeviceButton value without a case, including an undefined number parsed from
                // a packet, throws NotSupportedException to the caller.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
