// Stand-in for the engine's UI Selectable: the base of controls that can be made non-interactable and selected.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable() => m_Interactable;

        // Nothing keeps a current selection here; InputField takes the keyboard focus.
        public virtual void Select()
        {
        }
    }
}
