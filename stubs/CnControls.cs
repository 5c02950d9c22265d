// Stand-in for the CN Controls joystick plug-in: the axes that its on-screen stick would give;
// the example and the tests move the stick with SetAxis.
using System.Collections.Generic;

namespace CnControls
{
    public static class CnInputManager
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }
}
