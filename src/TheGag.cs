/*
 * Stores a block's side-travel sign, and puts its third child on layer 12 while moving and layer 0
 * when stopped.
 */
using UnityEngine;

public class TheGag: MonoBehaviour {

    internal int moveDirection = 0;
    private bool moving;
    private GameObject puncher;

    private void Awake() {
        puncher = transform.GetChild(2).gameObject;
    }

    public void ToggleMoveState(bool state) {
        moving = state;
        if(moving)
            puncher.layer = 12;
        else
            puncher.layer = 0; 
    }
}
