/*
 * Plain stand-in for the game's entity states: the state machine calls OnExit when a state ends.
 */
namespace EntityStates;

/// <summary>
/// One state of an entity's state machine.
/// </summary>
public class EntityState
{
    public virtual void OnExit()
    {
    }
}
