/*
 * Yaws its object at a steady degrees-per-second rate every frame.
 */
using UnityEngine;

namespace Norrerel.Client.Fx {

public class Spin : MonoBehaviour {
    public float degreesPerSecond = 25;

    private void Update() => transform.Rotate(0, degreesPerSecond * Time.deltaTime, 0);
}

}
