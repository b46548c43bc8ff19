/*
 * Exposes one inspector slot for a panel cover GameObject and defines no behaviour of its own.
 */
using UnityEngine;

public class IdnetCowDefender : MonoBehaviour {
    public GameObject panelCover;
}
