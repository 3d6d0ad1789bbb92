// Stand-in for the engine's PointerEventData: the pointer (touch or mouse) state passed to pointer and drag handlers.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        // Screen position of the pointer, in pixels.
        public Vector2 position { get; set; }
    }
}
