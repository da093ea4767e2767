/*
 * Declares three input contexts: exploration, UI and combat.
 */
namespace Valtanex
{
    public enum InputContext { Exploration, UI, Combat }
}
