using UnityEngine;

namespace VeldaVio.DynamixelForUnity.x64
{
    /// <summary>
    /// Loads every control table text under the Resources path "ControlTables" and hands the tables to the
    /// IControlTableUser, such as DynamixelForUnity, on the same GameObject.
    /// </summary>
    public class ControlTableInjectorFromResources : MonoBehaviour
    {
        void Awake()
        {
            var controlTables = new ControlTables(Resources.LoadAll<TextAsset>("ControlTables"));
            GetComponent<IControlTableUser>().SetControlTables(controlTables);
        }
    }
}
