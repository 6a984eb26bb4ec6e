/*
 * Sends input for one of three buttons; only button 1 carries a measurement.
 */
using System.Threading.Tasks;
using CalleZo.Enums;

namespace CalleZo.Interfaces;

public interface IInputInjector
{
    Task SendButton1Input(decimal measurement, LengthUnit inputUnit);

    Task SendButton2Input();

    Task SendButton3Input();
}
