// Stand-in for the FingerGestures pinch recognizer component: no touch input here, so it recognizes nothing.
using UnityEngine;

public class PinchRecognizer : MonoBehaviour
{
}
