/*
 * Lists the five phases of a race, from Menu through Countdown, Racing and Paused to Finished.
 */
namespace KrutoiPovorot
{
    public enum RaceState { Menu, Countdown, Racing, Paused, Finished }
}
