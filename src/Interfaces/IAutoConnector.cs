/*
 * Two parameterless calls that start and stop automatic connecting.
 */
namespace CalleZo.Interfaces;

public interface IAutoConnector
{
    void Start();

    void Stop();
}
