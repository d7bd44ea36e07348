using UnityEngine;
using UnityEngine.UI;

namespace Evbetro {
    /// <summary>
    /// Unity component whose Start and Update currently do nothing.
    /// </summary>
    public class BlockerManager : MonoBehaviour {

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }
    }
}
