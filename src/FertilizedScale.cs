/*
 * Empty marker component showing that a plant's grow times were already scaled.
 */
using UnityEngine;

namespace Fertilizer
{
    internal class FertilizedScale : MonoBehaviour
    {
    }
}
