/*
 * Holds one static float, BingBongUnheldFor, starting at zero and shared process-wide.
 */
using Photon.Pun;
using UnityEngine;

namespace PEAK_AIO.API
{
    internal class BingBongMechanics
    {
        internal static float BingBongUnheldFor = 0f;
    }
}
