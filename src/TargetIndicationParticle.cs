/*
 * Empty component type by which the path-marker pool fetches and releases objects.
 */
using UnityEngine;

public class TargetIndicationParticle : MonoBehaviour { 
}
