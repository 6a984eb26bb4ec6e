/*
 * Named-pipe work by name: an awaited client call, and a server given an IPipeAction.
 */
using System.Threading.Tasks;

namespace CalleZo.Interfaces;

public interface IPipeCommunicator
{
    Task CreatePipeClientAndInvokeAction(string pipeName);

    void CreatePipeServerAndWaitForConnection(string pipeName, IPipeAction action);
}
