// Stand-in for Unity's event system: the event data and the handler interfaces that cells use.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public class AxisEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IMoveHandler
    {
        void OnMove(AxisEventData eventData);
    }
}
