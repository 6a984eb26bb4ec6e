/*
 * A single parameterless action that a pipe server can be given.
 */
namespace CalleZo.Interfaces;

public interface IPipeAction
{
    void Invoke();
}
