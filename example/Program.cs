// Plays Unity's part for a user's script: creates a GameObject, adds DynamixelForUnity (its Awake runs the licence
// check) and the control table injector, then runs the script on the device named on the command line.
using System.Linq;
using UnityEngine;
using VeldaVio.DynamixelForUnity.x64;

var gameObject = new GameObject();
var dxl = gameObject.AddComponent<DynamixelForUnity>();
gameObject.AddComponent<ControlTableInjectorFromResources>();
Debug.Log("Licence verified: " + dxl.Verification + (dxl.Verification ? "" : " (evaluation mode)"));

if (dxl.ConnectDynamixel(args.Length > 0 ? args[0] : ""))
{
    byte[] ids = dxl.SetUp();
    Debug.Log("Found ids " + string.Join(", ", ids) + " at " + dxl.BaudRate + ", model numbers " + string.Join(", ", ids.Select(id => dxl.ModelNumbers[id])));

    // A register by address: Profile Velocity (112, 4 bytes) of the first servo.
    dxl.SetData(112, 4, 200, ids[0]);
    Debug.Log("Profile Velocity of ID " + ids[0] + " read back: " + dxl.GetData(112, 4, ids[0]));

    // Registers by data name, for every servo found.
    dxl.SyncSetDataGroupMultiModels("OperatingMode", ids.Select(id => 3u).ToArray());
    dxl.SyncSetDataGroupMultiModels("TorqueEnable", ids.Select(id => 1u).ToArray());
    dxl.SyncSetDataGroupMultiModels("GoalPosition", ids.Select((id, i) => (uint)(1024 + 1024 * i)).ToArray());
    Debug.Log("GoalPosition read back: " + string.Join(", ", dxl.SyncGetSignedDataGroupMultiModels("GoalPosition")));
}

dxl.OnDestroy();
