// Stand-in for Unity's UI package, which no registry serves: a text element that holds its text.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }
}
