/*
 * Declares a MonoBehaviour type with no members of its own.
 */
using UnityEngine;

namespace GGJ2022.Prototype
{
    public class WaypointController : MonoBehaviour
    {
    }
}
