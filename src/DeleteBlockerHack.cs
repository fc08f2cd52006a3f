/*
 * Holds a public blockDelete flag on a scene object that Instance finds by scene search whenever
 * the cached reference is null.
 */
using UnityEngine;

public class DeleteBlockerHack : MonoBehaviour {
    public static DeleteBlockerHack _instance;
    public static DeleteBlockerHack Instance {
        get {
            if(_instance == null){
                _instance = FindObjectOfType<DeleteBlockerHack>();
            }
            return _instance;
        }
    }
    public bool blockDelete = false;
}
