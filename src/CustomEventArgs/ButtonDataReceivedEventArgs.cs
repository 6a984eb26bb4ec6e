/*
 * Carries one ButtonEventData, set at construction, to handlers such as DevicesViewModel's button
 * handler.
 */
using System;
using CalleZo.DataTransferObjects;

namespace CalleZo.CustomEventArgs;

public class ButtonDataReceivedEventArgs : EventArgs
{
    public ButtonDataReceivedEventArgs(ButtonEventData buttonEventData)
    {
        ButtonEventData = buttonEventData;
    }

    public ButtonEventData ButtonEventData { get; }
}
