/*
 * Declares a MonoBehaviour component with Start and Update callbacks.
 */
using UnityEngine;

namespace GGJ2022.Prototype
{
    public class RadarController : MonoBehaviour
    {
        void Start()
        {
            
        }

        void Update()
        {
            
        }
    }
}
