// Stand-in for Unity's UI (UnityEngine.UI): the text label and the input field.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}
