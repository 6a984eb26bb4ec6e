/*
 * Takes one ButtonEventData; DevicesViewModel awaits it for each button packet.
 */
using System.Threading.Tasks;
using CalleZo.DataTransferObjects;

namespace CalleZo.Interfaces;

public interface IButtonEventHandler
{
    Task HandleMessage(ButtonEventData message);
}
