// Stand-in for the engine's UI LayoutElement: layout hints for a parent layout group (only flexibleHeight is kept).
namespace UnityEngine.UI
{
    public class LayoutElement : MonoBehaviour
    {
        [SerializeField] float m_FlexibleHeight = -1f;

        public float flexibleHeight
        {
            get { return m_FlexibleHeight; }
            set { m_FlexibleHeight = value; }
        }
    }
}
