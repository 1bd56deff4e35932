using UnityEngine;
using Zombie3;

/// <summary>
/// No members; only a component type.
/// </summary>
public class ProgressionTuningReport : MonoBehaviour {
}
