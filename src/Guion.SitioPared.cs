/*
 * Adds to Guion a private struct of two vectors and a yaw.
 */
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    private struct SitioPared
    {
        public Vector3 p;
        public Vector3 n;
        public float yaw;
    }
}
