/*
 * Limits the send button during a trial. Arrow buttons go straight to ButtonEventHandler, while a
 * send press is forwarded only while ITrialCounter reports tries left; otherwise a localized
 * trial-completed alert is shown instead.
 */
using CalleZo.Interfaces;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WPFLocalizeExtension.Extensions;
using CalleZo.DataTransferObjects;
using CalleZo.Enums;

namespace CalleZo.Services
{
    public class ButtonEventHandlerTrial : ButtonEventHandler,IButtonEventHandler
    {
        private readonly ITrialCounter _trialCounter;
        private readonly IAlertNotifier _alertNotifier;
        public ButtonEventHandlerTrial(ITrialCounter trialCounter, IAlertNotifier alertNotifier, IInputInjector inputInjector, IConfigurationManager configurationManager, ConnectionManager connectionManager) : base(inputInjector, configurationManager, connectionManager) 
        {
            _trialCounter = trialCounter ?? throw new ArgumentNullException(nameof(trialCounter));
            _alertNotifier = alertNotifier ?? throw new ArgumentNullException(nameof(alertNotifier));
        }

        public override async Task HandleMessage(ButtonEventData message)
        {
            // Only send presses count against the trial; arrow presses are never limited.
            if( message.Button!=DeviceButton.SendButton)
            {
                await base.HandleMessage(message);
                return;
            }

            if (_trialCounter.AnyTriesLeft())
            {
                await base.HandleMessage(message);
                // The try is counted after the base handler finishes, so a press whose handling
                // throws is not counted.
                _trialCounter.IncrementTries();
            }
            else
            {
                await _alertNotifier.ShowTrialAlert(LocExtension.GetLocalizedValue<string>("TrialCompletedMessage"));
            }
        }
    }
}
