/*
 * Counts tries and answers whether any tries are left.
 */
namespace CalleZo.Services;

public interface ITrialCounter
{
    void IncrementTries();

    bool AnyTriesLeft();
}
