// Stand-in for Unity's UI components (UnityEngine.UI): no canvas is drawn; they keep what the
// scripts set, and the example prints it.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Slider : Behaviour
    {
        public float maxValue = 1, value;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}
