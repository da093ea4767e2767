/*
 * Contract for hoverable objects: hover enter and exit, an interact action, an availability check
 * and hint text.
 */
namespace Valtanex
{
    public interface IInteractable
    {
        void OnHoverEnter();
        void OnHoverExit();
        void Interact();
        bool CanInteract();
        string Hint { get; }
    }
}
